/*
 * Runs the caravan home screen as a per-frame state machine. OnAwake wires menu and window
 * callbacks and queues asset bundle downloads, and the download callback fills the status UI and
 * sets StartLoadingServerData. OnPlayerUpdate then steps through a chain of states: the login
 * bonus request, the server message list, any pending login-bonus windows, and then Playing, which
 * either starts a tutorial step or routes taps. Popups, skits and server calls set state to None
 * while they run, and their callbacks choose the next state. That makes the `state` field the one
 * piece of shared control that every handler reads and writes.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Advertisements;

public class CaravanScene : HSDLocalScene {

	/// <summary>
	/// Sent with every request to the message, table and exchange endpoints in this class.
	/// </summary>
	private const string ClientHashKey = "YOUR_CLIENT_HASH_KEY";

	public LocalAnchorPoints Anchors;
	public CommonFader Fader;
	public UICanvasFader CanvasFader;
	public SsMessageWindows MessageDialog;
	public StatusFieldComponent StatusField;

	public HPGaugeComponent HPGauge;
	public StatusParamsComponent StatusParameters;
	public StatusParamsComponent TacticsCoinStatus;
	public CharaSelectorRoot CharSel;
	public CharaDetailRoot DetailRoot;

	public WindowEquipComponent WindowEquip;
	public SsMainMenu SsGlobalMenu;
	public CaravanCharComponent SDChar01;
	public CharaAndBaloon CaBR;
	public OshiraseWindowRoot OshiraseWebView;
	public GameObject OshiraseTouchPart;
	public SsSprite OshiraseSerifBalloonSprite;
	public LoginBonusComponent LoginBonusWindow;
	public HealWindowComponent HealWindow;
	public Window01Component Win01;
	public Window02Component Win02;
	public Window01Component ReviewWindow;
	public Window02Component TacticsWindow02;
	public SsSprite BalloonForReview;

	public SsSprite SDIconJuusha;
	public SsSprite SDIconYuubinya;
	public SsSprite BaloonYuubinya;
	public SsSprite SDIconKajiya;

	public SsSprite ExtraChar01;
	public SsSprite ExtraChar02;
	public SsSprite ExtraChar03;
	public SsSprite HomeObj005;
	public SsSprite HomeObj006;
	public SsSprite HomeObj007;

	public SsSprite Kanban;
	public SsSprite MessageReceiveIn;

	/// <summary>
	/// Reused for every skit; StartSkit resets it and replaces its scenario and finish callback
	/// each time.
	/// </summary>
	SkitPlayer skitPlayer;
	string AutoExecSkitId;

	public MessageWindowSetComponent MessageSet;
	public TacticsGroupListSetComponent TacticsGroupSet;
	public TacticsListSetComponent TacticsSet;
	public TacticsCellInDevelopComponent TacticeCellInDevelop;

	public SsSprite CaravanLvForCaravanBanner;

	public SsSprite BalloonWaitingDev;
	public SsSprite BalloonInDev;
	public SsSprite BalloonCompDev;

	public static CharaPersonalMaster.PersonalEntry[] ReservedDisplayCharas {
		get;
		set;
	}

	/// <summary>
	/// OnPlayerUpdate has no case for None, so setting None pauses all per-frame handling until a
	/// window, skit, coroutine or server callback assigns a real state.
	/// </summary>
	enum LocalState {
		TacticsPlaying,
		TacticsGroupPlaying,
		Tactics,
		PlayingReviewWindow,
		TutorialToChangeChar,
		TutorialToEquipButton,
		None,
		WaitingForInitialLoad,
		FadeIn,
		StartLoadingServerData,
		LoadingLoginBonus,
		AutoExecSkitEquip,
		FirstLoginBonusCheck,
		BeforePlaying,
		Playing,
		SelectingCharactor,
		DisplayDetail,
		PassiveDetail,
		StartSelectingEquip,
		StartSelectEquipTutorial,
		SelectingEquip,
		PlayingOshiraseWebView,
		PlayingLogonBonus,
		ShowLoginBonusResult,
		PlayingWindow02,
		RecoverMethod,
		ConfirmRecover,
		ConfirmMoveShop,
		PlayingSkit,
		PlayingMessagesInit,
		IkkatsuMassageWaiting,
		PlayingMessages,
		WaitingGouseiTutorialLastAction,
		SelectingEquipTutorial,
		AfterEquipTutorial
	}
	/// <summary>
	/// Runs bulk message receipt as a coroutine; IkkatsuMassageWaiting polls its connectionEndFlag
	/// to know when it has finished.
	/// </summary>
	private MessageItemIkkatsuReceive ikkatsuClass;
	
	/// <summary>
	/// Captured once in OnAwake as UTC shifted forward nine hours and passed to the daily check
	/// that decides whether the notice view opens on its own.
	/// </summary>
	private DateTime nowTimeFordailyOshirase;

	private LocalState state;
	/// <summary>
	/// Names of pending loads mapped to done flags; LoadingLoginBonus and BeforePlaying stay put
	/// until every value is true.
	/// </summary>
	private Dictionary<string, bool> initLoadings;
	/// <summary>
	/// Index into doc.LBResult of the login bonus being shown; only the entry at this index is
	/// displayed.
	/// </summary>
	private int lbPos;
	private LoginBonusMaster.LoginBonusDetailEntry currentLbEntry;
	private GameObject tutorialObject;
	private List<HCMessagesEntry> serverMessages;
	/// <summary>
	/// Cell under the character-select cursor, or -1 when no cell has been tapped since the
	/// selector opened.
	/// </summary>
	private int latestTappedCell;
	
	protected override SceneNameCode SceneCodeName {
		get {
			return SceneNameCode.CaravanScene;
		}
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake();

		// After the app regains focus the server time is fetched again, and the recover button is
		// updated from the recalculated HP once it arrives.
		if (ForcusComesBack) {
			//HPの再取得
			GetServerTime(PersistentSingleton, () => {
				CharactorMaster.CharStatusEntry params1 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
				HPGaugeComponent.SetRecoverButtonActive
				( doc.GetCurrentChara().CurrentHP, params1.TotalMaxHP, true,HPGauge.RecoverButtonSprite.gameObject);
			});
			ForcusComesBack=false;
		}

		// Nine hours are added to UTC here, so a session opened at 20:00 UTC is recorded as 05:00
		// on the next day.
		nowTimeFordailyOshirase = DateTime.UtcNow.AddHours (9);
		this.processForChangeFav = new HCObjectsExchange (waitForChangeAPI);
		this.processForChangeEquip = new HCObjectsExchange (waitForChangeAPI);
		this.SsGlobalMenu.SetPartsState(1,false);
		// Menu items 2 to 5 each play the same sound, fade the canvas to black and then load a
		// different waiting scene. Any other item number is only printed.
		this.SsGlobalMenu.OnMenuClicked = (n) =>
		{
			print(n);
			switch(n)
			{
			case 2:
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.SetFullBlackToFadeout();
				CanvasFader.PlayFadeOut( () =>
				                       {
					WaitingScene.LoadWaitSceneForPrepare();
				});
				break;
			case 3:
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.SetFullBlackToFadeout();
				CanvasFader.PlayFadeOut( () =>
				                       {
					WaitingScene.LoadWaitSceneForShopMain();
				});
				break;
			case 4:
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.SetFullBlackToFadeout();
				CanvasFader.PlayFadeOut( () =>
				                       {
					WaitingScene.LoadWaitSceneForOthers();
				});
				break;
			case 5:
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
				CanvasFader.gameObject.SetActive(true);
				CanvasFader.SetFaderEnable(true);
				CanvasFader.SetFullBlackToFadeout();
				CanvasFader.PlayFadeOut( () =>
				                       {
					WaitingScene.LoadWaitSceneForDungeonSelect();
				});
				break;
			}

		};


		// The reservation list is reset first, so only the bundles added below are downloaded by
		// StartReservedDownload.
		this.InitReserveLoading ();
		this.AddReserveLoadingAllTablesAssetBundles ();
		this.AddReserveLoadingAssetBundle (HomeImage.AssetBundlePath (0));


		// The same list is used again in the download callback to fill the three extra-character
		// slots, so the bundles reserved here match the slots that will be textured.
		var charas = CharaPersonalMaster.GetCaravanExtraChara (doc);

		for (int i = 0; i < charas.Count; i++) {	
			this.AddReserveLoadingAssetBundle (CharaImages.GetCharaFaceIconAssetBundlePath (charas [i].CharaId));
			this.AddReserveLoadingAssetBundle (CharaImages.GetCharaStandingImageAssetBundlePath (charas [i].CharaId));
		}

		var allCharas = CharaPersonalMaster.GetAllChara ();
		for (int i = 0; i < allCharas.Count; i++) {
			this.AddReserveLoadingAssetBundle (CharaImages.GetCharaTextureForDungeonAssetBundlePath (allCharas [i].CharaId));
		}
		this.AddReserveLoadingAssetBundle (CharaImages.GetCharaFaceIconAssetBundlePath (doc.CurrentCharId));
		this.AddReserveLoadingAssetBundles (GetLocalDocuments ().GetEquipItemAssetBundlePathes ());
		this.AddReserveLoadingAssetBundles (GetLocalDocuments ().GetEquippedItemImageAssetBundlePathes ());

		AddReserveLoadingUnmanagedAssetBundle (AudioSourceMaster.CaravanBGM);

		// Everything in this callback reads downloaded textures, so it has to run after the
		// bundles arrive. It ends by setting StartLoadingServerData, which starts the server
		// phase.
		StartReservedDownload (
			() => {

			PlayBGMAfterLoaded(AudioSourceMaster.CaravanBGM);

			InitInstanceTablesForCaravan ();

			StatusField.SetFaceTexture (LoadDownloadedAssetAsTexture (CharaImages.GetCharaFaceIconAssetBundlePath (doc.CurrentCharId)));
			var equipyaj = doc.GetEquipItemAttrs ();
			var tex =
				doc.GetEquipItemAssetBundlePathes ().Map (eee => LoadDownloadedAssetAsTexture (eee));

			var gradeyaj = doc.GetItemIconGradesFromCurrentEquips();

				StatusField.SetEquipTextures (equipyaj, tex, gradeyaj);

			CharactorMaster.CharStatusEntry params2 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
			HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params2.TotalMaxHP);//ヒットポイント

			HPGaugeComponent.SetRecoverButtonActive
			( doc.GetCurrentChara().CurrentHP, params2.TotalMaxHP, true, HPGauge.RecoverButtonSprite.gameObject);

			StatusField.SetLevel (doc.CurrentLevel);

			// Characters listed in DisableTargets get no small in-scene figure; otherwise the
			// figure is given the character texture plus the first two equipped-item images.
			if (SDCharaActive(doc.CurrentCharId)) {
				var cct = LoadDownloadedAssetAsTexture (CharaImages.GetCharaTextureForDungeonAssetBundlePath (doc.CurrentCharId));
				var eit =
					GetLocalDocuments ().GetEquippedItemImageAssetBundlePathes ().Map (eee => LoadDownloadedAssetAsTexture (eee));
				SDChar01.SetTextures (cct, eit [0], eit [1]);
				SDChar01.SetGameObjectActive (true);
			} else {
				SDChar01.SetGameObjectActive (false);
			}

			doc.CalclateAvailableEntries ();
			DetailRoot.SetGameObjectActive (false);


				// Bundles and unused assets are released once the textures are assigned, because
				// the status field and figures already hold what they need.
				EnsureRelease ();
				Resources.UnloadUnusedAssets ();

			// The slots are filled in order from the extra-character list. With one extra
			// character, slot 0 gets a texture, and at i = 1 the check 1 < 2 hides slots 1 and 2
			// and leaves the loop. A null entry leaves its slot unchanged, and a missing texture
			// hides it.
			var ec = new SsSprite[]{ExtraChar01,ExtraChar02,ExtraChar03};
			for (int i = 0; i < 3; i++) {
				if (charas.Count < i + 1) {
					for(int p=charas.Count; p<3; p++)
						ec[p].SetGameObjectActive(false);
					break;
				}

				var extra = charas [i];
				if (extra == null) {
					continue;
				}
				var target = ec [i];
				var tex2 = LoadDownloadedAssetAsTexture (CharaImages.GetCharaTextureForDungeonAssetBundlePath (extra.CharaId));
				if (tex2 != null) {
					target.SetTextureToAllMaterial (tex2);
				} else {
					target.SetGameObjectActive (false);
				}
			}


				this.state = LocalState.StartLoadingServerData;

		});

		// When the message list closes, the equipment table is re-read before returning to
		// Playing, so items received from messages show up in equip data. A failure goes to the
		// error scene.
		MessageSet.OnClosed = ()=>
		{
			state = LocalState.None;

			HCObjectsTableList hcog2 = new HCObjectsTableList ();
			hcog2.CallObjectsTableList (this, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, "BcUserEquip", "asc", "0", 1000, 0, (info, header) => {
				info ["items"].Each (it => {
					doc.ReadEquipInfo (it);
				});

				this.SsGlobalMenu.SetLocalPositionZ(-800f);
				Fader.SetGameObjectActive(false);

				this.state = LocalState.Playing;
			}, error => {
				GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(6),error);
			});
		};

		TacticsGroupSet.OnClosed = () =>
		{
			this.SsGlobalMenu.SetLocalPositionZ(-800f);
			Fader.SetGameObjectActive(false);
			this.state = LocalState.Playing;
		};
		// Moving from the group list to a single group's page switches per-frame handling to
		// TacticsPlaying.
		TacticsGroupSet.WhenMovePage = () =>
		{
			this.state = LocalState.TacticsPlaying;
		};
		// A negative TacticsDevelopFinish means nothing is being developed, so leaving a tactics
		// page goes back to the group list. Otherwise the tactics UI closes and the scene returns
		// to Playing.
		TacticsSet.WhenMovePage = () =>
		{

			if(doc.TacticsDevelopFinish<0)
			{
				this.state = LocalState.TacticsGroupPlaying;
			}else
			 	{
			this.SsGlobalMenu.SetLocalPositionZ(-800f);
			Fader.SetGameObjectActive(false);
			this.state = LocalState.Playing;
			}
		};
		


		this.WindowEquip.ParentScene = this;

		this.StatusParameters.SetCoin (GetLocalDocuments().Gold);
		this.StatusParameters.SetStone (GetLocalDocuments().Mahouseki);
		TacticsCoinStatus.SetGameObjectActive(false);
		TacticsWindow02.SetGameObjectActive (false);
		SetCaravanLvDisplay (CaravanLvForCaravanBanner);

		DetailRoot.SetParentScene (this);
		// All three development flags start false so that the first setTacticsDevBalloonVisible
		// call never takes one of its early returns.
		isWaitingDev = false;
		isInDev = false;
		isDevComp = false;
		setTacticsDevBalloonVisible ();
		skitPlayer = new SkitPlayer ();
		ikkatsuClass = new MessageItemIkkatsuReceive ();

		BCGoogleAds.ShowBanner ();

		// Leaves the state machine idle until the download callback above sets
		// StartLoadingServerData.
		this.state = LocalState.None;
	}

	protected override void OnStart ()
	{
		base.OnStart();

		// While the tutorial session flag is set the screen starts fully white; in every other
		// case it starts black.
		if(CheckGameSessionStoreA("Tutorial")){//チュートリアル進行中は黒背景じゃなく、白背景
			CanvasFader.SetFullWhite ();
		}else{
			CanvasFader.SetFullBlack ();
		}

		Win02.SetGameObjectActive (false);
		ReviewWindow.SetGameObjectActive (false);
		Fader.SetGameObjectActive (false);

		MessageReceiveIn.SetGameObjectActive (false);

		BaloonYuubinya.SetGameObjectActive (false);

		// The review balloon is shown only once stage 25 is cleared and no review has been
		// recorded.
		bool reviewWindowOpen = doc.IsStageCleared (25) && !doc.Reviewed;
		BalloonForReview.SetGameObjectActive(reviewWindowOpen);
	}

	/// <summary>
	/// Creates the touch-guide prefab on first use and reuses the same instance after that. Every
	/// call reactivates it, so callers that only need a reference must hide it again afterwards.
	/// </summary>
	GameObject GetTutorialObject()
	{
		if (tutorialObject == null)
		{
			tutorialObject = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide")) as GameObject;
		}
		tutorialObject.SetActive(true);
		return tutorialObject;
	}

	/// <summary>
	/// On every focus change the server time is stored, and the clock offset is recalculated before
	/// HP is rebuilt from the last server state.
	/// </summary>
	protected override void OnChangeFocus (bool focusStatus)
	{
		base.OnChangeFocus (focusStatus);

		HCObjectsExchange hcg = new HCObjectsExchange();
		hcg.GetTime(PersistentSingleton, (serverTime) =>
		            {
			Debug.LogWarning(string.Format("serverTime = {0}", serverTime));
			var from_focus = GetMainGameDataS();
			from_focus.ServerUnixEpochTime = serverTime;
			int diff = UnixEpochTimeLogic.CalcDiffSec(System.DateTime.UtcNow, (int)serverTime);
			// Small clock differences are ignored: a difference of 12 seconds becomes 0, while -45
			// is kept as the correction.
			diff = Mathf.Abs (diff) > 30 ? diff : 0;
			from_focus.CorrectionSec = diff;
			doc.GetCurrentChara().ResetHPInfoFromLastServerState();
			doc.GetCurrentChara().ApplyCharHP(doc);
		});

	}

	private HCObjectsExchange processForChangeEquip;
private HCObjectsExchange processForChangeFav;
private float waitForChangeAPI;

	/// <summary>
	/// Runs once per frame. It refreshes the development balloons and then runs the handler for the
	/// current state. Most handlers either switch state immediately or set None, so one-shot work
	/// such as starting a request or a skit is not repeated on the next frame.
	/// </summary>
	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		setTacticsDevBalloonVisible();

		switch (this.state) {

		// The state moves on before the request is sent, so the login bonus exchange is issued
		// only once. The LOGIN_BONUS flag becomes true only in the success callback.
		case LocalState.StartLoadingServerData: {
			this.state = LocalState.LoadingLoginBonus;

			this.initLoadings = new Dictionary<string, bool> ();
			this.initLoadings ["LOGIN_BONUS"] = false;

			var api = new HCObjectsExchange();
			api.CallObjectsExchange(PermanentComponent.Instance, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, "{\"rule_id\":\"LOGIN_BONUS\"}", "LOGIN_BONUS", (info, header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);

				doc.ParseLoginBonusResult (info);
				doc.ReadUserStockInfo (BCJsonDataExt.GetBCUserStockEntry (BCJsonDataExt.GetUpdateModels (info)));
				doc.ReadBasicInfo (BCJsonDataExt.GetBCRootUserEntry (BCJsonDataExt.GetUpdateModels (info)));
				this.initLoadings ["LOGIN_BONUS"] = true;
			}, e => {
				GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1),e);
			});
			break;
		}
		// Waits for the login bonus response. Then it either plays the first-visit skit or fades
		// in, and both paths lead to FirstLoginBonusCheck.
		case LocalState.LoadingLoginBonus:

			if (!SystemExt.MatchForAllForBoolValues(initLoadings))
				break;
			this.state = LocalState.None;

			// The opening skit plays when the tutorial session flag is set or when the saved
			// TutorialFirstCaravan value is not 1. When it finishes, the equip tutorial session
			// flag is set, and Playing later picks that up.
			if (CheckGameSessionStoreA ("Tutorial") || !BCPPKeys.CheckInt(BCPPKeys.TutorialFirstCaravan, 1)) {
				UA.CustomForFlag ("GameOpeningProgress", "Opening", "EndDemoStage");
				SetGameSessionStore ("Tutorial", false);

				CanvasFader.PlayFadeIn ( () => {
					StartSkit ("skit005", LocalState.FirstLoginBonusCheck, () => {
						SetGameSessionStore (TitleScene.TutorialEquipSessionFlag);
					});
				});

			}else {

			CanvasFader.PlayFadeIn ( () => {
				this.state = LocalState.FirstLoginBonusCheck;
				lbPos = 0;
			});

			}

			break;

		// StartSkit switches state to PlayingSkit straight away, so this case runs only once. The
		// nested callbacks then walk through three guide steps: the icon, the passive skill detail
		// and the submit button. Each skit starts only after the previous tap.
		case LocalState.AutoExecSkitEquip:

			StartSkit ("skit918", LocalState.StartSelectEquipTutorial, () => {
				GameObject tut;
				Vector2 pos;
				tut = GetTutorialObject(); 
				pos = WindowEquip.EquipWindowMain.GetCenterOfPart("icon_base02");
				tut.SetLocalPosition(0, 0, -100f);
				// The guide is placed in the target's local space and then reparented with its
				// world position kept, so it stays over the target without becoming its child.
				tut.transform.SetParent(WindowEquip.EquipWindowMain.gameObject.transform, false);
				tut.Set2DPosition( pos);
				tut.transform.SetParent(WindowEquip.EquipWindowMain.gameObject.transform.parent, true);
				tut.GetComponent<SsSprite>().Play();
				WindowEquip.SetEquipTutorial(() =>
				                             {
					tut = GetTutorialObject(); 
					tut.SetActive(false);
					StartSkit("skit9181", LocalState.SelectingEquipTutorial, () => {
						Fader.PlayHalfBlack(-30f);
						GameObject tut2;
						tut2 = GetTutorialObject(); 
						Vector2 pos2;
						pos2 = WindowEquip.DetailSprite.GetCenterOfPart("icon_skl_psv01");
						tut2.SetLocalPosition(0, 0, -100f);
						tut2.transform.SetParent(WindowEquip.DetailSprite.gameObject.transform, false);
						tut2.Set2DPosition ( pos2);
						tut2.transform.SetParent(WindowEquip.DetailSprite.gameObject.transform.parent, true);
						tut2.GetComponent<SsSprite>().Play();
						WindowEquip.SetEquipTutorial02( () => {
							tut2.SetActive(false);
							StartSkit("skit9182", this.state, () => {
								Fader.PlayHalfBlack(-30f);
								GameObject tut3;
								tut3 = GetTutorialObject(); 
								Vector2 pos3;
								pos3 = WindowEquip.SubmitButton.GetCenterOfPart("part 3");
								tut3.SetLocalPosition(0, 0, -100f);
								tut3.transform.SetParent(WindowEquip.SubmitButton.gameObject.transform, false);
								tut3.Set2DPosition ( pos3);
								tut3.transform.SetParent(WindowEquip.SubmitButton.gameObject.transform.parent, true);
								tut3.GetComponent<SsSprite>().Play();
								WindowEquip.SetEquipTutorial03( () => {
									tut3.SetActive(false);
									Fader.PlayHalfBlack(-30f);
									WindowEquip.EndEquipTutorial();
									// The last tap ends the equip tutorial: the EndEquipTutorial
									// session flag tells Playing to add the server flag, and
									// saving TutorialFirstCaravan as 1 stops the opening skit from
									// playing on later visits.
									SetGameSessionStore("EndEquipTutorial");
									BCPPKeys.SetAndSaveInt(BCPPKeys.TutorialFirstCaravan,1);
								});
							});
						});
						});
					});
			});
			break;
		// Starts the message list request and shows a login bonus window in the same frame.
		// initLoadings now holds only HCMessages, and BeforePlaying waits on that flag.
		case LocalState.FirstLoginBonusCheck:
			this.state = LocalState.None;
			this.SsGlobalMenu.SetLocalPositionZ(10f);
			this.initLoadings.Clear ();
			this.initLoadings ["HCMessages"] = false;

			var hcms = new HCMessages ();
			hcms.CallMessages (PermanentComponent.Instance, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, (data, q) => {
				this.serverMessages = new List<HCMessagesEntry> ();
				if (JsonDataExt.ContainsKey(data, "messages")) {
					for (int i=0; i<data["messages"].Count; i++) {
						var msg = new HCMessagesEntry (data ["messages"] [i]);
						this.serverMessages.Add (msg);
					}
				}
				initLoadings ["HCMessages"] = true;
				BaloonYuubinya.SetGameObjectActive (serverMessages.Count > 0);
			}, error => {
				GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2),error);
			});

			// With no login bonus results, or no master entry for the event, the bonus windows are
			// skipped and the scene waits only for the messages.
			if (doc.LBResult.Count == 0) {
				this.state = LocalState.BeforePlaying;
				break;
			}

			var lbe = LoginBonusMaster.GetEntry (doc.LBResult [lbPos].EventId);
			if(lbe == null){
				this.state = LocalState.BeforePlaying;
				break;
			}

			Fader.PlayHalfBlack(-400f);
			LoginBonusWindow.OnWindowClosed = ()=>{
				this.state = LocalState.ShowLoginBonusResult;
			};
			// The result count is one-based. A count of 3 picks Entries[2] from the master entry.
			this.currentLbEntry = lbe.Entries[doc.LBResult[lbPos].Count-1];
			LoginBonusWindow.Open(doc.LBResult[lbPos].Count,lbe,()=>
			                      {
				this.state = LocalState.PlayingLogonBonus;
			});

			break;
		// After the bonus window closes, a second window says the bonus went to messages. Closing
		// that one moves to BeforePlaying.
		case LocalState.ShowLoginBonusResult:
			this.state = LocalState.None;
			Win02.OnWindowClosed = () =>{
				Fader.SetGameObjectActive(false);
				this.SsGlobalMenu.SetLocalPositionZ(-800f);
				this.state = LocalState.BeforePlaying;
			} ;
			Win02.SetActiveAndStart( "ログインボーナスを\nメッセージに送りました。",()=>{
				this.state = LocalState.PlayingWindow02;
			});
			break;
		// Waits for the equip button. The callback runs after processForChengeEquipButton has set
		// StartSelectingEquip, so it replaces the normal equip window with the tutorial skit
		// chain.
		case LocalState.TutorialToEquipButton:
			processForChengeEquipButton(() => {
				this.state = LocalState.AutoExecSkitEquip;
				SetGameSessionStore (TitleScene.TutorialEquipSessionFlag, false);
			});
			break;
		// A tap on the face icon opens the selector, and the callback starts skit922, which
		// returns to SelectingCharactor. The server flag result is ignored in both outcomes.
		case LocalState.TutorialToChangeChar:
			if(InputExt.MouseProcessIfDown(Camera.main, StatusField.CheckPointForInputIcon))
			{
				this.processForChangeChara(() => {
					var got = this.GetTutorialObject();
					got.SetActive(false);
					StartSkit ("skit922", LocalState.SelectingCharactor);
				});
				this.GetTutorialObject().SetActive(false);
				BCConnectFlow.AddServerFlag (PersistentSingleton, doc, "ChangeCharaSessionFlag", (bo, he) => {
				}, (err) => {
				});
			}
			break;

		// Holds Playing back until the server message list has loaded.
		case LocalState.BeforePlaying:

			if (!SystemExt.MatchForAllForBoolValues(initLoadings))
				break;

			this.SsGlobalMenu.SetLocalPositionZ(-800f);
			this.state = LocalState.Playing;

			break;

		case LocalState.Playing:

			// Only one branch runs per frame. In priority order they are: the daily notice, the
			// equip tutorial, the end of the equip tutorial, the character-change tutorial, the
			// gousei tutorial, the tactics tutorial, and finally normal input. Each branch leaves
			// Playing, so a tutorial step does not fire again on the next frame.
			if(PlayerPrefsExt.CheckAndSetDaily(BCPPKeys.DailyOshiraseDisplay,nowTimeFordailyOshirase,-4) )
			{
				CallOshirase();
			}
			else if (CheckGameSessionStore(TitleScene.TutorialEquipSessionFlag)) {
				this.state = LocalState.TutorialToEquipButton;
				var got = this.GetTutorialObject ();
				got.SetLocalPosition(0f, 0f, -10f);
				got.transform.SetParent(StatusField.MainSprite.gameObject.transform, false);
				got.Set2DPosition( StatusField.MainSprite.GetCenterOfPart("bt_equip"));
				got.GetComponent<SsSprite>().Play();
			}

			else if (CheckGameSessionStore ("EndEquipTutorial")) {
				SetGameSessionStore ("EndEquipTutorial", false);
				this.state = LocalState.None;

				BCConnectFlow.AddServerFlag (PersistentSingleton, doc, "Tutorial", (bo, he) => {
					var got = this.GetTutorialObject ();
					got.SetLocalPosition (0f, 0f, -10f);
					got.transform.SetParent (SsGlobalMenu.gameObject.transform, false);
					got.Set2DPosition (SsGlobalMenu.ThisMainSprite.GetCenterOfPart ("dungeon"));
					got.GetComponent<SsSprite> ().Play ();
					this.state = LocalState.AfterEquipTutorial;
				}, (err) => {
					GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3),err);
				});
			}


			else if ( (!BCConnectFlow.CheckServerFlag(doc,"ChangeCharaSessionFlag")) && doc.GetCharaCounts() > 1 )
			{
				StartSkit("skit921",LocalState.TutorialToChangeChar,() =>
				          {
					var got = this.GetTutorialObject ();
					got.SetLocalPosition (0f, 0f, -10f);
					got.transform.SetParent (StatusField.MainSprite.gameObject.transform, false);
					got.Set2DPosition (StatusField.MainSprite.GetCenterOfPart ("ch_face"));
					got.GetComponent<SsSprite> ().Play ();
				});
			}else if (!doc.CheckFlag ("TutorialGousei") && CheckGameSessionStoreA (TutorialSession.GetTutorialGouseiSessionKey (6)) && !CheckGameSessionStoreA (TutorialSession.GetTutorialGouseiSessionKey (7))) {
				this.state = LocalState.None;
				BCConnectFlow.AddServerGouseiTutorialFlag (this, doc, (sender, headers) => {
					doc.AddOnGouseiTutorialCompleted (sender);// チュートリアルセットの付与
					var got = this.GetTutorialObject ();
					got.SetLocalPosition (0f, 0f, -10f);
					got.transform.SetParent (StatusField.MainSprite.gameObject.transform, false);
					got.Set2DPosition (StatusField.MainSprite.GetCenterOfPart ("bt_equip"));
					got.GetComponent<SsSprite> ().Play ();
					SetGameSessionStore (TutorialSession.GetTutorialGouseiSessionKey (7));
					doc.OtherFlags.AddIfNotExists ("TutorialGousei");
					this.state = LocalState.WaitingGouseiTutorialLastAction;
				}, (er) => {
					GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(4),er);
				});
			}else if ( !BCConnectFlow.CheckServerFlag(doc,"TacticsTutorial") && doc.CaravanLevel >= 5 )
			{
				StartSkit("skit907",LocalState.Playing,() =>
				          {
					BCConnectFlow.AddServerFlag(this,doc,"TacticsTutorial",
					                            (bo,he)=>{
						state = LocalState.Playing;
					},(er)=>{
						GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(8),er);
					});
				});

			}else{
				// This is the normal home screen. HP is redrawn every frame, the back key returns
				// to the title scene, and the else-if chain below handles at most one scene tap
				// per frame.
				processRedrawHPGauge ();

				if (InputExt.IfBackKeyProcess ()) {
					WaitingScene.LoadNextWaitingScene ("Title");
					return;
				}

				LocalScene.TouchProcess2DOrderedSingleTap ("MainTouch", new Camera[]{Camera.main});//タッチだよ
				this.TouchProcessForRegisteredSs(Camera.main,
					this.MessageDialog.InputCallback);
				InputExt.MouseProcessIfDown(Camera.main,
					this.SsGlobalMenu.MouseProc);

				if (InputExt.MouseProcessIfDown (Camera.main, OshiraseSerifBalloonSprite.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.Kanban, this, false, () => {
						CallOshirase ();
					});
					return;

				} else if (InputExt.MouseProcessIfDown (Camera.main, SDIconJuusha.CheckPointForInput)||
					(BalloonWaitingDev.IsGameObjectActive() && InputExt.MouseProcessIfDown (Camera.main, BalloonWaitingDev.CheckPointForInput) ||
					(BalloonInDev.IsGameObjectActive() && InputExt.MouseProcessIfDown (Camera.main, BalloonInDev.CheckPointForInput) ||
						BalloonCompDev.IsGameObjectActive() && InputExt.MouseProcessIfDown (Camera.main, BalloonCompDev.CheckPointForInput)))) {
					// Tapping the figure or any visible development balloon plays a skit. skit904
					// is the default, level 5 or more gives skit905, and a finished development
					// gives skit906 regardless of level. At level 5 or more the skit ends in the
					// Tactics state instead of Playing.
					LssProc.BlinkWholeSprite (this.SDIconJuusha, this, false, () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						string skitId = "skit904";
						if (doc.CaravanLevel >= 5) {
							skitId = "skit905";
						}
						if (isDevComp) {
							skitId = "skit906";
						}
						StartSkit (skitId, LocalState.Playing, () => {
							if (doc.CaravanLevel >= 5) {
								this.state = LocalState.Tactics;
							}
						});
					});
				}
				else if (InputExt.MouseProcessIfDown (Camera.main, SDIconKajiya.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.SDIconKajiya, this, false, () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						this.StartSkit ("skit900", LocalState.Playing);
					});
				} else if (InputExt.MouseProcessIfDown (Camera.main, HomeObj005.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.HomeObj005, this, false, () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						this.StartSkit ("skit909", LocalState.Playing);
					});
				} else if (InputExt.MouseProcessIfDown (Camera.main, HomeObj007.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.HomeObj007, this, false, () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						this.StartSkit ("skit909", LocalState.Playing);
					});
				} else if (InputExt.MouseProcessIfDown (Camera.main, HomeObj006.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.HomeObj006, this, false, () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						// Random.Range with integers excludes the upper bound, so this picks one
						// of skit1900 to skit1904.
						var r = UnityEngine.Random.Range (1900, 1905);
						this.StartSkit ("skit"+r, LocalState.Playing);
					});
				} else if (InputExt.MouseProcessIfDown (Camera.main, SDIconYuubinya.CheckPointForInput) || InputExt.MouseProcessIfDown(Camera.main, BaloonYuubinya.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (this.SDIconYuubinya, this, false, () => {	
						// Taps are ignored until the message list has loaded. The first time,
						// skit908 plays and the MessageTutorial server flag is added, and both
						// paths end in PlayingMessagesInit.
						if (initLoadings.ContainsKey ("HCMessages") == false)
							return;

						if (initLoadings ["HCMessages"] == false)
							return;

						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);

						if (!BCConnectFlow.CheckServerFlag (doc, "MessageTutorial")) {
							BCConnectFlow.AddServerFlag (PersistentSingleton, doc, "MessageTutorial", (bo, he) => {
							}, (er) => {
								GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(5),er);
							});
							StartSkit ("skit908", LocalState.PlayingMessagesInit);
						} else {
							this.state = LocalState.PlayingMessagesInit;
						}

					});
				} else if (ExtraChar01.IsGameObjectActive () && InputExt.MouseProcessIfDown (Camera.main, ExtraChar01.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (ExtraChar01, this, false, () => {	
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						// The slot index matches the extra-character list order used in OnAwake.
						// An owned character gets its Echi scenario, and any other character gets
						// Lock06.
						var extrachara = CharaPersonalMaster.GetCaravanExtraChara (doc);

						StartSkit (SkitScenarioMaster.GetScenarioIdForChara (extrachara [0].CharaId, (doc.HasChara (extrachara [0].CharaId) ? SkitScenarioMaster.CharaScenarioType.Echi : SkitScenarioMaster.CharaScenarioType.Lock06)), LocalState.Playing);
					});
				} else if (ExtraChar02.IsGameObjectActive () && InputExt.MouseProcessIfDown (Camera.main, ExtraChar02.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (ExtraChar02, this, false, () => {	
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						var extrachara = CharaPersonalMaster.GetCaravanExtraChara (doc);

						StartSkit (SkitScenarioMaster.GetScenarioIdForChara (extrachara [1].CharaId,(doc.HasChara (extrachara [1].CharaId) ? SkitScenarioMaster.CharaScenarioType.Echi : SkitScenarioMaster.CharaScenarioType.Lock06)), LocalState.Playing);
					});	
				} else if (ExtraChar03.IsGameObjectActive () && InputExt.MouseProcessIfDown (Camera.main, ExtraChar03.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (ExtraChar03, this, false, () => {	
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
						var extrachara = CharaPersonalMaster.GetCaravanExtraChara (doc);

						StartSkit (SkitScenarioMaster.GetScenarioIdForChara (extrachara [2].CharaId,(doc.HasChara (extrachara [2].CharaId) ? SkitScenarioMaster.CharaScenarioType.Echi : SkitScenarioMaster.CharaScenarioType.Lock06)), LocalState.Playing);
					});	
				} else if (this.BalloonForReview.IsGameObjectActive () && InputExt.MouseProcessIfDown (Camera.main, BalloonForReview.CheckPointForInput)) {
					LssProc.BlinkWholeSprite (BalloonForReview, this, false, () => {	
						procReviewWindowOpen ();
					});
				}


				// The recover button is checked outside the tap chain above. It acts only while
				// the button sprite is active. params1 is read at tap time, and every recovery
				// path below uses its TotalMaxHP to redraw the gauge.
				if (InputExt.MouseProcessIfDown (Camera.main, HPGauge.RecoverButtonSprite.CheckPointForInput)) {
					CharactorMaster.CharStatusEntry params1 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
					if (HPGauge.RecoverButtonSprite.gameObject.activeSelf) {
						this.state = LocalState.None;
						LssProc.BlinkSpritesForUI (this.HPGauge.RecoverButtonSprite, this,HPGauge.BigRecBtnUIPartsName, () => {
							AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
							Fader.PlayHalfBlack(-100f);
							
							// The heal window has three outcomes: cancel returns to Playing, the
							// movie ad path shows an ad and then calls UseMovie, and the potion
							// path opens a confirmation.
							HealWindow.OnCanceled = () =>{
								Fader.SetGameObjectActive(false);
								this.state = LocalState.Playing;
							};
							HealWindow.OnMovieAd = () =>{
								this.state = LocalState.None;
								

								UnityAdsManager.ThisInstance.ShowAdOnRecover ((ShowResult cb) =>{
									HCObjectsExchange hco = new HCObjectsExchange();
									hco.UseMovie(this,doc.GetCurrentChara().CharObjId,(bo,he)=>{
										UA.CustomForFlag("Recover","Caravan","Movie");
										doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries (BCJsonDataExt.GetUpdateModels (bo))); 
										doc.RecoverCurrentCharHPFull(this.GetMainGameData());
										doc.DecrAdMovieCount();
										HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params1.TotalMaxHP);
										if(SDChar01.IsGameObjectActive())
											SDChar01.PSHealingAnimation.Play();
										AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
										HPGauge.SetRecoverButtohSpriteVisible(false);
					
										Fader.SetGameObjectActive(false);
										this.state = LocalState.Playing;
									},(err)=>{
										GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(7),err);
									});
								});
							};
							// The recovery source is chosen in this order: free potions while
							// FreePotionRemain > 0, then a time-limited recovery item, then the
							// first consumable, then 100 mana stones. Every choice assigns
							// Win01.OnSubmitted before the window opens.
							HealWindow.OnUsePotion = () =>{
								
								Win01.OnCanceled = () =>{
									Fader.SetGameObjectActive(false);
									this.state = LocalState.Playing;
								};
								
								if (doc.FreePotionRemain > 0) {
									
									Win01.OnSubmitted = () => {
										this.state = LocalState.None;
										var objectsExchage = new HCObjectsExchange ();
										
										
										objectsExchage.UseFreeRecover (this, doc.GetCurrentChara ().CharObjId, (bo, he) => {
											UA.CustomForFlag ("Recover", "Caravan", "Free");
											doc.FreePotionRemain--;
											doc.ReadCharListInfo (BCJsonDataExt.GetBCUserCharEntries (BCJsonDataExt.GetUpdateModels (bo)));
											doc.RecoverCurrentCharHPFull (this.GetMainGameData ());
											HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params1.TotalMaxHP);
											if (SDChar01.IsGameObjectActive()){
												SDChar01.PSHealingAnimation.Play();
											}
											AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
											
											Fader.SetGameObjectActive(false);
											this.state = LocalState.Playing;
										}, (err)=>{
											GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(8),err);
										});
									};
									Win01.SetActiveAndStart( string.Format("無料回復薬を使用して\nHPを回復しますか？\n（あと{0}回）", doc.FreePotionRemain), () => {
									});
								} 
								else if (doc.ExistKigenAriKaihuku ()) {
									
									Debug.Log ("期限あり回復薬を使用します");
									Win01.OnSubmitted = () => {
										this.state = LocalState.None;
										var kaiid = doc.GetKigenAriKaihukuId ();
										var objectsExchage = new HCObjectsExchange ();
										
										
										objectsExchage.UseLimiedRecoverItem (this, kaiid, doc.GetCurrentChara ().CharObjId, (bo, he) => {
											UA.CustomForFlag ("Recover", "Caravan", "Item");
											doc.UseKigenAriKaihuku (kaiid);
											doc.ReadCharListInfo (BCJsonDataExt.GetBCUserCharEntries (BCJsonDataExt.GetUpdateModels (bo)));
											doc.RecoverCurrentCharHPFull (this.GetMainGameData ());
											HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params1.TotalMaxHP);
											if ( SDChar01.IsGameObjectActive()){
												SDChar01.PSHealingAnimation.Play();
											}
											AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
											HPGauge.SetRecoverButtohSpriteVisible(false);
											
											Fader.SetGameObjectActive(false);
											this.state = LocalState.Playing;
										}, (err)=>{
											GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(9),err);
										});
										
									};
									Win01.SetActiveAndStart( "回復薬を使用してHPを回復しますか？", () => {
									});
								}
								else if (doc.Consumables [0] > 0)
							{
									
									Debug.Log ("期限なし回復薬を使用します");
									Win01.OnSubmitted = () => {
										this.state = LocalState.None;
										// The consumable count is lowered locally before the
										// request is sent, not after the server replies.
										doc.Consumables[0]--;
										var kaiid = doc.GetCurrentChara ().CharObjId;
										var objectsExchage = new HCObjectsExchange ();
										
										
										objectsExchage.UseConsumable (this, 0 , kaiid, (bo, he) => {
											doc.RecoverCurrentCharHPFull (this.GetMainGameData ());
											HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params1.TotalMaxHP);
											if (SDChar01.IsGameObjectActive()){
												SDChar01.PSHealingAnimation.Play();
											}
											AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
											HPGauge.SetRecoverButtohSpriteVisible(false);
											
											Fader.SetGameObjectActive(false);
											this.state = LocalState.Playing;
										}, (err)=>{
											GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(10),err);
										});
										
									};
									Win01.SetActiveAndStart( "回復薬を使用してHPを回復しますか？", () => {
									});
								}
								else {
									
									Win01.OnSubmitted = () => {
										this.state = LocalState.None;
											// The mana stone balance is checked again on submit.
											// Fewer than 100 opens the shop prompt instead of
											// sending a request.
											if (doc.Mahouseki >= 100)
											{
												var objectsExchage = new HCObjectsExchange ();
												
												
												objectsExchage.UseManaStoneForRecover (this, doc.GetCurrentChara ().CharObjId, (bo, he) => {
													UA.CustomForFlag ("Recover", "Caravan", "ManaStone");
													doc.ConsumeMahouseki (100);
													doc.ReadCharListInfo (BCJsonDataExt.GetBCUserCharEntries (BCJsonDataExt.GetUpdateModels (bo))); 
													doc.RecoverCurrentCharHPFull (this.GetMainGameData ());
													HPGauge.SetHP (doc, this.GetMainGameData (), doc.GetCurrentChara (), params1.TotalMaxHP);
													
													if ( SDChar01.IsGameObjectActive()){
														SDChar01.PSHealingAnimation.Play();
													}
													AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
													HPGauge.SetRecoverButtohSpriteVisible(false);
													
													Fader.SetGameObjectActive(false);
													CaravanScene.SetUICoinAndStoneAfterSomeAction(StatusParameters,this as HSDLocalScene);
													this.state = LocalState.Playing;
												},(err)=>{
													GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(11),err);
												});
											}else{
												SetMoveShopState();
											}
										
									};
									Win01.SetActiveAndStart( "100マナストーンを使用して\nHPを回復しますか？", () => {
									});
								}
								// Set right after the confirmation is opened, so ConfirmRecover
								// passes input to Win01.
								this.state = LocalState.ConfirmRecover;
							};
							// The window text comes from the caravan string table for the system
							// language. The final argument enables the movie ad option when an ad
							// can be played for this player.
							HealWindow.SetActiveAndStart(LocalizedResourceLoader.LoadStringAsCSVKVTable ("AppUI/String/caravan", Application.systemLanguage)["recover_free"], ()=>{
								this.state = LocalState.RecoverMethod;
							}, UnityAdsManager.CanPlayMovie(doc));

						});
					}

				}

				// A tap on the face icon opens character select. Otherwise the equip button is
				// checked every frame, with an empty callback.
				if(InputExt.MouseProcessIfDown(Camera.main,StatusField.CheckPointForInputIcon)){
					LssProc.BlinkSpriteForSpecialParts (StatusField.MainSprite, this, new string[]{"bt_chara_change"}, true, () => {
						this.processForChangeChara(() =>
						                           {

						});
					});
				}else {
					processForChengeEquipButton(() => {
					});
				}
			}
			break;

		// Back key and the close button behave the same way. With no cell tapped, the selector
		// just closes. Otherwise processForChangeCharaClose switches to the character under the
		// cursor.
		case LocalState.SelectingCharactor:

			LocalScene.TouchProcess2DOrderedSingleTap ("MainTouch", new Camera[]{Camera.main});//タッチだよ

			if (InputExt.IfBackKeyProcess ()) {
				LssProc.BlinkSpritesForUI (CharSel.CloseButton, this, new string[]{"part 1","part 2","icon"}, () => {
					AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
					if(latestTappedCell<0){
						Fader.SetGameObjectActive(false);
					CharSel.CloseButton.SetGameObjectActive (false);
					CharSel.SetMouseRelease ();
					CharSel.SetGameObjectActive (false);
					CharSel.ReleaseAssetBundleObjects ();
					
						this.state = LocalState.Playing;
					}else{
						processForChangeCharaClose();
					}


				});

			}else if (InputExt.MouseProcessIfDown (Camera.main, this.SsGlobalMenu.MouseProc)) {			

			}else if (InputExt.MouseProcessIfDown (Camera.main, this.CharSel.CheckCloseButton)) {
				LssProc.BlinkSpritesForUI (CharSel.CloseButton, this ,new string[]{"part 1","part 2","icon"},()=>{
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
					if(latestTappedCell<0){
						Fader.SetGameObjectActive(false);
					CharSel.CloseButton.SetGameObjectActive(false);
					CharSel.SetMouseRelease();
					CharSel.SetGameObjectActive(false);
					CharSel.ReleaseAssetBundleObjects();
					
						this.state = LocalState.Playing;
					}else{
						processForChangeCharaClose();
					}
				});
			}
			else {							
				// Cell taps are handled through OnCharaCellTapped. The selector's own per-frame
				// update runs only on frames without a cell tap.
				if (!InputExt.MouseProcessIfDown (Camera.main, this.CharSel.CheckCellsButton)) {
					this.CharSel.OnFrame ();
				}
			}
			break;

		// Sets up the equip window in one frame and then moves to SelectingEquip for input.
		// StartSelectEquipTutorial below does the same but leads to the limited tutorial input
		// state.
		case LocalState.StartSelectingEquip:
			Fader.PlayHalfBlack(-200f);
			WindowEquip.SetGameObjectActive(true);
			WindowEquip.CloseButton.SetGameObjectActive(true);
			WindowEquip.SetIcons();
			WindowEquip.RedrawPage();
			this.state = LocalState.SelectingEquip;

			break;

		case LocalState.StartSelectEquipTutorial:
			Fader.PlayHalfBlack(-200f);
			WindowEquip.SetGameObjectActive(true);
			WindowEquip.CloseButton.SetGameObjectActive(true);
			WindowEquip.SetIcons();
			WindowEquip.RedrawPage();
			this.state = LocalState.SelectingEquipTutorial;

			break;

		case LocalState.AfterEquipTutorial:
			// 装備チュートリアル終了後
			if(InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.CheckGlobalMenuDungeonSelect)){
				
			}
			break;

		// The detail close button pops the half-black fader pushed when the detail opened, and
		// then returns to SelectingCharactor. A tap on the detail opens the passive window above
		// it with its own pushed fader.
		case LocalState.DisplayDetail:
			if(InputExt.MouseProcessIfDown(Camera.main,this.SsGlobalMenu.MouseProc)){
			}else if (InputExt.MouseProcessIfDown(Camera.main,this.CharSel.CheckCloseButton) || InputExt.IfBackKeyProcess()) {//キャラ閉じのボタン
				this.state = LocalState.None;
				CharSel.CloseButton.SetLocalPositionZ(-250);
				LssProc.BlinkSpritesForUI (this.CharSel.CloseButton, this ,new string[]{"part 1","part 2","icon"},()=>{
					DetailRoot.FadeOut( ()=>{
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
						Fader.PopPlayHalfBlack();
						
						DetailRoot.SetGameObjectActive(false);
						EnsureRelease();
						
						this.state = LocalState.SelectingCharactor;
					});
				});
			}else if (InputExt.MouseProcessIfDown(Camera.main,this.DetailRoot.MouseProc)){
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				CharSel.CloseButton.SetLocalPositionZ(-330);
				Fader.PushPlayHalfBlack(-350f);
				this.state = LocalState.None;
				this.DetailRoot.PassiveDetail.SetGameObjectActive(true);
				this.DetailRoot.PassiveDetail.StartWindow(()=>{
					this.state = LocalState.PassiveDetail;
				});
			}

			break;
		// Any tap or the back key closes the passive window, pops its fader layer and returns to
		// DisplayDetail.
		case LocalState.PassiveDetail:
			if(InputExt.MouseProcessIfDown(Camera.main,this.SsGlobalMenu.MouseProc)){
			}else if(InputExt.InputAnyFirstDown() || InputExt.IfBackKeyProcess()){
				this.state = LocalState.None;
				DetailRoot.PassiveDetail.CloseWindow( ()=>{
					this.state = LocalState.DisplayDetail;
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
					DetailRoot.PassiveDetail.SetGameObjectActive(false);
					Fader.PopPlayHalfBlack();
					CharSel.CloseButton.SetLocalPositionZ(-500);
				});
			}
			break;
		case LocalState.PlayingOshiraseWebView:
			if(InputExt.IfBackKeyProcess()){
				OshiraseWebView.BackKeyProcess();
				break;
			}
			InputExt.MouseProcessIfDown(Camera.main,OshiraseWebView.MouseProc);
			break;
		case LocalState.PlayingLogonBonus:
			if (InputExt.IfBackKeyProcess()) {
				LoginBonusWindow.BackKeyProcess ();
				break;
			}
			InputExt.MouseProcessIfDown (Camera.main, LoginBonusWindow.MouseProc);
			break;
		case LocalState.PlayingWindow02:
			if (InputExt.IfBackKeyProcess()) {
				Win02.BackKeyProcess ();
				break;
			}
			InputExt.MouseProcessIfDown (Camera.main, Win02.MouseProc);
			break;
		
		// The skit player advances every frame. The back key goes to the dialogue confirm window
		// and the actor.
		case LocalState.PlayingSkit:
			
			skitPlayer.OnFrame ();
			
			if(InputExt.IfBackKeyProcess()){
				CaBR.ConfirmWindow.BackKeyProcess();
				CaBR.BackKeyProcess();
			}
			break;
		// Sets the message list callbacks, sorts and opens the list, and moves to PlayingMessages
		// in the same frame.
		case LocalState.PlayingMessagesInit:

			this.SsGlobalMenu.SetLocalPositionZ(10f);
			this.MessageSet.OnConsumePushed = (mid) => {
				this.state = LocalState.None;
				MessageReceiveIn.Play();
				MessageReceiveIn.SetGameObjectActive(true);
				var objectsPut = new HCMessagesPut ();
				// A single receipt calls put, then delete, then reloads the user stock table. Each
				// call starts in the previous one's success callback, and coins and stones are
				// refreshed only after the stock has been read.
				objectsPut.CallMessagesPut (this, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,mid, (info, header) => {
					var objectDelete = new HCMessagesDelete ();
					objectDelete.CallMessagesDelete (this, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, mid, (infod, headerd) => {
						Debug.LogWarning (headerd ["DATE"]);
						
						var objectsTable2 = new HCObjectsTable ();
						objectsTable2.CallObjectsTable (this, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, "BcUserStock", (stock, header2) => {
							doc.ReadUserStockInfo (stock ["item"]);
							doc.ReadUserStockInfo (BCJsonDataExt.GetBCUserStockEntry (BCJsonDataExt.GetUpdateModels (stock)));
							UIAfterReceivingMessage();
							this.state = LocalState.PlayingMessages;
						}, (error) => {
							GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(12),error);
						});
						},(errord)=>{
						GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(13),errord);
						});
				},(error) => {
					GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(14),error);
				});
			};
			// An empty selection is ignored. Otherwise the coroutine receives the messages, and
			// IkkatsuMassageWaiting polls for it to finish.
			this.MessageSet.OnIkkatsuComfirmPushed = ( cnt ) =>{
				if( cnt.Count <= 0){
					return;
				}
				this.state = LocalState.None;
				Fader.PlayHalfBlack(-915f);
				MessageReceiveIn.SetGameObjectActive(true);
				
				StartCoroutine( ikkatsuClass.IkkatsuReceive (this,cnt) );
				this.state = LocalState.IkkatsuMassageWaiting;
			};
			// Comparing y to x sorts by CreatedAt with the newest first.
			this.serverMessages.Sort ((x, y) => {
				return (y.CreatedAt.CompareTo (x.CreatedAt));
			});
			MessageSet.OpenMessageSet(serverMessages);
			this.state = LocalState.PlayingMessages;
			break;

		// Chooses the tactics UI the same way as WhenMovePage: a non-negative finish time opens
		// the single tactics set, and a negative one opens the group list.
		case LocalState.Tactics:
			if(doc.TacticsDevelopFinish>=0){
				this.TacticsSet.OpenTacticsSet (null,this);
				this.state = LocalState.TacticsPlaying;
			}else{
				this.TacticsGroupSet.OpenTacticsGroupSet(TacticsEntriesMaster.TheInstance.TacticsEntries,this);
				this.state = LocalState.TacticsGroupPlaying;
			}
			break;


		case LocalState.IkkatsuMassageWaiting:
			if(this.ikkatsuClass.connectionEndFlag)
			{
				this.UIAfterReceivingMessage();
				Fader.PlayHalfBlack(-700f);
				MessageSet.OpenMessageSet(serverMessages);//メッセージ更新
				BaloonYuubinya.SetGameObjectActive (false);
				
				this.state = LocalState.PlayingMessages;
			}
			break;
		// The half-black fader is placed at -915 while one of the list's sub-windows is open and
		// at -700 otherwise. The back key goes to the list only when no sub-window is open.
		case LocalState.PlayingMessages:
			if( ! this.MessageSet.SomeWindowOpened ){
				if(InputExt.IfBackKeyProcess()){
					MessageSet.BackKeyProcess();
					break;
				}
				MessageSet.OnFrame();
				Fader.PlayHalfBlack(-700f);
			}else{
				MessageSet.OnFrame();
				Fader.PlayHalfBlack(-915f);
			}
			break;
		case LocalState.TacticsGroupPlaying:
			if(InputExt.MouseProcessIfDown(Camera.main,this.SsGlobalMenu.MouseProc)){
			}else if( ! this.TacticsGroupSet.SomeWindowOpened ){
				if(InputExt.IfBackKeyProcess()){
					TacticsGroupSet.BackKeyProcess();
					break;
				}
				TacticsGroupSet.OnFrame();
				Fader.PlayHalfBlack(-700f);
			}else{
				TacticsGroupSet.OnFrame();
				Fader.PlayHalfBlack(-915f);
			}
			break;

		// While the development cell window is open it takes every frame, and the menu and tactics
		// list get no input.
		case LocalState.TacticsPlaying:
			if(TacticeCellInDevelop.SomeWindowOpened)
			{
				TacticeCellInDevelop.OnFrame();
				Fader.PlayHalfBlack(-915f);
			}
			else
			{
				if(InputExt.MouseProcessIfDown(Camera.main,this.SsGlobalMenu.MouseProc)){
				}else if( ! this.TacticsSet.SomeWindowOpened ){
					if(InputExt.IfBackKeyProcess()){
						TacticsSet.BackKeyProcess();
						break;
					}
					TacticsSet.OnFrame();
					Fader.PlayHalfBlack(-700f);
				}else{
					TacticsSet.OnFrame();
					Fader.PlayHalfBlack(-915f);
				}
				if(TacticeCellInDevelop.IsGameObjectActive())
				{
					TacticeCellInDevelop.OnFrame();
				}
			}
			break;
		case LocalState.RecoverMethod:
			if(InputExt.IfBackKeyProcess()){
				HealWindow.BackKeyProcess();
				break;
			}
			InputExt.MouseProcessIfDown(Camera.main,HealWindow.MouseProc);
			break;
		case LocalState.ConfirmRecover:
			if(InputExt.IfBackKeyProcess()){
				Win01.BackKeyProcess();
				break;
			}
			InputExt.MouseProcessIfDown(Camera.main,Win01.MouseProc);
			break;
		case LocalState.ConfirmMoveShop:
			if(InputExt.IfBackKeyProcess()){
				Win01.BackKeyProcess();
				break;
			}
			InputExt.MouseProcessIfDown(Camera.main,Win01.MouseProc);
			break;

		case LocalState.SelectingEquip:
			// With the skill detail open, the back key closes only the detail. With it closed, the
			// back key acts like the back button below.
			if(InputExt.IfBackKeyProcess() && WindowEquip.SkillDetailOpening){
				WindowEquip.BackKeyProcess();
				break;
			}
			else if(InputExt.MouseProcessIfDown(Camera.main,this.WindowEquip.MouseProc)){
			}else if(InputExt.MouseProcessIfDown(Camera.main,this.SsGlobalMenu.MouseProc)){
			}else if(InputExt.MouseProcessIfDown(Camera.main,this.WindowEquip.CheckBackButton) || (InputExt.IfBackKeyProcess()
			                                                                                    && WindowEquip.SkillDetailOpening == false)){
				// Leaving the window saves favorite changes, releases the references held for the
				// current page's entries and returns to Playing.
				LssProc.BlinkSpritesForUI (WindowEquip.BackButton, this, new string[]{"part 1","part 2","icon"}, () =>{
					AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
					changeEquipFavorite ();
					Fader.SetGameObjectActive(false);
					WindowEquip.SetGameObjectActive(false);
					this.WindowEquip.BackButton.SetGameObjectActive(false);
					
					var entries_from_tab=doc.GetDrawEntries(this.WindowEquip.WindowState.CurrentTab,WindowEquip.WindowState.CurrentPage,this.WindowEquip.PageCellNumber);
					WindowEquip.DecrEquipRefCount (entries_from_tab);
					
					EnsureRelease();
					
					this.state = LocalState.Playing;
				});

			}else if (InputExt.MouseProcessIfDown (Camera.main, this.WindowEquip.CheckSubmitButton))
			{
				{
					// Favorites are sent before the equip change. Both pause input by setting
					// None, and changeEquipFavorite leaves the state to changeEquip when a submit
					// is pending.
					changeEquipFavorite();
					changeEquip();
				}
			}

			break;

		// The tutorial version allows only window taps and submit, so the back key and the menu
		// cannot leave the guided steps.
		case LocalState.SelectingEquipTutorial:
			if(InputExt.MouseProcessIfDown(Camera.main,this.WindowEquip.MouseProc)){
			}else if (InputExt.MouseProcessIfDown (Camera.main, this.WindowEquip.CheckSubmitButton))
			{
				{
					changeEquipFavorite();
					changeEquip();
				}
			}

			break;

		// Waits for the gousei tutorial's final tap on the equip button, then hides the guide as
		// the equip window opens.
		case LocalState.WaitingGouseiTutorialLastAction:
			processForChengeEquipButton(() => {
					var got = this.GetTutorialObject();
					got.gameObject.SetActive(false);
				});
			break;
		case LocalState.PlayingReviewWindow:
			if(InputExt.IfBackKeyProcess()){
				ReviewWindow.BackKeyProcess();
				break;
			}
			InputExt.MouseProcessIfDown(Camera.main,ReviewWindow.MouseProc);
			break;
		}
	}

	/// <summary>
	/// Opens the equip window when its button is tapped. Input pauses until the icons are prepared.
	/// The callback runs after StartSelectingEquip is set, so a callback that sets state decides
	/// what happens next.
	/// </summary>
	private void processForChengeEquipButton(Action onButtonClicked){

		if (InputExt.MouseProcessIfDown (Camera.main, StatusField.CheckPointForEquipButton)) {
			this.state = LocalState.None;
			LssProc.BlinkSprite (StatusField.MainSprite, this, "bt_equip", true, null);
			doc.StoreCurrentEquipIndexes ();
			doc.InitFavoriteStates ();
			this.WindowEquip.ExplicitInitialize ();
			this.WindowEquip.SetChangeEquipMode ();
			this.WindowEquip.PrepareIcons (() => {
				AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
				this.state = LocalState.StartSelectingEquip;
					onButtonClicked.Invoke();
			});

		}
	}

	/// <summary>
	/// Shows the review request. On submit the review reward exchange runs, the store page opens,
	/// and the message list is reloaded so the reward appears and the review balloon is hidden.
	/// </summary>
	private void procReviewWindowOpen(){
		string msg = "ブレイブキャラバンを遊んでくれて\nありがとうございます！\n\nレビューでご意見ご感想を下さい\nお礼にマナストーン100個を\nプレゼントします。";
		ReviewWindow.OnCanceled = () => {
			Fader.SetGameObjectActive (false);
			state = LocalState.Playing;
		};
		ReviewWindow.OnSubmitted = () => {
			var objectsChange = new HCObjectsExchange ();
			objectsChange.ProcessReview (this, (bo, he) => {
				UnityEngine.Application.OpenURL("market://details?id=YOUR_APP_ID");
				doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry (BCJsonDataExt.GetUpdateModels (bo)));

					var objectsTable = new HCMessages ();
					objectsTable.CallMessages (PermanentComponent.Instance, HoneycombEnv.CurrentAccessToken, ClientHashKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, (info, header) => {
						serverMessages = new List<HCMessagesEntry> ();
						if (JsonDataExt.ContainsKey(info, "messages")) {
							for (int i=0; i<info["messages"].Count; i++) {
								var msg2 = new HCMessagesEntry (info ["messages"] [i]);
								serverMessages.Add (msg2);
							}
						}

						BaloonYuubinya.SetGameObjectActive (serverMessages.Count > 0);
						BalloonForReview.SetGameObjectActive(false);
						Fader.SetGameObjectActive (false);
						state = LocalState.Playing;
					}, error => {
						GlobalErrorScene.LoadErrorScene(SceneNameCode.CaravanScene,error);
					});
				
			}, onerr => {
				GlobalErrorScene.LoadErrorScene(SceneNameCode.CaravanScene,onerr);
			});

		};
		ReviewWindow.SetActiveAndStart (msg, () => {
			Fader.PlayHalfBlack (-860f);
			state = LocalState.PlayingReviewWindow;
		});
	}

	/// <summary>
	/// Resets the cursor record, shows the selector and sets OnCharaCellTapped. The state is set
	/// before onCharSelClicked runs, so a callback that starts a skit takes over from
	/// SelectingCharactor.
	/// </summary>
	private void processForChangeChara(Action onCharSelClicked){
		latestTappedCell = -1;
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
		Fader.PlayHalfBlack (-100f);
		CharSel.ResetAll ();
		CharSel.SetParentScene(this);
		CharSel.SetGameObjectActive (true);
		CharSel.CloseButton.SetGameObjectActive (true);
		CharSel.OnCharaCellTapped = (n, command) => {
			
			var cinfo =  doc.GetCharaDataByOrderedIndex(n);
			if(cinfo == null){
				return;
			}
			// The hit test fills sprite on tap release, and the blink calls below use that sprite.
			SsSprite sprite=null;
			InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main,p=>{
				var cell_str = CharSel.TryHitTestAllCell(p,out sprite);
				// The detail branch does not return, so the cursor logic below still runs for the
				// same tap.
				if( command == "bt_detail"){
					this.state = LocalState.None;
					LssProc.BlinkSprite(sprite,this,"bt_detail",false,()=>{
						
						Fader.PushPlayHalfBlack(-250f);
						
						CharSel.CloseButton.SetLocalPositionZ(-500);
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						
						HSDCharaEntry ci = cinfo;
						
						int cid = cinfo.CharaId;
						
						CharactorMaster.CharLevelUpTableEntry lev = CharactorMaster.GetEntry (cid, 
						                                                                        ci.CappedLevel);
						CharaPersonalMaster.PersonalEntry pers = CharaPersonalMaster.GetEntryById (cid);
						// Levels up to 40 show real experience progress. Anything higher shows
						// level 40 with fixed values.
						if (ci.CappedLevel <= 40) {
							DetailRoot.SetLvExp (ci.CappedLevel, ci.TotalExp, lev.TotalExpWork - lev.RequiredExp, lev.TotalExpWork);
						} else {
							DetailRoot.SetLvExp (40, 49999, 50000, 50000);//MAXの時
						}
						DetailRoot.SetStatusValues (lev);

						DetailRoot.SetInfo (pers);
						
						
						
						var imgAbpath = CharaImages.GetCharaStandingImageAssetBundlePath (cid);
						var abps = new string[]{imgAbpath};
						RequestAssetBundles (abps, ()=>{
							ABResult tex = LoadDownloadedAssetResult (imgAbpath);
							DetailRoot.HideEquipTextures();
							DetailRoot.SetCharaTexture(tex);

							DetailRoot.SetGameObjectActive(true);
							
							var ress = doc.GetAllAwakeSkillIds (cid);
							var resd = doc.GetAvailableAwakeSkills (cid, ci.CappedLevel);
							// Icons are set only for skill slots that are both defined and
							// available. With 4 skill ids and 2 available entries, slots 0 and 1
							// are set. skillIdDic keeps the id shown in each slot.
							for (int i = 0; i < ress.Length; i++) {
								if(i >= resd.Count){
									break;
								}
								DetailRoot.SetPassiveIcon(i, ress[i], resd[i]);
								if (DetailRoot.skillIdDic.ContainsKey(i) == false)
								{
									DetailRoot.skillIdDic.Add(i, ress[i]);
								}
								else
								{
									DetailRoot.skillIdDic[i] = ress[i];
								}
							}
							
							
							DetailRoot.PassiveDetail.SetGameObjectActive(false);
							DetailRoot.FadeIn( () => {this.state = LocalState.DisplayDetail;});


						},()=>{});
					});
				}
				
				// The first tap starts from the selector's initial cursor. A tap on a different
				// cell only moves the cursor and returns, so switching needs a second tap on the
				// same cell. For example, with the cursor at 0, tapping cell 2 moves it to 2, and
				// tapping cell 2's face again switches character.
				if(latestTappedCell == -1){
					latestTappedCell = CharSel.initCursorIndex;
				}
				if(latestTappedCell != n){//カーソルの位置の処理
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
					CharSel.Cursors[latestTappedCell].SetGameObjectActive (false);
					CharSel.Cursors[n].SetGameObjectActive (true);
					latestTappedCell = n;
					return;
				}
				
				
				if (command == "ch_face" || command == "weapon" || command == "shield" || command == "accessory") {
							
					
					LssProc.BlinkSpriteForSpecialParts(sprite,this,new string[]{"bt_chara_change"},false,()=>{

						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						
						
						Fader.PushPlayHalfBlack(-250f);
						
						// Switching sets the current character and redraws the face, equipment, HP
						// and level at once. The small figure waits for its bundles. The server's
						// last-selected character is updated without handling the result.
						doc.SetCurrentCharId(cinfo.CharaId);
						StatusField.SetFaceTexture (LoadDownloadedAssetAsTexture (CharaImages.GetCharaFaceIconAssetBundlePath (doc.CurrentCharId)));
						
						var equipyaj = doc.GetEquipItemAttrs ();
						
						var tex = doc.GetEquipItemAssetBundlePathes ().Map (eee => LoadDownloadedAssetAsTexture (eee));

						var gradeyaj = doc.GetItemIconGradesFromCurrentEquips();
						
						StatusField.SetEquipTextures (equipyaj, tex, gradeyaj);
						
						CharactorMaster.CharStatusEntry params1 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
						
						HPGauge.SetHPByChangeChara(doc.GetCurrentChara(),params1.TotalMaxHP);
						HPGaugeComponent.SetRecoverButtonActive
						( doc.GetCurrentChara().CurrentHP,params1.TotalMaxHP ,true,HPGauge.RecoverButtonSprite.gameObject);
						
						StatusField.SetLevel (doc.CurrentLevel);
						
						var texpath = CharaImages.GetCharaTextureForDungeonAssetBundlePath (cinfo.CharaId);
						var texpath2 = GetLocalDocuments ().GetEquippedItemImageAssetBundlePathes ();
						
						var target = SDChar01;
						// The figure needs both the equipped-item images and the character
						// texture, so all of them are requested together.
						this.RequestAssetBundles (texpath2.JoinToArray(texpath), () => {
							if(SDCharaActive(cinfo.CharaId)){
							UnityEngine.Texture tex1 = LoadDownloadedAssetAsTexture (texpath);
							UnityEngine.Texture[] tex2 =
								texpath2.Map (eee => LoadDownloadedAssetAsTexture (eee));
							
							target.SetTextures (tex1, tex2 [0], tex2 [1]);
							target.SetGameObjectActive (true);
							}else{
								SDChar01.SetGameObjectActive(false);
							}
							
						},()=>{});
						
						HCObjectsExchange hcoe = new HCObjectsExchange();
						var objectID = doc.CurrentChara.CharObjId;
						Debug.Log(string.Format("objId = {0}",objectID));
						hcoe.ChangeUserLastSelectedChar(PersistentSingleton,objectID,(bo,he)=>{
						},(err)=>{
						});
						
						Fader.SetGameObjectActive (false);
						CharSel.SetMouseRelease ();
						CharSel.SetGameObjectActive (false);
						CharSel.CloseButton.SetGameObjectActive (false);
						CharSel.ReleaseAssetBundleObjects ();
						
						this.state = LocalState.Playing;
					});
				}
				
			});
		};
		state = LocalState.SelectingCharactor;
		onCharSelClicked.Invoke();
	}

	/// <summary>
	/// Applies the character under the cursor when the selector is closed. It does nothing if the
	/// cursor was never moved or the index has no character.
	/// </summary>
	private void processForChangeCharaClose(){
		if(latestTappedCell<0){
			return;
		}
		
		var cinfo =  doc.GetCharaDataByOrderedIndex(latestTappedCell);
		if(cinfo == null){
			return;
		}

		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
		Fader.PushPlayHalfBlack (-250f);
		
		var cid = cinfo.CharaId;
		
		doc.SetCurrentCharId(cid);
		StatusField.SetFaceTexture (LoadDownloadedAssetAsTexture (CharaImages.GetCharaFaceIconAssetBundlePath (doc.CurrentCharId)));
		var equipyaj = doc.GetEquipItemAttrs ();
		var tex =
			doc.GetEquipItemAssetBundlePathes ().Map (eee => LoadDownloadedAssetAsTexture (eee));
		
		var gradeyaj = doc.GetItemIconGradesFromCurrentEquips();
		
		StatusField.SetEquipTextures (equipyaj, tex, gradeyaj);
		
		CharactorMaster.CharStatusEntry params1 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
		
		HPGauge.SetHPByChangeChara(doc.GetCurrentChara(),params1.TotalMaxHP);
		HPGaugeComponent.SetRecoverButtonActive
		( doc.GetCurrentChara().CurrentHP,params1.TotalMaxHP,true,HPGauge.RecoverButtonSprite.gameObject);
		
		StatusField.SetLevel (doc.CurrentLevel);
		
		var texpath = CharaImages.GetCharaTextureForDungeonAssetBundlePath (cid);
		var texpath2 = GetLocalDocuments ().GetEquippedItemImageAssetBundlePathes ();
		
		var target = SDChar01;
		this.RequestAssetBundles (texpath2.JoinToArray(texpath), () => {
			if(SDCharaActive(cinfo.CharaId)){
				UnityEngine.Texture tex1 = LoadDownloadedAssetAsTexture (texpath);
				UnityEngine.Texture[] tex2 =
					texpath2.Map (eee => LoadDownloadedAssetAsTexture (eee));
				
				target.SetTextures (tex1, tex2 [0], tex2 [1]);
				target.SetGameObjectActive (true);
			}else{
				SDChar01.SetGameObjectActive(false);
			}
			
		},()=>{});
		
		HCObjectsExchange hcoe = new HCObjectsExchange();
		var objectID = doc.CurrentChara.CharObjId;
		Debug.Log(string.Format("objId = {0}",objectID));
		hcoe.ChangeUserLastSelectedChar(PersistentSingleton,objectID,(bo,he)=>{
		},(err)=>{
		});
		
		Fader.SetGameObjectActive (false);
		CharSel.SetMouseRelease ();
		CharSel.SetGameObjectActive (false);
		CharSel.CloseButton.SetGameObjectActive (false);
		CharSel.ReleaseAssetBundleObjects ();
		
		this.state = LocalState.Playing;
	}

	/// <summary>
	/// ApplyFavs returns two id lists. The server is called only if either list is non-empty, and
	/// any request still waiting is cancelled before a new one starts.
	/// </summary>
	private void changeEquipFavorite(){
		var FavsIDs = doc.ApplyFavs ();
		if (FavsIDs.Item1.Count != 0 || FavsIDs.Item2.Count != 0) {
			var prevState = this.state;
			this.state = LocalState.None;
			 
			processForChangeFav.CancelProcessIfWaiting();
			processForChangeFav = new HCObjectsExchange(waitForChangeAPI);
			processForChangeFav.UpdateFavState (this,FavsIDs.Item1, FavsIDs.Item2,(bo, he) => {
				// If the equip window is still open and no submit is pending, the state from
				// before the request comes back. During a submit the state is left to changeEquip.
				// Once the window is closed the scene returns to Playing.
				if (WindowEquip.IsGameObjectActive ()) {
					if (WindowEquip.CanSubmitLastTapped == false)
						this.state = prevState;
					return;
				}
				this.state = LocalState.Playing;
			}, (er) => {
			});
		}
	}

	/// <summary>
	/// Does nothing unless the last tapped item can be submitted. The local equip state changes
	/// before the request, and the window closes only after the new item textures are downloaded
	/// and the submit blink has finished.
	/// </summary>
	private void changeEquip(){
		if(WindowEquip.CanSubmitLastTapped==false)return;
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
		this.state = LocalState.None;
		LssProc.BlinkSpritesForUISync (WindowEquip.SubmitButton, this, WindowEquip.parts, (blink) =>{
			GetLocalDocuments ().ModifyEquipState (WindowEquip.WindowState,WindowEquip.GetCanEquipAllSlectedInTab());
			processForChangeEquip.CancelProcessIfWaiting() ;
			processForChangeEquip = new HCObjectsExchange(waitForChangeAPI);
			processForChangeEquip.ChangeUserStateEquip (PersistentSingleton, doc.CurrentChara, (bodycg, headchg) => {
					AddReserveLoadingAssetBundles (doc.GetEquipItemAssetBundlePathes ());

					StartReservedDownload (() =>
				                     {

					var equipyaj = doc.GetEquipItemAttrs ();
					var tex =
						doc.GetEquipItemAssetBundlePathes ().Map (eee => LoadDownloadedAssetAsTexture (eee));

					var gradeyaj = doc.GetEquipItemIconEntries ().Map ((ItemIconEntry eee) => eee.ItemIconGrade);
				
					StatusField.SetEquipTextures (equipyaj, tex, gradeyaj);

					// The references taken for the current page's entries are released before
					// EnsureRelease, so their bundles can be unloaded.
					var entries_from_tab=doc.GetDrawEntries(this.WindowEquip.WindowState.CurrentTab,WindowEquip.WindowState.CurrentPage,this.WindowEquip.PageCellNumber);
					WindowEquip.DecrEquipRefCount (entries_from_tab);
					EnsureRelease();
					blink.WaitBlinkFinished(() =>{
						WindowEquip.SetGameObjectActive(false);
						WindowEquip.CloseButton.SetGameObjectActive(false);
						Fader.SetGameObjectActive(false);
						this.state = LocalState.Playing;
					});
				});
			},(err) => {
					GlobalErrorScene.LoadErrorScene(SceneNameCode.CaravanScene,err);
				});
		});
	}

	private void UIAfterReceivingMessage()
	{
		this.StatusParameters.SetCoin (GetLocalDocuments().Gold);
		this.StatusParameters.SetStone (GetLocalDocuments().Mahouseki);
		MessageReceiveIn.SetGameObjectActive(false);
	}

	/// <summary>
	/// Static so that other scenes can refresh a coin and stone display from their own documents.
	/// </summary>
	public static void SetUICoinAndStoneAfterSomeAction(StatusParamsComponent target,HSDLocalScene scene)
	{
		target.SetCoin(scene.GetLocalDocuments().Gold);
		target.SetStone(scene.GetLocalDocuments().Mahouseki);
	}

	bool isWaitingDev=false;
	bool isInDev=false;
	bool isDevComp =false;

	/// <summary>
	/// Runs every frame to keep the three development balloons in step with TacticsDevelopFinish,
	/// where a negative value means nothing is in development. A finished development is kept until
	/// development stops, and a waiting state is kept until one starts.
	/// </summary>
	void setTacticsDevBalloonVisible()
	{
		isInDev = doc.TacticsDevelopFinish >= 0;
		if(isDevComp && isInDev)
		{
			return;
		}
		if(isWaitingDev && !isInDev)
		{
			return;
		}

		// Completion is tested twice, with the time arguments in opposite order, and either test
		// can mark it complete. The first test also needs a positive finish time, so completion
		// always comes with isInDev.
		isDevComp = UnixEpochTimeLogic.CalcDiffSec(System.DateTime.UtcNow,doc.TacticsDevelopFinish) > 0 && doc.TacticsDevelopFinish > 0;
		isWaitingDev = !isInDev && !isDevComp;

		var diff = UnixEpochTimeLogic.CalcDiffSec (doc.TacticsDevelopFinish,System.DateTime.UtcNow);
		if(diff <= 0 && isInDev){
			isDevComp = true;
		}
		

		// Below caravan level 5 all balloons are hidden. From level 5 exactly one shows: waiting,
		// in development, or complete.
		if (doc.CaravanLevel >= 5) {
			BalloonWaitingDev.SetGameObjectActive (!isInDev && !isDevComp);
			BalloonInDev.SetGameObjectActive (isInDev && !isDevComp);
			BalloonCompDev.SetGameObjectActive (isInDev && isDevComp);
		} else {
			BalloonWaitingDev.SetGameObjectActive (false);
			BalloonInDev.SetGameObjectActive (false);
			BalloonCompDev.SetGameObjectActive (false);
		}
	}

	/// <summary>
	/// Shown when there are not enough mana stones. Submitting loads the shop scene, and cancelling
	/// returns to Playing.
	/// </summary>
	private void SetMoveShopState(){
		this.state = LocalState.None;
		Win01.OnSubmitted = () => {
			WaitingScene.LoadWaitSceneForShopMoney();
		};
		Win01.OnCanceled = () =>{
			
			Fader.SetGameObjectActive(false);
			
			this.state = LocalState.Playing;
		};
		Win01.SetActiveAndStart("マナストーンが不足しています。\nショップへ行きますか？",()=>{
			this.state = LocalState.ConfirmMoveShop;
		});
	}
	private void processRedrawHPGauge(){
		ProcessRedrawHPGauge (doc, HPGauge);
	}

	/// <summary>
	/// Static so that other scenes can redraw an HP gauge for the current character using that
	/// character's max HP at its current level.
	/// </summary>
	public static void ProcessRedrawHPGauge(HSDLocalDocuments doc , HPGaugeComponent HPGauge){
		HSDCharaEntry currentch = doc.GetCurrentChara ();
		CharactorMaster.CharStatusEntry params1 = CharactorMaster.GetActiveStatus (doc, doc.CurrentCharId, doc.CurrentLevel);
		HPGauge.SetHP (doc, HSDLocalScene.GetMainGameDataS (), currentch, params1.TotalMaxHP);
	
	}

	/// <summary>
	/// Starts a skit with no extra finish action.
	/// </summary>
	void StartSkit(string skitId,LocalState nextState){
		StartSkit(skitId, nextState , ()=>{});
	}

	/// <summary>
	/// Fills the three digit parts starting from the cv_lv_num_100 part. Unused slots get -1. For
	/// level 7 the values are {7, -1, -1}, and a two-digit level fills the first two slots from the
	/// second and third digits of a three-place split.
	/// </summary>
	public static void SetCaravanLvDisplay(SsSprite sprite)
	{
		int[] digit_conf = new int[3];
		int level = HSDLocalScene.doc.CaravanLevel;
		if (level >= 100) {
			digit_conf = SystemExt.SplitToTrimmedDigit (level, 3);
		} else if (level >= 10) {
			var tmp = SystemExt.SplitToDigit (level, 3);
			digit_conf [0] = tmp [1];
			digit_conf [1] = tmp [2];
			digit_conf [2] = -1;
		} else {
			digit_conf[0] = level;
			digit_conf[1] = -1;
			digit_conf[2] = -1;
		}
		sprite.SetPictAreaTemporaryForTrimmedDigit ("cv_lv_num_100", 1168, 528, 24, digit_conf [0]);
		sprite.SetPictAreaTemporaryForTrimmedDigit ("cv_lv_num_10", 1168, 528, 24, digit_conf [1]);
		sprite.SetPictAreaTemporaryForTrimmedDigit ("cv_lv_num_1", 1168, 528, 24, digit_conf [2]);
	}
	/// <summary>
	/// Sets PlayingSkit at once. When the scenario ends, the fader hides, state becomes nextState,
	/// and then the callback runs, so the callback can replace nextState as the Juusha skit does
	/// with Tactics.
	/// </summary>
	void StartSkit(string skitId,LocalState nextState, Action OnScenePlayFinished ){
		Fader.PlayHalfBlack(-820f);

		skitPlayer.ParentScene = this;
		skitPlayer.FadeOn = () => { Fader.PlayHalfBlack(-912f) ;};
		skitPlayer.FadeOff = () => { Fader.PlayHalfBlack(-820f) ;};
		skitPlayer.CameraForInput = UnityEngine.Camera.main;
		CaBR.Init();
		skitPlayer.Actor1 = CaBR;
		CaBR.SetGameObjectActive (true);
		

		this.state = LocalState.PlayingSkit;
		
		skitPlayer.Reset();
		
		
		skitPlayer.TheScenario = SkitScenarioMaster.GetScenario(skitId);
		
		skitPlayer.OnScenePlayFinished = () =>
		{
			Fader.SetGameObjectActive(false);
			this.state = nextState;

			OnScenePlayFinished.Invoke();
		};
		
		skitPlayer.CineIn();
	}

	/// <summary>
	/// Returns false for ids in DisableTargets; those characters get no small in-scene figure.
	/// </summary>
	bool SDCharaActive (int cid){
		var list=CharaPersonalMaster.DisableTargets;
		for(int i=0; i<list.Length; i++){
			if(cid == list[i])
				return false;
		}
		
		return true;
	}
	public override void OnTouched(UnityEngine.GameObject source, TouchProcessEvent tpe, int button)
	{
		base.OnTouched (source, tpe, button);
		print (source);
		if (source == OshiraseTouchPart) {
			// A press on the notice board opens the notice view in any state except the three
			// tactics states.
			if(tpe == TouchProcessEvent.Down && ! IsSomethingOfTacticsState()){
				LssProc.BlinkWholeSprite (this.Kanban, this, false, () => {
					CallOshirase();
				});
			}
		}
	}

	private bool IsSomethingOfTacticsState(){
		return(state == LocalState.Tactics || state == LocalState.TacticsGroupPlaying || state == LocalState.TacticsPlaying);
	}

	/// <summary>
	/// Saves the menu depth and restores it when the view closes. The current tick count is added
	/// to the page request so that each opening asks for a fresh copy.
	/// </summary>
	private void CallOshirase(){
		state = LocalState.PlayingOshiraseWebView;
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
		LocalMonoExt.SetGameObjectActive (Fader, true);
		Fader.SetHalfBlack ();
		Ext.SetLocalPositionZ (Fader, -500f);
		float prevz = this.SsGlobalMenu.transform.localPosition.z;
		Ext.SetLocalPositionZ(SsGlobalMenu, -300f);
		OshiraseWebView.OnWindowClosed = () => {
			LocalMonoExt.SetGameObjectActive (Fader, false);
			state = LocalState.Playing;
			Ext.SetLocalPositionZ(SsGlobalMenu, prevz);
		};
		OshiraseWebView.OpenWindow (string.Format("https://games.example/caravan/app_news/?nocache={0}", DateTime.Now.Ticks));
	}
}
