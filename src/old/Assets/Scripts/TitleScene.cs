/*
 * Drives the title screen as a per-frame state machine over the private state field, which the
 * Unity callbacks and asynchronous server callbacks both read and write. OnAwake queues the table
 * and image asset bundles and, once they arrive, sets StartServerProcessBeforeFadeIn;
 * OnPlayerUpdate then registers a new user, checks a pending migrate code, or loads the user's
 * data from the server, and fades the screen in. The shared serverDataLoadFlags dictionary records
 * which server replies have arrived, and it gates both the start sprite and the field tap. A tap
 * routes to the opening and tutorial, a paused dungeon, or the town through WaitingScene
 * downloads. The migrate dialogs, the cache-delete dialog and the exit dialog each swap the state
 * so that input reaches only the open window.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UniRx;
using UnityEngine;

#pragma warning disable 0169
public class TitleScene : HSDLocalScene
{
    /// <summary>
    /// Touch name passed to TouchProcess2D while in the Playing state.
    /// </summary>
    public const string MainTouch = "MainTouch";

	public SsAnimation Window01OkCancel;
	public SsAnimation Window02OkOnly;
	public LocalAnchorPoints Anchors;
	public GameObject WBPrefab;
	public TextMesh UserId;
	public TextMesh VersionString;
	public WholeSizeEventClickable Field;
	public CommonFader Fader;
	public UICanvasFader UIFader;
	public SsSprite GameStartSprite;
	public SsSprite SsHikitsugiButton;
	public SsSprite SsClearCacheButton;

	public WindowIDPassRootComponent IDPassDialog;
	public Window01Component HikitsugiCautionWindow;
	public Window01Component CacheDeleteCautionWindow;
	public Window01Component HikitsugiCancelWindow;
	public Window01Component ConfirmEndAppWindow;
	
	public static readonly string TutorialEquipSessionFlag = "TutorialEquipSessionFlag";
	public static readonly string EquipTutorialEndFlag = "EndEquipTutorial";
	public static readonly string WindowRouteFlag = "WindowRouteFlag";
	
	/// <summary>
	/// States that start asynchronous work first switch to None so the same frame-driven step
	/// cannot run twice. The callbacks later pick the next state.
	/// </summary>
	private TitleScene.LocalState state;

	/// <summary>
	/// Maps each pending server request to whether its reply has been read. Keys are recreated
	/// whenever a load or register pass starts, and each success callback sets its key to true.
	/// </summary>
	private ReactiveDictionary<string, bool> serverDataLoadFlags;
	
	/// <summary>
	/// Input and server steps in OnPlayerUpdate are selected by these values; None means idle or
	/// waiting for a callback.
	/// </summary>
	private enum LocalState
	{
		StartLoadingUserData,
        RetryMigrateCheckProcess,
        None,
		StartServerProcessBeforeFadeIn,
		ServerProcessing,
		FadeIn,
		FadeOut,
		Playing,
		HikitsugiCaution,
		HikitsugiInput,
		HikitsugiCancel,
		CacheDeleteCaution,
        ConfirmEndApp,
	}
	
	protected override SceneNameCode SceneCodeName
	{
		get
		{
			return SceneNameCode.TitleScene;
		}
	}
	
	public LanguageSettingRoot LanguageWindow;
	
	public void ClearCacheAndClearDataAndExit()
	{
	}

	public void ClearTutorialAndExit()
	{
		// Clears the document's OtherFlags before the application quits.
		doc.OtherFlags.Clear();
		UnityEngine.Application.Quit();
	}
	
	public void GoSkit()
	{
	}
	
	public void ExportDataUsingMail()
	{
	}

	public void TestIAPProccess()
	{
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();

		// The jingle source is muted unless the stored cursor value is 1, and a missing key
		// defaults to 1.
		if (UnityEngine.PlayerPrefs.GetInt(BCPPKeys.JingleVolumeCursor, 1) != 1)
		{
			PersistentSingleton.JingleAudioSource.volume = 0f;
		}
	                
		// All dialog windows start hidden, and the handlers that show them set their callbacks
		// each time.
		HikitsugiCautionWindow.gameObject.SetActive(false);
		CacheDeleteCautionWindow.gameObject.SetActive(false);
		HikitsugiCancelWindow.gameObject.SetActive(false);
		ConfirmEndAppWindow.gameObject.SetActive(false);

		// The start prompt stays hidden until the server data flags report completion.
		LssProc.SetRendererEnable(GameStartSprite, false);
		serverDataLoadFlags = new ReactiveDictionary<string, bool>();
		
		// Setting an existing key in a ReactiveDictionary raises a Replace event, so each reply
		// that flips its flag to true re-runs this test. First completes the subscription after
		// the first true result, so this block runs at most once per scene instance.
		serverDataLoadFlags.ObserveReplace()
		.Select(_ => serverDataLoadFlags.MatchForAllForBoolValues(false))
		.First(x => x)
		.Subscribe(_ =>
			{
				// Updates the ID text with the name read from the server, replacing the
				// stored-prefs name shown in OnStart.
				if ( ! string.IsNullOrEmpty(doc.UserName))
				{
					SetContactIdText(
						UnityEngine.PlayerPrefs.GetString(BCPPKeys.ContactId, string.Empty),
						doc.UserName);
				}
				LssProc.SetRendererEnable(GameStartSprite, true);
			});
		
		InitReserveLoading();
		AddReserveLoadingAllTablesAssetBundles();
		AddReservedLoadingAllImagesAssetBundles();
		// The callback builds the table instances from the reserved bundles before the server
		// steps begin. Those steps start because the state set here is picked up on the next
		// OnPlayerUpdate.
		StartReservedDownload(() =>
		                      	{
		                      		InitInstanceAllTable();
									state = TitleScene.LocalState.StartServerProcessBeforeFadeIn;
		                      	});
		
		Field.OnFieldClicked = () =>
		{
			// Taps are ignored until every server flag is done and the scene is Playing. Switching
			// to None right away blocks a second tap during the fade.
			if ( ! serverDataLoadFlags.MatchForAllForBoolValues(false))
			{
				return;
			}
			if (state != TitleScene.LocalState.Playing)
			{
				return;
			}
			state = TitleScene.LocalState.None;				
			BCGoogleAds.SetBannerInvisible(doc.SkipAdFlag);
			PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE01);
			UIFader.gameObject.SetActive(true);
			UIFader.PlayFadeOut(delegate
			                      	{
				// The opening and tutorial path is taken only when neither the server Tutorial
				// flag nor the local BattleTutorial value of 1 is present.
				if ( ! BCConnectFlow.CheckServerFlag(doc, "Tutorial")
					&& ! BCPPKeys.CheckInt(BCPPKeys.BattleTutorial, 1))
				{
					GoOpeningAndTutorialProc(this);
					return;
				}

                if (BCConnectFlow.CheckServerFlag(doc, "Tutorial"))
                {
                    BCPPKeys.SetAndSaveInt(BCPPKeys.TutorialFirstCaravan, 1);
                }

				// A saved pause takes priority over the town, and the dungeon is restored instead.
				if (PauseData.CheckPausedData())
				{
					DebugScene.restoreDungeonProc(GetMainGameData(), doc);
					return;
				}
				
				WaitingScene.LoadWaitSceneForTown();
				
				WaitingScene.AddAllTablesNextDownloadEntry();
				WaitingScene.AddNextDownloadEntry(WeaponSkillMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(ItemsMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(DungeonStage.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(StageFloor.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(FloorWaves.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(Monsters.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(HomeImage.AssetBundlePath(0));
				WaitingScene.AddNextDownloadEntry(CharactorMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(SkitScenarioMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(AwakeSkillMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(CharaPersonalMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(QuestMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(WindowMessageMaster.AssetBundlePath);
				WaitingScene.AddAllWindowImagesNextDownloadEntry();
				WaitingScene.AddNextDownloadEnties(CharaImages.GetCharaImagePathes(doc.GetCharaIds()));
				
				// Runs for each finished download. When the items bundle arrives, ItemsMaster is
				// built from it, and the icon and equip image paths it yields are queued as extra
				// downloads.
				WaitingScene.OnEachDownloadFinishedBeforeErase = (e, ww) =>
				{
					if (ww.url.Contains(ItemsMaster.AssetBundlePath))
					{
						ItemsMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
						string[] List = GetLocalDocuments().GetAllItemIconAndEquipImageEntry();
						WaitingScene.SetExtraDonwloadProc(List);
						WaitingScene.SetExtraDonwloadProc(ItemsMaster.GetAllIcons());
					}
				};
				
				LoadLevel(ScenesDefinition.SceneLoadingName);
			});
		};
				
		// Keeps OnPlayerUpdate idle until the reserved-download callback sets
		// StartServerProcessBeforeFadeIn.
		state = TitleScene.LocalState.None;
	}
	
	public void OnCacheClearClicked()
	{
		UnityEngine.Caching.CleanCache();
	}
	
	public void OnLanguageClicked()
	{
		LanguageWindow.gameObject.SetActive(true);
		LanguageWindow.Init();
	}

	public void OnLoadDataClicked()
	{
	}

	public void OnToTestSceneButtonClicked()
	{
	}

	/// <summary>
	/// Static variant that sets the current character id and queues roughly the same downloads as
	/// the town path. It then loads the loading scene with SceneMonsterTestName as the next scene.
	/// </summary>
	public static void OnToTestSceneButtonClickedProc(
		HSDLocalDocuments doc, int cid)
	{
		doc.CurrentChara.CharaId = cid;

		WaitingScene.NextSceneName = ScenesDefinition.SceneMonsterTestName;

			
				WaitingScene.InitNextDownload();
				
				WaitingScene.AddAllTablesNextDownloadEntry();
				WaitingScene.AddNextDownloadEntry(WeaponSkillMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(ItemsMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(DungeonStage.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(StageFloor.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(FloorWaves.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(Monsters.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(HomeImage.AssetBundlePath(0));
				WaitingScene.AddNextDownloadEntry(CharactorMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(SkitScenarioMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(AwakeSkillMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(CharaPersonalMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(QuestMaster.AssetBundlePath);
				WaitingScene.AddNextDownloadEntry(WindowMessageMaster.AssetBundlePath);
				WaitingScene.AddAllWindowImagesNextDownloadEntry();		
				WaitingScene.AddNextDownloadEnties(CharaImages.GetCharaImagePathes(doc.GetCharaIds()));
				
				WaitingScene.OnEachDownloadFinishedBeforeErase = (e, ww) =>
				{
					if (ww.url.Contains(ItemsMaster.AssetBundlePath))
					{
						ItemsMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
						// Uses the doc parameter passed in rather than GetLocalDocuments, because
						// this method is static.
						string[] List = doc.GetAllItemIconAndEquipImageEntry();
						WaitingScene.SetExtraDonwloadProc(List);
						WaitingScene.SetExtraDonwloadProc(ItemsMaster.GetAllIcons());
					}
				};
				
				LoadLevel(ScenesDefinition.SceneLoadingName);
		}
	
	public void OnWebVewTestClicked()
	{
		GameObject obj = Instantiate(WBPrefab) as GameObject;
		obj.transform.parent = this.Anchors.UIRoot.transform;
		obj.transform.localPosition = Vector3.zero;
		// After being set at the UI root's local origin, the instance is moved 100 units along its
		// own negative z axis.
		obj.transform.Translate(0f, 0f, -100f);
	}
	
	protected override void OnStart()
	{
		base.OnStart();

		InitialSceneScript.CallPushRegisterProc();

		// Overwrites whatever version text the scene object carried.
		VersionString.text = "Ver. 1.2.3";
		
		SetContactIdText(
			UnityEngine.PlayerPrefs.GetString(BCPPKeys.ContactId, string.Empty),
								   UnityEngine.PlayerPrefs.GetString(BCPPKeys.UserInputName, string.Empty));
		
		UA.SetUID(UnityEngine.PlayerPrefs.GetString(BCPPKeys.ContactId, "NO-contactId"));
		
		// The UI fader starts fully black, so the FadeIn state later reveals the screen. The other
		// fader stays off until a dialog calls for the half-black overlay.
		UIFader.SetFullBlack();
		Fader.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Loads user data in two stages. BcUserStock is fetched first, and only its success starts the
	/// five parallel requests in procServerAccess2. Each failure opens the error scene with its own
	/// InitProcess sub code, 1 to 6, so the failing request can be identified.
	/// </summary>
	public static void ProcessServerAccessFirst(
		HSDLocalDocuments doc,
		MonoBehaviour forCoroutine,
		IDictionary<string, bool> forDetectComplete)
	{

		new HCObjectsTable().CallObjectsTable(
			forCoroutine,
			HoneycombEnv.CurrentAccessToken,
			HoneycombEnv.SignatureKey,
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"BcUserStock",
			(info, header) =>
				{
					UnityEngine.Debug.LogWarning(info);
					UnityEngine.Debug.LogWarning(header["DATE"]);

					doc.ReadUserStockInfo(info["item"]);

					procServerAccess2(
						doc,
						forCoroutine,
						forDetectComplete);
				},

			error => GlobalErrorScene.LoadErrorScene(
				SceneNameCode.InitProcess.CreateSubCode(1),
				error)
			);
	}

	private static void procServerAccess2(
		HSDLocalDocuments doc,
		MonoBehaviour forCoroutine,
		IDictionary<string, bool> forDetectComplete)
	{
		// Clearing and re-adding the five keys as false resets completion for every reload,
		// including a reload after a migrate cancel.
		forDetectComplete.Clear();
		forDetectComplete["time"] = false;
		forDetectComplete["ru"] = false;
		forDetectComplete["items"] = false;
		forDetectComplete["charas"] = false;
		forDetectComplete["bitems"] = false;

		new HCObjectsExchange()
			.GetTime(HSDLocalScene.PersistentSingleton, sTime =>
				{
					UnityEngine.Debug.LogWarning(string.Format("serverTime = {0}", sTime));
					var mgd = HSDLocalScene.GetMainGameDataS();
					mgd.ServerUnixEpochTime = sTime;
				
					// Computes the offset between the device clock and the server's Unix time.
					var sec = UnixEpochTimeLogic.CalcDiffSec(
						DateTime.UtcNow,
						(int)sTime);
				
					// Offsets of 30 seconds or less are treated as zero. For example, 45 is kept
					// as 45, while -12 becomes 0.
					sec = Mathf.Abs(sec) > 30 ? sec : 0;
					mgd.CorrectionSec = sec;
				
					// The time request has no error callback, so this flag becomes true only when
					// the time arrives.
					forDetectComplete["time"] = true;
				});
		
		new HCObjectsTable().CallObjectsTable(
			forCoroutine,
			HoneycombEnv.CurrentAccessToken,
			HoneycombEnv.SignatureKey,
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"BcRootUser",
			(info, header) =>
				{
					UnityEngine.Debug.LogWarning(info);
					UnityEngine.Debug.LogWarning(header["DATE"]);

					// A BcRootUser reply without "item" opens the error scene with EC107, and the
					// "ru" flag then stays false.
					if (!info.ContainsKey("item"))
					{
						GlobalErrorScene.LoadErrorScene(
							SceneNameCode.InitProcess.CreateSubCode(2),
							"EC107");
						return;
					}

					doc.ReadBasicInfo(info["item"]);
					// Stores the server-side name so that OnStart can show it on the next launch
					// before any server reply.
					UnityEngine.PlayerPrefs.SetString(
						BCPPKeys.UserInputName,
						doc.UserName);
					UnityEngine.PlayerPrefs.Save();

					forDetectComplete["ru"] = true;
				},

			error => GlobalErrorScene.LoadErrorScene(
				SceneNameCode.InitProcess.CreateSubCode(3),
				error)
			);
		
		new HCObjectsTableList().CallObjectsTableList(
			forCoroutine,
			HoneycombEnv.CurrentAccessToken,
			HoneycombEnv.SignatureKey,
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"BcUserEquip",
			"asc",
			"0",
			1000,
			0,
			(info, header) =>
				{
					UnityEngine.Debug.LogWarning(info);
					UnityEngine.Debug.LogWarning(header["DATE"]);

					info["items"].Each(it => doc.ReadEquipInfo(it));

					forDetectComplete["items"] = true;
				},
			
			error => GlobalErrorScene.LoadErrorScene(
				SceneNameCode.InitProcess.CreateSubCode(4),
				error)
			);
	
		
		new HCObjectsExchange().RefreshCharas(
			forCoroutine,
			null,
			(info, header) =>
				{
					// Character data comes nested under info.charas instead of a top-level "items"
					// list.
					info["info"]["charas"].Each(it => { doc.ReadCharInfo(it); });
					forDetectComplete["charas"] = true;
				},
			
			error => GlobalErrorScene.LoadErrorScene(
				SceneNameCode.InitProcess.CreateSubCode(5),
				error)
			);
	
		
		new HCObjectsTableList().CallObjectsTableList(
				forCoroutine,
			HoneycombEnv.CurrentAccessToken,
			HoneycombEnv.SignatureKey,
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"Item",
			"asc",
			"0",
			1000,
			0,
			(info, header) =>
				{
					UnityEngine.Debug.LogWarning(info);
					UnityEngine.Debug.LogWarning(header["DATE"]);
					
					// A reply without "items" counts as an empty list, and the "bitems" flag still
					// completes.
					if (info.ContainsKey("items"))
					{
						info["items"].Each(it => doc.ReadItemInfo(it));
					}

					forDetectComplete["bitems"] = true;
				},
			
			error => GlobalErrorScene.LoadErrorScene(
				SceneNameCode.InitProcess.CreateSubCode(6),
				error)
			);
	}

	/// <summary>
	/// Sorts the models returned by CreateUser by the first key found, in the order below. An entry
	/// holding both "chara_id" and "user_name" goes only to ReadCharInfo, and entries matching no
	/// key are skipped.
	/// </summary>
	private static void ParseInitialJson(HSDLocalDocuments doc, JsonData src)
	{
		var models = src["create_models"];

		for (int i = 0; i < models.Count; i++)
		{
			var it = models[i];
			if (it.ContainsKey("bc_user_equip"))
			{
				doc.ReadEquipInfo(it);
			} else if (it.ContainsKey("chara_id")) {
				doc.ReadCharInfo(it);
			} else if (it.ContainsKey("mahouseki")) {
				doc.ReadUserStockInfo(it);
			} else if (it.ContainsKey("user_name")) {
				doc.ReadBasicInfo(it);
				UnityEngine.PlayerPrefs.SetString(BCPPKeys.UserInputName, doc.UserName);
				UnityEngine.PlayerPrefs.Save();
			} else if (it.ContainsKey("basic_item")) {
				doc.ReadItemInfo(it);
			}
		}
	}
	
	/// <summary>
	/// Creates the user on the server and reads the initial models it returns. Only the "ecx" flag
	/// gates the start prompt here, and the state moves to next only on success.
	/// </summary>
	private void processInitRegister(TitleScene.LocalState next)
	{
		state = TitleScene.LocalState.None;

		serverDataLoadFlags.Clear();
		serverDataLoadFlags["ecx"] = false;
		
		new HCObjectsExchange().CallObjectsExchange(
			this,
			HoneycombEnv.CurrentAccessToken,
			HoneycombEnv.SignatureKey,
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				"{{\"rule_id\":\"C001\",\"bc\": {{ \"username\": {0} }} }}",
				JsonMapper.ToJson(doc.UserName ?? string.Empty)),
			"CreateUser",
			(info, header) =>
				{
					ParseInitialJson(doc, info);

					UnityEngine.Debug.LogWarning(info);
					UnityEngine.Debug.LogWarning(header["DATE"]);

					serverDataLoadFlags["ecx"] = true;

					// Clears the session marker so that later passes take the normal load path.
					// The stored IsNotNewUser value of 1 records that registration finished.
					SetGameSessionStore("CreateNewUser", false);
					UnityEngine.PlayerPrefs.SetInt("IsNotNewUser", 1);
					state = next;
				},

			error =>
				{
					UnityEngine.Debug.LogError(error);
					GlobalErrorScene.LoadErrorScene(
						this.CreateSubSceneCode(5),
						error);
				}
			);
	}
	
	private void SetContactIdText(string str, string uuid)
	{
		// The first placeholder is always empty, so the text reads "ID: " plus the contact id,
		// then a second labelled line with the name.
		UserId.text = string.Format("{0}ID: {1}\nニックネーム: {2}",
			string.Empty, str, uuid);
	}

	/// <summary>
	/// Shown while a migrate code is pending. Cancel goes to RetryMigrateCheckProcess, which asks
	/// the server again on the next frame. OK calls migrateCancel, and only after the server
	/// confirms is the stored code cleared and a notice shown whose buttons both start the normal
	/// user data load.
	/// </summary>
	private void ShowMigratingDisplay()
	{
		state = TitleScene.LocalState.HikitsugiCancel;
		HikitsugiCancelWindow.OnCanceled = delegate
		{
			Fader.gameObject.SetActive(false);
			state = TitleScene.LocalState.RetryMigrateCheckProcess;
		};

		Fader.PlayHalfBlack(-90f);
		HikitsugiCancelWindow.OnSubmitted = delegate
		{
			this.migrateCancel(
				delegate
		            {
				        state = TitleScene.LocalState.HikitsugiCancel;
				        UnityEngine.PlayerPrefs.SetString(BCPPKeys.MigrateCode, string.Empty);
				        HikitsugiCancelWindow.OnCanceled = delegate
							{
							Fader.gameObject.SetActive(false);
							state = TitleScene.LocalState.StartLoadingUserData;
				            };
				        HikitsugiCancelWindow.OnSubmitted = delegate
							{
							Fader.gameObject.SetActive(false);
							state = TitleScene.LocalState.StartLoadingUserData;
				            };
					
				        HikitsugiCancelWindow
				            .SetActiveAndStartWithSSA(
							Window02OkOnly,
							"引き継ぎを中止しました。\nIDとPASSが失効しました。\n\n引き継ぎを行う場合\n再度引き継ぎの準備を\n行ってください。",
							() => {});
				    });
		};
		
		HikitsugiCancelWindow.SetActiveAndStartWithSSA(
			Window02OkOnly,
			"引き継ぎ準備中です。\n\n新しい端末へ引き継ぎを行うか\n引き継ぎを中止するまで\nアプリをプレイできません。\n\n引き継ぎを中止しますか？",
			() => {});
	}
	
	/// <summary>
	/// Both buttons lead to StartLoadingUserData. The stored migrate code is cleared in the
	/// window's start callback, so the next launch skips the migrate check.
	/// </summary>
	private void ShowExpiredDisplay()
	{
		state = TitleScene.LocalState.HikitsugiCancel;
		
		Fader.PlayHalfBlack(-90f);
        HikitsugiCancelWindow.OnSubmitted = delegate
						{
			                Fader.gameObject.SetActive(false);
			                state = TitleScene.LocalState.StartLoadingUserData;
					   };
        HikitsugiCancelWindow.OnCanceled = delegate
						{
							Fader.gameObject.SetActive(false);
							state = TitleScene.LocalState.StartLoadingUserData;
					   };
			
		HikitsugiCancelWindow
			.SetActiveAndStartWithSSA(
			        Window02OkOnly,
			        "引き継ぎ用のIDとPASSの\n有効期間が過ぎました。\n\n引き継ぎを行う場合\n再度引き継ぎの準備を\n行ってください。",
					() => UnityEngine.PlayerPrefs.SetString(BCPPKeys.MigrateCode, string.Empty));
	}

	protected void migrateProcesss(int result)
	{
		if (result == 1)
		{
			// 引き継ぎ中
			this.ShowMigratingDisplay();
		}
		else
		{
			// 有効期限切れ
			this.ShowExpiredDisplay();
		}
	}

	/// <summary>
	/// Only EC101 with a stored migrate code wipes cached bundles and all PlayerPrefs, resets the
	/// document and restarts from the initial scene. EC101 without a stored code, like every other
	/// error, opens the error scene with sub code 1.
	/// </summary>
	protected void processMigrateError(string err)
	{
		if (err == "EC101")
		{
			// 存在しないコードエラーの場合、キャッシュを削除してClearData
			if (!string.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString(BCPPKeys.MigrateCode, string.Empty)))
			{
				UnityEngine.Caching.CleanCache();

				UnityEngine.PlayerPrefs.DeleteAll();
				UnityEngine.PlayerPrefs.Save();
				InitDocument();
				LoadLevel(ScenesDefinition.SceneInitialSceneName);
				return;
			}
		}

		GlobalErrorScene.LoadErrorScene(this.CreateSubSceneCode(1), err);
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		
		switch (state)
		{
			case TitleScene.LocalState.RetryMigrateCheckProcess:
				state = TitleScene.LocalState.None;
				// Switching to None before the request prevents a new check on every frame until
				// the reply arrives.
				new HCMigrateGet().CallCheckMigrateState(
					this, 
					ism => this.migrateProcesss(ism),
					this.processMigrateError);
				break;
			case TitleScene.LocalState.StartLoadingUserData:
			
				// Playing is set right away, but taps and input still wait on the flags that this
				// load resets.
				ProcessServerAccessFirst(doc, PermanentComponent.Instance, serverDataLoadFlags);
				state = TitleScene.LocalState.Playing;
				break;
			
			case TitleScene.LocalState.StartServerProcessBeforeFadeIn:
				
				state = TitleScene.LocalState.None;
				
				// The new-user session marker takes precedence over a pending migrate code, and a
				// pending code takes precedence over a plain data load.
				if (CheckGameSessionStoreA("CreateNewUser"))
				{
					this.processInitRegister(TitleScene.LocalState.FadeIn);
				} 
				else if ( ! string.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString(BCPPKeys.MigrateCode, string.Empty)))
				{
					new HCMigrateGet().CallCheckMigrateState(
						this,
						ism =>
							{
								// The state stays None through the fade, and the migrate result
								// picks the next state when the fade ends.
								UIFader.PlayFadeIn(delegate
								{
									UIFader.gameObject.SetActive(false);
									this.migrateProcesss(ism);
								});
							},
						this.processMigrateError);
				}
				else
				{
					// The data load and the fade-in run at the same time, and the flags keep input
					// blocked until every reply is read.
					ProcessServerAccessFirst(doc, PermanentComponent.Instance, serverDataLoadFlags);
					state = TitleScene.LocalState.FadeIn;
				}
				break;

			case TitleScene.LocalState.ServerProcessing:
				state = TitleScene.LocalState.FadeIn;
				break;
			
			case TitleScene.LocalState.FadeIn:				
				
				// None during the fade prevents the fade from being restarted on each frame.
				state = TitleScene.LocalState.None;
				UIFader.PlayFadeIn(delegate
				                   	{
				                   		UIFader.gameObject.SetActive(false);
				                   		state = TitleScene.LocalState.Playing;
				                   	});
				break;
			
			case TitleScene.LocalState.Playing:
				// Input is ignored until MatchForAllForBoolValues(false) holds, the same test that
				// shows the start prompt.
				if ( ! serverDataLoadFlags.MatchForAllForBoolValues(false))
				{
					return;
				}

				if (InputExt.IfBackKeyProcess())
				{
					EndAppComfirmByAndroidBackKey();
					return;
				}

				this.TouchProcess2D(MainTouch);
				
				// The transfer button is tested before the cache button, so at most one of them
				// reacts to a press in a given frame.
				if (InputExt.MouseProcessIfDown(Camera.main, HikitsugiMouseProc))
				{
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
					state = TitleScene.LocalState.HikitsugiCaution;
				}
				else if (InputExt.MouseProcessIfDown(Camera.main, CashDeleteMouseProc))
				{
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
					state = TitleScene.LocalState.CacheDeleteCaution;
				}
				break;
			
			case TitleScene.LocalState.HikitsugiCaution:
				
				if (InputExt.IfBackKeyProcess())
				{
					HikitsugiCautionWindow.BackKeyProcess();
					return;
				}
				
				if (InputExt.MouseProcessIfDown(Camera.main, HikitsugiCautionWindow.MouseProc))
				{
					state = TitleScene.LocalState.HikitsugiInput;
				}
				
				break;

			case TitleScene.LocalState.CacheDeleteCaution:

				if (InputExt.IfBackKeyProcess())
				{
					CacheDeleteCautionWindow.BackKeyProcess();
					return;
				}

				// The window's own OnSubmitted and OnCanceled handlers, set in
				// CashDeleteMouseProc, restore Playing.
				InputExt.MouseProcessIfDown(Camera.main, CacheDeleteCautionWindow.MouseProc);

				break;

			case TitleScene.LocalState.HikitsugiInput:

				if (InputExt.IfBackKeyProcess())
				{
                    IDPassDialog.BackKeyProcess();
					return;
				}

                InputExt.MouseProcessIfDown(
                    Camera.main, IDPassDialog.MouseProc);

                break;

			case TitleScene.LocalState.HikitsugiCancel:

				if (InputExt.IfBackKeyProcess())
				{
					HikitsugiCancelWindow.BackKeyProcess();
					return;
				}

				InputExt.MouseProcessIfDown(Camera.main, HikitsugiCancelWindow.MouseProc);

				break;

			case TitleScene.LocalState.ConfirmEndApp:

				if (InputExt.IfBackKeyProcess())
				{
					this.ConfirmEndAppWindow.BackKeyProcess();
					return;
				}

				InputExt.MouseProcessIfDown(Camera.main, this.ConfirmEndAppWindow.MouseProc);

				break;
		}
	}
	
	/// <summary>
	/// Used as the hit test for the cache button's "part 2". On a hit, it switches state and
	/// darkens the screen at once, then opens the confirmation after the blink. Submitting cleans
	/// cached bundles and deletes any paused data, and the confirmation text names the paused data
	/// too when it exists.
	/// </summary>
	public bool CashDeleteMouseProc(Vector3 v3)
	{
		if (SsClearCacheButton.CheckPointForInput(v3, "part 2"))
		{
			state = TitleScene.LocalState.CacheDeleteCaution;
			Fader.PlayHalfBlack(-90f);
			LssProc.BlinkSprite(
				SsClearCacheButton, this, "part 2", false,
				() =>
                   {
				       string a = "ダウンロードしたキャッシュデータを\n削除します。\nよろしいですか？";
				       if (PauseData.CheckPausedData())
				       {
					       a = "ダウンロードした\nキャッシュデータと\n中断データを\n削除します。\nよろしいですか？";
				       }
				       CacheDeleteCautionWindow
                           .SetActiveAndStart(a, delegate { });
                       CacheDeleteCautionWindow.OnSubmitted = delegate
											{
                                                UnityEngine.Caching.CleanCache();
                                                if (PauseData.CheckPausedData())
												{
													PauseData.DeletePausedData();
												}
												Fader.gameObject.SetActive(false);
												state = TitleScene.LocalState.Playing;
                                           };
                       CacheDeleteCautionWindow.OnCanceled = delegate
										{
                                            Fader.gameObject.SetActive(false);
                                            state = TitleScene.LocalState.Playing;
                                   };
                   });
		    return true;
		}
		return false;
	}
	
	/// <summary>
	/// Hit test for the button's "part 1". After the blink, it opens the caution window, whose OK
	/// opens the ID and pass dialog. That dialog's OK passes the typed ID and pass to migrateKey
	/// only after the dialog has closed.
	/// </summary>
	public bool HikitsugiMouseProc(Vector3 v3)
	{
		if (SsHikitsugiButton.CheckPointForInput(v3, "part 1"))
		{
			LssProc.BlinkSprite(
				SsHikitsugiButton, this, "part 1", false,
				() =>
                   {
                           Fader.PushPlayHalfBlack(-90f);
                           HikitsugiCautionWindow
                               .SetActiveAndStart(
                                "※引き継ぎの注意※\r\nこの端末でご利用中の\r\n他のプレイデータがある場合\r\n引き継ぎを実行すると\r\nそのデータは利用できなくなります。",
                                delegate { });
                           state = TitleScene.LocalState.HikitsugiCaution;
                           HikitsugiCautionWindow.OnSubmitted = delegate
				            {
                                IDPassDialog                                .OpenDialog(string.Empty, delegate { });
					
                                IDPassDialog.OnClosePressed =
					                delegate
											{
                                                IDPassDialog.CloseDialog(() => Fader.gameObject.SetActive(false));
						                        state = TitleScene.LocalState.Playing;
                                            };
                                IDPassDialog.OnOKPressed =
					                delegate
											{
                                                IDPassDialog.CloseDialog(() =>
                                                                             {
                                                                                 string contactId = IDPassDialog.InputID.text;
                                                                                 string migrateCode = IDPassDialog.InputPass.text;
                                                                                 this.migrateKey(contactId, migrateCode);
                                                                             });
                                                // Playing is restored at once, while the close
                                                // animation and migrateKey finish later.
                                                state = TitleScene.LocalState.Playing;
						                   };
					   };
                           HikitsugiCautionWindow.OnCanceled = delegate
                                   	{
                                        Fader.gameObject.SetActive(false);
                                        state = TitleScene.LocalState.Playing;
                                   };
			});
			return true;
		}
		return false;
	}

	public void EndAppComfirmByAndroidBackKey()
	{
		// The state stays None until the window's start callback switches it to ConfirmEndApp, so
		// input reaches the window only once it is ready.
		this.Fader.PlayHalfBlack(-100f);
		this.state = LocalState.None;

		this.ConfirmEndAppWindow.OnCanceled = delegate
		{
			this.Fader.gameObject.SetActive(false);
			this.state = LocalState.Playing;
		};

		this.ConfirmEndAppWindow.OnSubmitted = delegate
		{
			UnityEngine.Application.Quit();
		};
		
		this.ConfirmEndAppWindow.SetActiveAndStart(
			"アプリを終了してよろしいですか？",
			() =>
               {
				   this.state = LocalState.ConfirmEndApp;
               });
	}
	
	/// <summary>
	/// Marks the session as the tutorial and sends the player to the fixed dungeon, floor and stage
	/// ids. Once OpeningProgress has been saved as 1, the opening is skipped; otherwise the opening
	/// plays first, and its finish callback saves the progress and then continues.
	/// </summary>
	public static void GoOpeningAndTutorialProc(HSDLocalScene scene)
	{
		SetGameSessionStore("Tutorial", true);
	
		MainGameData mgd = scene.GetMainGameData();
		HSDLocalDocuments doc = HSDLocalScene.doc;
		
		if (BCPPKeys.CheckInt(BCPPKeys.OpeningProgress, 1))
		{
			GoFavoriteFloor(doc, mgd, 999, 9990, 9000);
			return;
		}
		
		OpSceneScript.OnSceneFinished = delegate
		                        	{
		                        		BCPPKeys.SetAndSaveInt(BCPPKeys.OpeningProgress, 1);
                                        UA.CustomForFlag("GameOpeningProgress", "Opening", "EndMovie");
                                        GoFavoriteFloor(doc, mgd, 999, 9990, 9000);
		                        	};
		
		UA.CustomForFlag("GameOpeningProgress", "Opening", "StartMovie");
		WaitingScene.LoadWaitSceneForOp();
	}
	
	/// <summary>
	/// Prepares the dungeon run for the given dungeon, floor and stage ids and queues the bundles
	/// needed to enter it, with the loading scene moving on to the dungeon scene.
	/// </summary>
	public static void GoFavoriteFloor(
		HSDLocalDocuments doc,
		MainGameData main,
		int did,
		int fid,
		int sid)
	{
		doc.CurrentTryingDungeonId = did;
		doc.CurrentTryingFloorId = fid;
		doc.CurrentTryingStageId = sid;
		
		main.ResetCurrentSessionMemory();
		main.ClearTreasures();
		
		
		main.ResetCurrentSessionMemory();
		
		doc.ReleaseReservedItems();
			
		if (!HSDLocalScene.CheckGameSessionStore("Tutorial")) {
		} else {
			// A stage wave is drawn here only when the Tutorial session flag is set.
			StageFloor.DrawStageWave(doc, doc.CurrentTryingStageId);
		}
					
		WaitingScene.NextSceneName = ScenesDefinition.SceneDungeonName;
		
		WaitingScene.InitNextDownload();
		
		WaitingScene.AddAllTablesNextDownloadEntry();
		WaitingScene.AddNextDownloadEntry(DungeonStage.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(StageFloor.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(FloorWaves.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(SkitScenarioMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(WindowMessageMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(ItemsMaster.AssetBundlePath);
		WaitingScene.AddAllWindowImagesNextDownloadEntry();
		WaitingScene.AddNextDownloadEntry(WeaponSkillMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(Monsters.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(HomeImage.AssetBundlePath(0));
		WaitingScene.AddNextDownloadEntry(CharactorMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(AwakeSkillMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(CharaPersonalMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEntry(QuestMaster.AssetBundlePath);
		WaitingScene.AddNextDownloadEnties(CharaImages.GetCharaImagePathes(doc.GetCharaIds()));
		
		// Before extra downloads begin, the current character's HP is set to the full maximum
		// computed for its id and level.
		WaitingScene.OnBeforeExtraDownload = (d) =>
			{
				var ted = d.GetCurrentChara();
				var stat = CharactorMaster.GetActiveStatus(
					d, d.CurrentCharId, d.CurrentLevel);
				
				ted.CurrentHP = stat.TotalMaxHP;
			};

		// Masters that later steps read are built as soon as their bundles arrive. Once StageFloor
		// is ready, the background path for the chosen floor is queued.
		WaitingScene.OnEachDownloadFinishedBeforeErase = (e, ww) =>
		{
			if (ww.url.Contains(ItemsMaster.AssetBundlePath))
			{
				ItemsMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
				string[] List = doc.GetAllItemIconAndEquipImageEntry();
				WaitingScene.SetExtraDonwloadProc(List);
			}
			else if (ww.url.Contains(CharactorMaster.AssetBundlePath))
			{
				CharactorMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
			}
			else if (ww.url.Contains(CharaPersonalMaster.AssetBundlePath))
			{
				CharaPersonalMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
			}
			else if (ww.url.Contains(AwakeSkillMaster.AssetBundlePath))
			{
				AwakeSkillMaster.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
			}
			else if (ww.url.Contains(StageFloor.AssetBundlePath))
			{
				StageFloor.InitInstance(LocalAsset.ToFirstAssetsAsStringLocal(ww));
				WaitingScene.SetExtraDonwloadProc(new string[] { StageFloor.GetBGIDPath(doc.CurrentTryingFloorId) });
			}
		};

		LoadLevel(ScenesDefinition.SceneLoadingName);
	}
	
	/// <summary>
	/// Requests a key using the stored tokens. Only a reply containing "key" continues to
	/// migrateAccept, which then uses the locally stored Secret value.
	/// </summary>
	private void migrateKey(string contactId, string migrateCode)
	{
		AccessToken tokenSet = new AccessToken();
		tokenSet.LoadTokens();

		new HCMigrateKey()
			.CallMigrateKey(
				this,
				tokenSet,
				HoneycombEnv.SignatureKey,
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				(info, header) =>
					{
						Debug.LogWarning(header["DATE"]);
						
						if (info.ContainsKey("key"))
						{
							string us = PlayerPrefs.GetString(BCPPKeys.Secret, string.Empty);
							this.migrateAccept(
								tokenSet,
								migrateCode,
								contactId,
								us,
								info["key"].ToString());
						}
					},
				
				error => GlobalErrorScene.LoadErrorScene(
					this.CreateSubSceneCode(2),
					error)
			);
	}
	
	private void migrateAccept(AccessToken tokenSet, string migrateCode, string contactId, string us, string key)
	{
		// The submitted value is the SHA-512 hex digest of the SHA-256 hex digest of the stored
		// secret, with the server key appended.
		var calkey = HCMigrate.CalcSHA512HexDigest(
			HCMigrate.CalcSHA256HexDigest(us) + key);
		
		new HCMigrateAccept()
			.CallMigrateAccept(
				this,
				tokenSet,
				HoneycombEnv.SignatureKey,
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				calkey,
				contactId,
				migrateCode,
				(info, header) =>
					{
						Debug.LogWarning(info);
						Debug.LogWarning(header["DATE"]);

						// After a successful migration, the stored name is cleared and the
						// document is reset, and OK on the completion notice restarts from the
						// initial scene.
						PlayerPrefs.SetString(BCPPKeys.UserInputName, string.Empty);
						InitDocument();
						this.state = TitleScene.LocalState.None;
						this.HikitsugiCautionWindow.OnSubmitted = delegate
							{
								LoadLevel(ScenesDefinition.SceneInitialSceneName);
							};
						this.HikitsugiCautionWindow.SetActiveAndStartWithSSA(
							this.Window02OkOnly,
							"引き継ぎが完了しました。",
							() => {this.state = TitleScene.LocalState.HikitsugiCaution;});
					},
				
				error =>
					{
						// EC102 shows a retry notice whose OK returns to Playing. Every other
						// error opens the error scene with sub code 3.
						if (error == "EC102")
						{
							this.state = TitleScene.LocalState.None;
							this.HikitsugiCautionWindow.OnSubmitted = delegate
							{
								this.Fader.gameObject.SetActive(false);
								this.state = TitleScene.LocalState.Playing;
							};
							this.HikitsugiCautionWindow.SetActiveAndStartWithSSA(
								this.Window02OkOnly,
								"引き継ぎに失敗しました。\nIDとPASSを再確認して\nもう一度引き継ぎを実行してください。",
								() => {this.state = TitleScene.LocalState.HikitsugiCaution;});
						}
						else
						{
							GlobalErrorScene.LoadErrorScene(
								this.CreateSubSceneCode(3),
								error);
						}
					}
				);
	}
	
	private void migrateCancel(System.Action onMigrateCanceled)
	{
		// Input is blocked while the cancel request is in flight. The caller's continuation runs
		// only on success.
		this.state = LocalState.None;
		
		AccessToken tokenSet = new AccessToken();
		tokenSet.LoadTokens();
		
		new HCMigrateCancel()
			.CallMigrateCancel(
				this,
				tokenSet,
				HoneycombEnv.SignatureKey,
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				(info, header) =>
					{
						Debug.LogWarning(info);
						Debug.LogWarning(header["DATE"]);
						
						onMigrateCanceled.Invoke();
					},
				
				error => GlobalErrorScene.LoadErrorScene(
					this.CreateSubSceneCode(4),
					error)
			);
	}	
	
	protected override void OnChangeFocus(bool focusStatus)
	{
		base.OnChangeFocus(focusStatus);
		// Set on every focus change, whether focus is gained or lost.
		HSDLocalScene.ForcusComesBack = true;
	}
}
