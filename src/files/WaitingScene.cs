/*
 * Shows a loading screen that downloads the asset bundles queued by the static LoadWaitSceneFor
 * methods, then loads NextSceneName. A caller sets NextSceneName, fills the static nextDownload
 * map, optionally extraDownload, and sets one-shot flags, then loads the loading scene; the new
 * instance reads them in OnAwake. After the master list loads, it either shows cached
 * loading-character images before downloading nextDownload, or adds those images to the download.
 * A finished download runs a second pass over extraDownload when one is set. Completion waits for
 * any notice screen before the scene changes.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Linq;

using System.Collections.Generic;

using MaterialDataFormat = System.Collections.Generic.Dictionary<int, CharaMaterialInventoryData>;

using InventoryListForResurrect = System.Collections.Generic.Dictionary<int, System.DateTime>;

public class WaitingScene : HSDLocalScene
{
	public WindowDownloadComponent DLSprite;

	public UnityEngine.UI.RawImage TheBG;

	/// <summary>
	/// These static hooks outlive scenes; the extra-download hook is reset to a no-op after it runs
	/// once.
	/// </summary>
	public static Action<ABLocalURL,WWW> OnEachDownloadFinishedBeforeErase = (e, w) => {};
	public static Action<HSDLocalDocuments> OnBeforeExtraDownload = (d) => {};
	
	public SsSprite MainCharaSprite;
	
	public SsSprite LoadingSprite;
	
	public LocalSinglePolygon CharaTachi;
	
	public LocalSinglePolygon Soushoku;

	public GameObject InitialNotice;

	protected override SceneNameCode SceneCodeName { get { return SceneNameCode.WaitingScene; } }

	/// <summary>
	/// Static one-shot settings written by callers and read by the next instance. Color and notice
	/// mode are cleared in OnAwake, the simple-screen flag in OnDestroyChain, and the interstitial
	/// reservation in GoNextScene.
	/// </summary>
	static Color nextColor;
	static bool changeColor = false;

	static bool simpleScreenFlag = false;

	static bool isNoticeMode = false;
	/// <summary>
	/// Per instance: true while the notice is still showing, which holds back the scene change.
	/// </summary>
	bool isNoticeProcess = false;

	static bool reserveInterstitial = false;
	
	WWW forSpecialWWW;
	
	WWW forCharaWWW;
	
	WWW forAoriWWW;
	
	DateTime initialMustWait;
	
	AssetBundleCacheManager abcm;
	
	/// <summary>
	/// Keys are the bundles to fetch and values are only ever set to true. extraDownload stays null
	/// unless SetExtraDonwloadProc fills it, and null means no second pass.
	/// </summary>
	static Dictionary<ABLocalURL, bool> nextDownload;
	static Dictionary<ABLocalURL, bool> extraDownload;

    public static string NextSceneName;

	public static readonly string[] AllTableAssetBundlePathes = new string[]
	{
		ActiveAttrs.AssetBundlePath,
		AwakeSkillMaster.AssetBundlePath,
		CharaPersonalMaster.AssetBundlePath,
		CharactorMaster.AssetBundlePath,
		DungeonStage.AssetBundlePath,
		StageFloor.AssetBundlePath,
		FloorWaves.AssetBundlePath,
		SkitScenarioMaster.AssetBundlePath,
		WindowMessageMaster.AssetBundlePath,
		ItemsMaster.AssetBundlePath,
		WeaponSkillMaster.AssetBundlePath,
		Monsters.AssetBundlePath,
		Monsters.AssetBundlePath2,
		QuestMaster.AssetBundlePath,
		InBattleSkitMaster.AssetBundlePath,
		TacticsEntriesMaster.AssetBundlePath,
		ComsumableItemMaster.AssetBundlePath,
		ShopEntriesMaster.AssetBundlePath,
		LoginBonusMaster.AssetBundlePath,
		AttrGrowMaster.AssetBundlePath
	};
	
	public static readonly string[] AllAudioAssetBundlePathes = new string[]
	{
		AudioSourceMaster.BGM01,
		AudioSourceMaster.GetFieldBGM(1),
		AudioSourceMaster.GetFieldBGM(2),
		AudioSourceMaster.GetFieldBGM(3),
		AudioSourceMaster.GetFieldBGM(4),
		
		AudioSourceMaster.GetFieldBGM(5),
		AudioSourceMaster.GetFieldBGM(6),
		AudioSourceMaster.GetFieldBGM(7),
		AudioSourceMaster.GetFieldBGM(8),
		AudioSourceMaster.GetFieldBGM(9),
		
		AudioSourceMaster.GetFieldBGM(10),
		AudioSourceMaster.GetFieldBGM(11),
		AudioSourceMaster.GetFieldBGM(12),
		AudioSourceMaster.GetFieldBGM(13),
		AudioSourceMaster.GetFieldBGM(14),
		
		AudioSourceMaster.GetFieldBGM(15),
		AudioSourceMaster.GetFieldBGM(16),
		AudioSourceMaster.GetFieldBGM(17),
		AudioSourceMaster.GetFieldBGM(18),
		AudioSourceMaster.GetFieldBGM(19),
		
		AudioSourceMaster.GetFieldBGM(20),
		AudioSourceMaster.GetFieldBGM(21),
		
		AudioSourceMaster.GetJingle(1),
		AudioSourceMaster.GetJingle(2),
		AudioSourceMaster.GetJingle(3),
		AudioSourceMaster.GetJingle(4),
	};

	/// <summary>
	/// Removes the first key whose OriginalRelPath equals rnd's, so matching is by path rather than
	/// by key instance; a null rnd or no match leaves the map unchanged.
	/// </summary>
	void Remove(ABLocalURL rnd, Dictionary<ABLocalURL, bool> nex)
	{
		if (rnd == null) { return; }
		ABLocalURL rem = null;
		foreach (var pair in nex)
		{
			if (pair.Key.OriginalRelPath == rnd.OriginalRelPath)
			{
				rem = pair.Key;
				break;
			}
		}
		if (rem != null)
		{
			nex.Remove(rem);
		}
	}
	
	void ignite(ABLocalURL e, WWW w)
	{
		OnEachDownloadFinishedBeforeErase(e, w);
	}
	
	public static void SetNextColor(Color col)
	{
		changeColor = true;
		nextColor = col;
	}

	public static void SetSimpleScreen()
	{
		simpleScreenFlag = true;
	}

	public static void ReserveIntersticial()
	{
		reserveInterstitial = true;
	}

	static void SetNoticeMode()
	{
		isNoticeMode = true;
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		
		// The interstitial is requested on every load unless ads are skipped, so it can be ready
		// when GoNextScene shows it.
		if (!doc.SkipAdFlag)
		{
			BCGoogleAds.RequestInterstitial();
		}
		
		// MinValue makes the notice wait loop end at once if it runs; notice mode replaces it with
		// a deadline five seconds from now.
		this.initialMustWait = System.DateTime.MinValue;

		isNoticeProcess = false;

		// Notice mode shows the notice for at least five seconds, and isNoticeProcess stays true
		// until startRevealNoticeMode hides it. This delays the scene change even if the downloads
		// finish first.
		if (isNoticeMode)
		{
			InitialNotice.SetActive(true);

			isNoticeMode = false;

			this.initialMustWait = DateTime.UtcNow.AddSeconds(5);

			StartCoroutine(startRevealNoticeMode());

			isNoticeProcess = true;
		}
		
		if (changeColor)
		{
			TheBG.color = nextColor;
			changeColor = false;
		}

		masterListManager.StartLoadMaster(this, () => {

			DLSprite.SetContentsVisible(!simpleScreenFlag);

			abcm = new AssetBundleCacheManager();
			abcm.OnDownloadAction = OnDownloadCallback;
			abcm.OnEachDownloadFinishedBeforeErase = ignite;
			// With no extra list, the scene finishes here. Otherwise the extra hook runs once and
			// is reset, unused assets are unloaded, the loader's contents are released, and a
			// fresh manager downloads extraDownload. That manager has no per-download hook, so
			// ignite does not fire in the second pass.
			abcm.OnDownloadFinished = () => {


				if (extraDownload == null)
				{
					OnDownloadCompleted();
				}
				else
				{
					OnBeforeExtraDownload(doc);

					Resources.UnloadUnusedAssets();
						
					OnBeforeExtraDownload = (d) => {};

					abcm = new AssetBundleCacheManager();
					abcm.OnDownloadAction = OnDownloadCallback;

					abcm.OnDownloadFinished = () => {
						OnDownloadCompleted();
					};

					LaLoader.ReleaseContents();		

					abcm.DownloadForCache(this, masterListManager.Resolve(extraDownload), LaLoader, () => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), "EC104"); });
				}
			};

			// Character images for the loading screen; the decorated screen is used only when all
			// four pattern groups are already cached.
			var defCharImages = masterListManager.GetABUrlForPattern(CharaImages.DisplayInfo);
			defCharImages.AddRange(masterListManager.GetABUrlForPattern(CharaImages.LoadingChara));
			defCharImages.AddRange(masterListManager.GetABUrlForPattern(CharaImages.LoadingImage));
			defCharImages.AddRange(masterListManager.GetABUrlForPattern(CharaImages.StandingImage));

			if (LocalCaching.CheckAvairableAll(defCharImages))
			{
				var chars = masterListManager.GetABUrlForPattern(CharaImages.LoadingChara);
				var choosedOne = chars.ChooseOne();
				
				// Integer Range excludes 7, so the index is 2 to 6 and picks a matching loading
				// image and standing image.
				var ntRandomChara = UnityEngine.Random.Range(2, 7);
				
				var image = masterListManager.GetABUrl(CharaImages.GetLoadingImage(ntRandomChara));
				var stand = masterListManager.GetABUrl(CharaImages.GetCharaStandingImageAssetBundlePath(ntRandomChara));
				
				LocalCaching.StartForceLoadFromCache(this, choosedOne, (www) => {

					forSpecialWWW = www;
					if (forSpecialWWW != null)
					{
						LssProc.SetRendererEnable(LoadingSprite, true);
						LssProc.SetRendererEnable(MainCharaSprite, true);
						MainCharaSprite.SetTextureToAllMaterial(forSpecialWWW.assetBundle.GetFirstAssetAsTexture());
					}
				});

				var mustload = new List<ABLocalURL>();
				mustload.Add(image);
				mustload.Add(stand);
				
				// The main download starts only after both images have loaded from cache, so on
				// this path the textures are set before download progress begins.
				LocalCaching.StartForceLoadFilesFromCache(this, mustload, (dic) => {
					
					forAoriWWW = dic[image];
					var ww = dic[image];
					var ass = ww.assetBundle;
					var ncrs = ass.GetFirstAssetAsTexture();

					forCharaWWW = dic[stand];

					CharaTachi.SetTexture(dic[stand].assetBundle.GetFirstAssetAsTexture());
					Soushoku.SetTexture(ncrs);
					
					// This may still do nothing if DLSprite is not displaying yet;
					// OnDownloadCallback retries on each progress update.
					ShowCharaIfLoaded();
					
					abcm.DownloadForCache(this, masterListManager.Resolve(nextDownload), LaLoader, () => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), "EC104"); });
				});
			}
			else
			{
				// When the images are not all cached, they join this download and it starts at
				// once, without the character display.
				AddNextDownloadEnties(defCharImages.Map((e) => e.OriginalRelPath).ToArray());

				abcm.DownloadForCache(this, masterListManager.Resolve(nextDownload), LaLoader, () => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), "EC104"); });
			}
		}, () => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(4), "EC104"); });
	}
	
	/// <summary>
	/// Turns on both character polygons only when both bundles have loaded and the download display
	/// is showing; otherwise it returns and waits for the next call.
	/// </summary>
	void ShowCharaIfLoaded()
	{
		if (forCharaWWW == null || forAoriWWW == null)
		{
			return;
		}

		if (!DLSprite.IsDiplaying)
		{
			return;
		}
		
		Ext.SetRendererEnable(CharaTachi, true);
		Ext.SetRendererEnable(Soushoku, true);
	}

	public static void InitNextDownload()
	{
		nextDownload = new Dictionary<ABLocalURL, bool>();
		extraDownload = null;
	}

	public static void AddAllTablesNextDownloadEntry()
	{
		AddNextDownloadEnties(AllTableAssetBundlePathes);
	}

	public static void AddAllAudiosNextDownloadEntry()
	{
		AddNextDownloadEnties(AllAudioAssetBundlePathes);
	}
	
	public static void AddAllWindowImagesNextDownloadEntry()
	{
		// Window image indices 1 to 32 inclusive.
		for (int i = 1; i <= 32; ++i)
		{
			AddNextDownloadEntry(WindowImages.GetWindowImageAssetPath(i));
		}
	}

	public static void AddNextDownloadEntry(string relPath)
	{
		// Indexer assignment overwrites an equal key instead of throwing. InitNextDownload must
		// have created nextDownload before this is called.
		nextDownload[masterListManager.GetABUrl(relPath)] = true;
	}

	public static void AddNextDownloadEnties(string[] strs)
	{
		foreach(var str in strs)
		{
			AddNextDownloadEntry(str);
		}
	}

	public static void SetExtraDonwloadProc(string[] relpath)
	{
		// Duplicate path strings are skipped before they are resolved, and any earlier extra list
		// is replaced.
		var alr = new Dictionary<string, bool>();

		extraDownload = new Dictionary<ABLocalURL, bool>();

		foreach (var str in relpath)
		{
			if (alr.ContainsKey(str))
			{
				continue;
			}
			
			alr[str] = true;
			extraDownload[masterListManager.GetABUrl(str)] = true;
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		
		// Gives OnPlayerUpdate a manager to read progress from.
		abcm = new AssetBundleCacheManager();

		BCGoogleAds.HideBanner();
	}
	
	void OnDownloadCallback(AssetBundleCacheManager abcm) {
		// Shows finished over total; for example, 3 of 10 done gives "Download 3/10".
		var message = string.Format("Download {0}/{1}", abcm.TotalFinished, abcm.TotalDownloads);
		DLSprite.SetLoadingDisplay(message);
		
		ShowCharaIfLoaded();
	}
	
	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		
		DLSprite.ProgressMessage.text = string.Format("Download {0}/{1}", abcm.TotalFinished, abcm.TotalDownloads);
	}

	public void OnDownloadCompleted()
	{
		// If the notice is still up, a coroutine polls every frame until it is hidden and then
		// moves on.
		if (!isNoticeProcess)
		{
			GoNextScene();
		}
		else
		{
			StartCoroutine(waitNoticeModeAndGoNextScene());
		}
	}

	IEnumerator waitNoticeModeAndGoNextScene()
	{
		while(isNoticeProcess)
		{
			yield return null;
		}

		GoNextScene();

		yield break;
	}

	IEnumerator startRevealNoticeMode()
	{
		// Waits until the deadline set in OnAwake, then hides the notice and releases the scene
		// change.
		while(initialMustWait > DateTime.UtcNow)
		{
			yield return null;
		}

		InitialNotice.SetActive(false);

		isNoticeProcess = false;

		yield break;
	}
	
	/// <summary>
	/// Any UI button skips ahead, whatever string it passes, without waiting for downloads or the
	/// notice.
	/// </summary>
	public void OnUIButtonClicked(string str)
	{
		GoNextScene();
	}
	
	public void GoNextScene()
	{
		isNoticeMode = false;

		// A reserved interstitial is used once. With ads skipped, the scene loads directly;
		// otherwise the ad is shown and the scene loads in its callback.
		if (reserveInterstitial)
		{
			reserveInterstitial = false;

			if (doc.SkipAdFlag)
			{
				LocalScene.LoadLevel(NextSceneName);
				return;
			}
			else
			{
				BCGoogleAds.ShowInterstitial(() => { LocalScene.LoadLevel(NextSceneName); });
			}
		}
		else
		{
			LocalScene.LoadLevel(NextSceneName);
		}
	}

    /// <summary>
    /// Keeps whatever downloads are already queued; the WithInit variant clears the queue first.
    /// </summary>
    public static void LoadNextWaitingScene(string NextSceneName)
    {
		WaitingScene.NextSceneName = NextSceneName;
        LocalScene.LoadLevel(ScenesDefinition.SceneLoadingName);
    }

    public static void LoadNextWaitingSceneWithInit(string NextSceneName, params string[] loadAssetPathes)
    {
		WaitingScene.NextSceneName = NextSceneName;

		InitNextDownload();
		
		var alr = new Dictionary<string, bool>();

		foreach (var str in loadAssetPathes)
		{
			if (alr.ContainsKey(str))
			{
				continue;
			}

			alr[str] = true;
			AddNextDownloadEntry(str);
		}

		LocalScene.LoadLevel(ScenesDefinition.SceneLoadingName);
    }

	public static void LoadWaitSceneForTown()
	{
		// The chosen characters are handed to CaravanScene through its static field, and their
		// images are queued with the stage and monster tables.
		var ch = CaravanRandomSkitChooser.ChooseCaravanCharas(doc);
		
		string[] charaPathes = CharaImages.GetCharaImagePathes(ch.Map((e) => e.CharaId).ToArray());
		
		CaravanScene.ReservedDisplayCharas = ch;
		
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneCaravanName,
		                             new string[] {
		                             DungeonStage.AssetBundlePath,
		                             StageFloor.AssetBundlePath,
		                             FloorWaves.AssetBundlePath,
		                             Monsters.AssetBundlePath }.Concat(charaPathes).ToArray());
	}
	
	public static void LoadWaitSceneForPrepare()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneEquipMenuName);
	}

	public static void LoadWaitSceneForShopMain()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneShopMainName);
	}

	public static void LoadWaitSceneForShopChara()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneShopCharaName);
	}

	public static void LoadWaitSceneForShopItem()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneShopItemName);
	}

	public static void LoadWaitSceneForShopMoney()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneShopMoneyName);
	}
	
	public static void LoadWaitSceneForOthers()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneOthersName);
	}

	public static void LoadWaitSceneForOp()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneOpName,
		                             OpImages.AssetBundlePath(1),
		                             OpImages.AssetBundlePath(2));
	}

	public static void LoadWaitSceneForDungeonSelect()
	{
		var gmdata = GetMainGameDataS();

		// Stage-star changes take precedence over initial position, and dungeon reveal over stage
		// reveal. The flags are then cleared so each change is signalled once.
		if (gmdata.SetsModifyStageStars)
		{
			SetGameSessionStore("InitialSelected");
			SetGameSessionStore("InitialSelectedAndStar");
		}
		else if (gmdata.SetsInitialPosition)
		{
			SetGameSessionStore("InitialSelected");
		}
		
		if (gmdata.SetsRevealDungeon)
		{
			SetGameSessionStore("RevealNextDungeon");
		}
		else if (gmdata.SetsRevealStage)
		{
			SetGameSessionStore("RevealNextStage");
		}
		
		gmdata.ClearStageModifyInfo();

		string[] assts = DungeonIconImage.GetAllIconImage();

		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneSelectDungeonName, assts);
	}
	
	public static void LoadWaitSceneForCharaDetail()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneCharaSentakuName);
	}
	
	public static void LoadWaitSceneForGousei()
	{
		LoadNextWaitingSceneWithInit(ScenesDefinition.SceneItemGouseiName);
	}

	public static void LoadWaitSceneForTitleWithInitMode()
	{
		// Queues all tables and audio and turns on notice mode, then loads without clearing the
		// queue it has just filled.
		InitNextDownload();
		AddAllTablesNextDownloadEntry();
		AddAllAudiosNextDownloadEntry();
		SetNoticeMode();
		LoadNextWaitingScene(ScenesDefinition.SceneTitleName);
	}

	public static bool TryLoadWaitSceneForDebugMenu()
	{
		// The first call marks the session with "debug" and goes to the initial scene. Later calls
		// open the debug scene unless it is already loaded, in which case false is returned.
		if (!CheckGameSessionStore("debug"))
		{
			SetGameSessionStore("debug");
			LocalScene.LoadLevel(ScenesDefinition.SceneInitialSceneName);
			return true;
		}
		else if (LocalScene.LoadedLevelName != ScenesDefinition.SceneDebugName)
		{
			LocalScene.LoadLevel(ScenesDefinition.SceneDebugName);
			return true;
		}

		return false;
	}
	
	protected override void OnDestroyChain()
	{
		simpleScreenFlag = false;
		
		// Unload(true) also destroys objects loaded from these bundles, including the textures set
		// on the sprites and polygons.
		if (forSpecialWWW != null)
		{
			forSpecialWWW.assetBundle.Unload(true);
		}
		
		if (forAoriWWW != null)
		{
			forAoriWWW.assetBundle.Unload(true);
		}
		
		if (forCharaWWW != null)
		{
			forCharaWWW.assetBundle.Unload(true);
		}
		
		if (AudioMaster.ThisInstance != null)
		{
			AudioMaster.ThisInstance.ResetLoopAudioDic();
		}
		
		base.OnDestroyChain();
	}
}
