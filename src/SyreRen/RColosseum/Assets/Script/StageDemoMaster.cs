/*
 * Runs one dungeon floor as a state machine kept on a stack. On awake it wires the window
 * callbacks, registers the player, companion and camera, and starts loading tables and asset
 * bundles; a successful load sets Preload. Each OnPlayerUpdate peeks the top state. Depending on
 * it, the update sends input to the open window, runs the one-time preload steps, or calls every
 * registered FrameAction by priority bucket. The scene itself sits in bucket 0, so its OnFrame
 * handles pause release, touches and the floor-cleared menu. The retire, game-over, floor-end and
 * recovery paths write HP, times and session data back before the next scene loads.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

using String = System.String;

/// <summary>
/// Acts both as the scene and as a FrameAction in its own priority-0 bucket, so its OnFrame runs
/// inside the bucket loop that OnPlayerUpdate drives.
/// </summary>
public class StageDemoMaster : HSDLocalScene, FrameAction
{
	/// <summary>
	/// Assigned as the very first step of OnAwake, before base.OnAwake runs, and then holds the
	/// most recently awakened instance.
	/// </summary>
	public static StageDemoMaster Master;

	public MovingChara MainChara;

	public Otomo Otomo;

	public MovingCamera MainCamera;

	/// <summary>
	/// Parent transform for created enemies and poison damage digits; SetSeaLevel moves other
	/// components under it too.
	/// </summary>
	public Transform SeaLevel;

	public Camera UICamera;

	public DungeonBGRoot BGRoot;

	public SpecialAttackUI UIForSpecialAttack;

	public HPGaugeComponent HPTextInfo;

	public StatusFieldComponent StatusForEquips;

	public StatusParamsComponent StatusForCoinMahouseki;

	public Window01Component Win01;
	public HealWindowComponent HealWindow;

	public CommonFader Fader;

	public CommonFader FaderForMessage;

	public TextMesh TextForMessage;

    public SsSprite ClearStage;
    public ParticleSystem ClearParticle;

    public SsSprite StageFailed;
    public ParticleSystem StageFailedParticle;

	public SsSprite DungeonStageName;
	public ParticleSystem DungeonNameParticle;

	public GameObject NextStageObject;

	public GameObject NextFloorObject;

	public DungeonBGRoot NextFloorComponent;

	/// <summary>
	/// Turned off by DisableGameMainTouch; nothing in this class turns it back on.
	/// </summary>
	public BoxCollider2D GameMainTouchField;

	public DebugInfoScript DebugObject;

	public GameObject MenuButtonForInputCheck;

	public DebugGUI debugLayer;

	/// <summary>
	/// Written only by SetAllSpritesToStop. While true, OnPlayerUpdate takes its paused branch, and
	/// OnFrame returns early unless EndPausing is on top.
	/// </summary>
	public bool PauseSceneFlag;

	public WindowPauseComponent WindowPause;

	public WindowRouteComponent WindowRoute;
	
	public Window03Component Window03;
    public Window04Component Window04;

    public CautionCutInComponent UICautionCutIn;

	public LocalAnchorPoints UIRoot;

	public CharaAndBaloon EventSkitObject;

	public SkitPlayer LocalSkitPlayer;

	public StaticObjectManager StaticPool;

	public ParticleMaster ParticleSources;

	public CoinParticleProvider CPProvider;

	public CrashSmokeParticleProvider CSPProvider;

	public GameObject HitEffectPrefab;

	public GameObject TreasurePrefab;

	public GameObject GuardEffectPrefab;

	public GameObject FloatingTextPrefab;

	public GameObject SmallHitEffectPrefab;

	public GameObject DamageDigitsPrefab;

	public Texture StageNameTexture { get; set; }

	public SsSprite UIButtonForOpenRouteWindow;

	public SsSprite UIRecoverButton;

	public InBattleBalloonComponent BattleMiniSefif;
	public InBattleMiniSerifProcess SerifProc;
	public InBattleSkillNameComponent CurrentSkillName;

    public GameObject AdCam;

	/// <summary>
	/// Values kept on the state stack. Pausing, PromptRetire, ExclusiveLock, ConfirmRecover and
	/// WindowMessageDisplayed are pushed over the current state and later popped; most other
	/// changes replace the top. None makes OnPlayerUpdate return at once, which is used while
	/// fades, blinks and server calls finish in callbacks.
	/// </summary>
	enum LocalState
	{
		None,
		MasterLoading,
		Preload,
		UnloadPreloaded,
		FadeIn,
		Playing,
		Pausing,
		EndPausing,
		PromptRetire,
		RecoverMethod,
		ConfirmRecover,
		ConfirmMoveShop,
		WindowRouteDisplayed,
		WindowMessageDisplayed,
		WindowRecoverMeesageDisplayed,
		FloorClearedProcessing,
		FloorCleared,
		StageCleared,
		GameOver,
		PlayingEvent,
        PlayingWindow04,
        ExclusiveLock,
		WaitingGameOver,
		WaitingSendResultToServer
	}

	// ボス出現でBGM遷移させようー
	private string bossBgmABPath;

	/// <summary>
	/// Set to true by SetStateFloorEnding and reset to false at the end of OnAwake; it is public so
	/// other code can read it.
	/// </summary>
	public bool DrawHPAfterFloorClear = false;

	/// <summary>
	/// チュートリアルマネージャーマスタ
	/// </summary>
	public TutorialMaster workTutorialMaster;

	/// <summary>
	/// Created only when the event queue requires a tutorial, so it stays null on other floors.
	/// </summary>
	public SsSprite WorkTutorialMessage { get; set; }

	public SsSprite WorkTutorialGuide { get; set; }

	/// <summary>
	/// Counts OnFrame calls spent in FloorClearedProcessing. The route submit path converts it to
	/// whole seconds at 60 frames per second and subtracts that from the rest time.
	/// </summary>
	private int clearEffectFrame;

	private bool passedFloorClearedProc;

	/// <summary>
	/// Counts only the updates that get past the ExclusiveLock and debug GUI checks; the debug
	/// slow-motion modulo is taken on it.
	/// </summary>
	private int innerFrame;

	/// <summary>
	/// チュートリアルの表示の残骸を消去する
	/// </summary>
	public void RemoveTutorialObjects()
	{
		// Both sprites are null when no tutorial was set up, hence the checks. They are only
		// deactivated, not destroyed.
		if (WorkTutorialMessage != null)
		{
			LssProc.SetGameObjectActive(WorkTutorialMessage, false);
		}
		if (WorkTutorialGuide != null)
		{
			LssProc.SetGameObjectActive(WorkTutorialGuide, false);
		}
	}

	/// <summary>
	/// Identifies this scene to the HSDLocalScene base as the main dungeon scene.
	/// </summary>
	protected override SceneNameCode SceneCodeName
	{
		get
		{
			return SceneNameCode.MainDungeonScene;
		}
	}

	/// <summary>
	/// In OnAwake, when neither resume key is set a fresh session is saved; ResumeAtEnd alone locks
	/// retiring. SetEventQueue reads and clears ResumeAtEnd.
	/// </summary>
	public static readonly String SessionKeyResumeAtStart = "SessionKeyResumeAtStart";

	public static readonly String SessionKeyResumeAtEnd = "SessionKeyResumeAtEnd";

	/// <summary>
	/// Starts empty, and the first ReplaceTop in OnAwake puts MasterLoading on it. Stack.Peek
	/// throws on an empty stack, so every Pop must follow a matching Push or the next update fails.
	/// </summary>
	Stack<LocalState> state = new Stack<LocalState>();

	/// <summary>
	/// ポーズ画面からのリタイヤを禁止する.
	/// </summary>
	bool lockMenuRetire = false;
	
	/// <summary>
	/// A pushed None freezes OnPlayerUpdate at its first check until PopState removes it, and the
	/// state below is kept intact.
	/// </summary>
	public void PushEmptyState()
	{
		state.Push(LocalState.None);
	}

	public void PopState()
	{
		state.Pop();
	}

	/// <summary>
	/// True only when Playing is on top, not when Playing lies under a pushed Pausing or window
	/// state.
	/// </summary>
	public bool IsPlaying()
	{
		return state.Peek() == LocalState.Playing;
	}

	/// <summary>
	/// Passed negated to the pause window in procOnPause, so once set, the retire option is offered
	/// as unavailable for the rest of the scene.
	/// </summary>
	public void LockMenuRetire()
	{
		lockMenuRetire = true;
	}

	/// <summary>
	/// While PlayingEvent is on top and sprites are stopped, the paused branch feeds frames only to
	/// LocalSkitPlayer. When this is set during the unpaused bucket loop, the loop stops after the
	/// current bucket.
	/// </summary>
	public void SetStatePlayingEvent()
	{
		state.ReplaceTop(LocalState.PlayingEvent);
	}

	/// <summary>
	/// Called at the end of a floor. It plays the clear jingle except in Shuren dungeons and
	/// removes poison, slow, stun and the pending motion. It copies the live HP ratio to the
	/// character as a percentage (0.5 becomes 50) in both the live and server fields.
	/// </summary>
	public void SetStateFloorEnding()
	{
		if (!DungeonStage.IsShurenDungeon(doc.CurrentTryingDungeonId))
		{
			JingleMaster.GetInstance().PlayJ3(PersistentSingleton);
		}

		MainChara.ReleasePoison();
		MainChara.ReleaseSlow();
		MainChara.ReleaseStun();
		MainChara.ReleaseLastSelectedMotion();

		if (AudioMaster.ThisInstance != null)
		{
			AudioMaster.ThisInstance.ResetLoopAudioDic();
		}

		HSDCharaEntry ce = doc.CurrentChara;
		ce.LiveHPPerCent = MainChara.LiveHPRatio * 100.0f;
		ce.SetCurrentRatio(doc, GetMainGameData());

		ce.ServerHPPerCent = ce.LiveHPPerCent;
		DrawHPAfterFloorClear = true;

		passedFloorClearedProc = true;
		var m = GetMainGameData();
		// Device Unix seconds minus the correction measured against the server; e.g. a device
		// reading 1,000,100 with CorrectionSec 40 gives 1,000,060.
		int currentTime = UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - m.CorrectionSec;

		// The arrival time saved under RestPointArrived is what the route and return paths
		// subtract from server time to get rest time. It is not written while
		// MoveFromTitleToChukei is set.
		if (!m.MoveFromTitleToChukei)
		{
			PlayerPrefs.SetString(BCPPKeys.RestPointArrived, currentTime.ToString());
			PlayerPrefs.Save();
		}
		
		// ダンジョンに入ってるならば、開始タイミングから無条件で EnterRestTimer みたいな時間ずっとそこに居続けたことにし、回復させてほしい.
		ce.LastUpdate = currentTime;
		ce.ServerLastUpdate = ce.LastUpdate;

		// FloorClearedProcessing makes OnFrame redraw the HP gauge and count clearEffectFrame each
		// frame until SetStateWaitUserInputFloorEnding switches to FloorCleared.
		state.ReplaceTop(LocalState.FloorClearedProcessing);
	}

	public void SetStateWaitUserInputFloorEnding()
	{
		state.ReplaceTop(LocalState.FloorCleared);
	}

	public void SetGameOver()
	{
		state.ReplaceTop(LocalState.GameOver);
	}

	public void SetWaitingGameOver() {
		state.ReplaceTop(LocalState.WaitingGameOver);
	}

	/// <summary>
	/// Pushes Pausing rather than replacing the top, so the interrupted state survives.
	/// ReleasePausing turns that entry into EndPausing, and OnFrame then restarts the sprites and
	/// pops it.
	/// </summary>
	public void SetPausing()
	{
		SetAllSpritesToStop(true);
		state.Push(LocalState.Pausing);
	}

	public void ReleasePausing()
	{
		state.ReplaceTop(LocalState.EndPausing);
	}

	void processRedrawHPGauge()
	{
		CaravanScene.ProcessRedrawHPGauge(doc, HPTextInfo);
	}

	// Enemy数回り.
	public int GetEnemiesInScreen()
	{
		int tmp = 0;
		MovingChara player = MainChara;
		foreach (EnemyScript es in enemies)
		{
			if (!es.IsLive)
			{
				// 死んでたら弾く.
				continue;
			}

			var spos = player.transform.position;
			float dif = Mathf.Abs(spos.x - es.transform.position.x);
			if (dif < 320.0f)
			{
				tmp++;
			}
		}
		return tmp;
	}

	/// <summary>
	/// While ExclusiveLock is on top, only the top player here gets OnFrame each update, replacing
	/// all other per-frame processing including this scene's OnFrame.
	/// </summary>
	Stack<FrameAction> exclusivePlayers;

	//汎用キーワードで呼び出せるメソッドでPlayerUpdateをOverrideしてまわす.
	public void SetExclusivePlayer(FrameAction player)
	{
		// Each call pushes one player and one ExclusiveLock, and ExitExlusiveLock pops one of
		// each, keeping the two stacks paired. If the player stack is empty while the lock is on
		// top, OnPlayerUpdate pops the lock itself.
		exclusivePlayers.Push(player);
		state.Push(LocalState.ExclusiveLock);
	}

	public void ExitExlusiveLock()
	{
		exclusivePlayers.Pop();
		state.Pop();
	}

	bool lockGuardInputFlag = false;
	bool lockSAFlag = false;

	/// <summary>
	/// Despite its parameter name, this sets the guard lock. The special-attack UI stays locked
	/// while either the guard lock or the SA lock is set, and GamePlayTouchProc drops every touch
	/// while the guard lock is set.
	/// </summary>
	public void SetGuardInput(bool lockSA)
	{
		lockGuardInputFlag = lockSA;
		UIForSpecialAttack.IsLocked = lockGuardInputFlag || lockSAFlag;
	}

	/// <summary>
	/// The SA lock only stops touches from focusing special-attack icons. A release while it is set
	/// also cancels a pending finishing blow.
	/// </summary>
	public void SetLockSA(bool lockSA)
	{
		lockSAFlag = lockSA;
		UIForSpecialAttack.IsLocked = lockGuardInputFlag || lockSAFlag;
	}

	/// <summary>
	/// The StagePlayer is advanced by PlayStage in every OnFrame; CreateShowBossWarning disables it
	/// while the warning runs.
	/// </summary>
	public void SetStagePlayerEnabled(bool e)
	{
		player.Enabled = e;
	}

	/// <summary>
	/// Null until SetEventQueue runs in the master-load callback; preloadPooledObjects reads the
	/// enemy types from it.
	/// </summary>
	public StageEventQueue EventQueue {
		get {
			return eventQueue;
		}
		}

	protected StageEventQueue eventQueue;

	public StageElapsedTime TimeWatch;

	/// <summary>
	/// Skit events take a lock here for as long as they play, and IsWaveCleared stays false while
	/// any lock is held.
	/// </summary>
	public SimpleLock endStopFlags;

	/// <summary>
	/// False here. Returning true skips stage playback, the floor background, tutorial setup and
	/// session saving, and loads fixed field BGM 1.
	/// </summary>
	protected virtual bool IsMonsterTest
	{
		get
		{
			return false;
		}
	}

	public bool IsTutorialMode()
	{
		// Reads the "Tutorial" session flag; many input and pause decisions depend on it.
		return CheckGameSessionStoreA("Tutorial");
	}

	//フォーカスが移動すると何も入力されていない状態になるのでポーズさせる
	protected override void OnChangeFocus(bool focusStatus)
    {
        // Tutorial and monster-test runs never pause on focus changes.
        if (IsTutorialMode() || IsMonsterTest)
        {
            return;
        }

        base.OnChangeFocus(focusStatus);
        
        // Losing focus while Playing opens the pause window, since no input arrives while the app
        // is unfocused; regaining focus does nothing here.
        if (!focusStatus && CanPause && state.Peek() == LocalState.Playing)
        {
            procOnPause();
        }
	}

    /// <summary>
    /// Creates every collection and helper before anything registers into them. It then sets
    /// MasterLoading, decides session saving, wires the pause, retire and route windows, and
    /// registers the permanent frame actions. Finally it starts the asynchronous loading whose
    /// success sets Preload.
    /// </summary>
    protected override void OnAwake()
    {
		Master = this;

		base.OnAwake();

		enemies = new List<EnemyScript>();
		statics = new List<StaticObjectScript>();
		arrows = new List<BulletBaseScript>();
		cache = new List<FrameAction>();
		cacheForDelete = new List<FrameAction>();
		allObjects = new Dictionary<int, List<FrameAction>>();
		cacheForPauseSprite = new List<WithSsSprites>();
		StuffToCacheID = new Dictionary<StuffType, int>();

		enemyTerritory = new EnemyTerritory();
		exclusivePlayers = new Stack<FrameAction>();

		lockSAFlag = false;

        endStopFlags = new SimpleLock();
		TimeWatch = new StageElapsedTime();

		player = new StagePlayer(this);

        // SkitSkip is on only when BattleSkitSkipFlag is off and the current stage was cleared
        // before; every other combination turns it off.
        if (!doc.BattleSkitSkipFlag && doc.IsStageCleared(doc.CurrentTryingStageId))
		{
			player.SkitSkip = true;
		}
		else
		{
			player.SkitSkip = false;
		}

		MainCamera.SetCameraFixed();

		state.ReplaceTop(LocalState.MasterLoading);

		SetGameSessionStore("GameRetire", false);

		lockMenuRetire = false;
		// Session handling has three cases. A monster test deletes paused data, and a fresh entry
		// with neither resume key saves a new session. A resume with only ResumeAtEnd set forbids
		// retiring from the pause menu.
		if (IsMonsterTest)
		{
			PauseData.DeletePausedData();
		}
		else if (!CheckGameSessionStore(SessionKeyResumeAtStart) && !CheckGameSessionStore(SessionKeyResumeAtEnd))
		{
			var gdat = GetMainGameData();
			var ses = gdat.CreateCurrentSessionData(doc, doc.GetCurrentChara().CurrentHP, -1 /*For Detecting Initial Saving */);
			PauseData.SaveSessionData(ses);
		}
		else if (CheckGameSessionStore(SessionKeyResumeAtEnd))
		{
			LockMenuRetire();
		}

		// The route window later starts from the floor being played now.
		GetLocalDocuments().WorkCurrentTryingFloorIdForRoute = GetLocalDocuments().CurrentTryingFloorId;

		f = 0;

		innerFrame = 0;

		PauseSceneFlag = false;

		// Retire pushes PromptRetire over Pausing. Cancel pops back to Pausing. Submit clears the
		// top to None so nothing reacts during the fade-out, which stores a failed result and the
		// HP ratio before loading the result scene.
		WindowPause.OnRetireButtonPressed = () =>
		{
			Fader.PushPlayHalfBlack(-80.0f);
			state.Push(LocalState.PromptRetire);

            Window03.OnCanceled = () =>
            {
                Fader.PopPlayHalfBlack();
                state.Pop();
                Window03.PopPositionZ();
            };

            Window03.OnSubmitted = () =>
            {
                state.ReplaceTop(LocalState.None);

                Fader.PlayFadeOut(() =>
                {
                    PersistentSingleton.BgmComponent.SimpleFadeOut();
                    SetGameSessionStore("GameRetire", true);

                    var gdat = GetMainGameData();
                    gdat.StoreFailedResult();

                    HSDCharaEntry ce = doc.CurrentChara;
                    ce.LiveHPPerCent = MainChara.LiveHPRatio * 100.0f;
                    ce.SetCurrentRatio(doc, GetMainGameData());

                    WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneDungeonResultName, gdat.NewItemAssetBundlePathes);
                });
            };

            Window03.PushPositionZ(WindowPause, -50.0f);
            Window03.SetActiveAndStart("リタイヤすると今回のプレイで\n入手した宝物やコインを失います。\n本当にリタイヤしますか？", () => { });
        };

		// Closing the pause window restores the dash and particle effects. ReleasePausing is
		// called only when Pausing is still on top, so closing while another state sits above it
		// converts nothing.
		WindowPause.OnWindowClosed = () =>
		{
			Fader.PopPlayHalfBlack();
			Fader.SetGameObjectActive(false);

			MainChara.PSDash.Play();
			setParticlePause(false);

			if (state.Peek() == LocalState.Pausing)
			{
				ReleasePausing();
			}
		};

		// Cancelling route selection returns to the floor-cleared menu and drops the half-black
		// overlay pushed when the window opened.
		WindowRoute.OnWindowCanceled = () =>
		{
			state.ReplaceTop(LocalState.FloorCleared);
			Fader.PopPlayHalfBlack();
			Fader.SetGameObjectActive(false);
		};

		// Submitting a route first fetches the server time. A negative value means the fetch
		// failed and sends the player to the error scene with EC100.
		WindowRoute.OnWindowSubmitted = () =>
		{
			HCObjectsExchange he = new HCObjectsExchange();

			he.GetTime(this, l => {
				// サーバーサイドから時刻確定

				if (l < 0) {
					GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(4), "EC100");
					return;
				}

				var gdat = GetMainGameDataS();
				// 時刻更新
				var tmp = gdat.LastFloorEnteredServerTime;
				gdat.ServerUnixEpochTime = l;
				gdat.LastFloorEnteredServerTime = l;

				int dif = UnixEpochTimeLogic.CalcDiffSec(System.DateTime.UtcNow, (int)l);
				// Offsets of 30 seconds or less are treated as zero; a device 45 s off stores 45,
				// and one 12 s off stores 0.
				dif = Mathf.Abs(dif) > 30 ? dif : 0;
				gdat.CorrectionSec = dif;

				// サーバーサイド時刻で更新してから現在値更新.
				long get_tmp = gdat.LastFloorEnteredServerTime;
				String arrived_str = PlayerPrefs.GetString(BCPPKeys.RestPointArrived, "0");
				long lalt = 0; long.TryParse(arrived_str, out lalt);
				// Rest time is server time minus the saved arrival time, clamped at zero and
				// capped by the time since the previous floor entry. With now 1100, arrival 1000
				// and previous entry 900 it is min(100, 200) = 100; a missing arrival ("0") gives
				// min(1100, 200) = 200.
				long lal = get_tmp - lalt;
				if (lal <= 0)
				{
					lal = 0;
				}
				else
				{
					long current = get_tmp - tmp;
					lal = current >= lal ? lal : current;
				}

				int livehp_for_request = !gdat.MoveFromTitleToChukei ? (int)MainChara.LiveHP : (int)gdat.MoveFromTitleToChukeiHP; // ここ影響が大きいので修正厳禁
				// Subtracts the clear effect's duration from the rest time at 60 frames per second
				// with integer division, so 150 frames remove 2 seconds.
				long addtime2 = lal - (clearEffectFrame / 60);
				DebugScene.HPCalcByServerTimeWithAddRestTime(gdat, livehp_for_request, lal, addtime2);

				// Cleared so later floors take HP from the live character instead of the stored
				// value.
				gdat.MoveFromTitleToChukei = false;

				Fader.PopPlayHalfBlack();
				Fader.SetGameObjectActive(false);
				
				// The chosen floor becomes current, and the dungeon scene is loaded again after
				// the fade-out.
				GetLocalDocuments().CurrentTryingFloorId = WindowRoute.ChoosedFloorId;
				MainChara.Speed = 2.0f;
				Fader.PlayFadeOut(() => { LocalScene.LoadLevel(ScenesDefinition.SceneDungeonName); });
			});
		};

		// This scene, the camera and the debug object go straight into allObjects because no
		// bucket is being iterated yet; the characters go through the in-frame cache.
		registerFrameAction(this);
		MainChara.SetParentStage(this);
		Otomo.SetParentStage(this);

		registerFrameAction(MainCamera);
		registerFrameAction(DebugObject);

		RegisterChara(MainChara);

		// The companion only joins the frame loop outside tutorial mode; in tutorials its object
		// is deactivated.
		if (!IsTutorialMode())
		{
			RegisterChara(Otomo);
		}
		else
		{
			Otomo.gameObject.SetActive(false);
		}

		SerifProc = new InBattleMiniSerifProcess();
		RegisterEventInFrame(SerifProc);

		// In Shuren dungeons the stage name is shown only on the stage's first floor, elsewhere on
		// every floor. In both cases the mini-dialogue process starts its stage-begin lines when
		// the name display ends.
		if (DungeonStage.IsShurenDungeon(doc.CurrentTryingDungeonId))
		{
			if (StageFloor.GetFirstFloorId(doc.CurrentTryingStageId) == doc.CurrentTryingFloorId)
			{
				DisplayStageNameProcess dsnp = new DisplayStageNameProcess();
				RegisterEventInFrame(dsnp);
				dsnp.OnStageNameDisplayFinished = SerifProc.OnBeginStage;
			}
		}
		else
		{
			DisplayStageNameProcess dsnp = new DisplayStageNameProcess();
			RegisterEventInFrame(dsnp);
			dsnp.OnStageNameDisplayFinished = SerifProc.OnBeginStage;
		}

		// On success the callback reserves every bundle the floor needs and starts the download;
		// on failure the player is sent to the error scene with EC104.
		HSDLocalScene.masterListManager.StartLoadMasterIfNotLoaded(this,
			() =>
			{
				InitReserveLoading();
				AddReserveLoadingAllTablesAssetBundles();
				AddReserveLoadingAssetBundle(CharaImages.GetCharaTextureForDungeonAssetBundlePath(doc.CurrentCharId));
				AddReserveLoadingAssetBundle(CharaImages.GetCharaFaceIconAssetBundlePath(doc.CurrentCharId));
				if (!IsMonsterTest)
				{
					AddReserveLoadingAssetBundle(StageFloor.GetBGIDPath(GetLocalDocuments().CurrentTryingFloorId));
				}

				// The monster test uses field BGM 1, and normal play uses the dungeon's
				// FieldBGMId. The boss track, field BGM 8, is reserved in every case so it is
				// already downloaded when CreateShowBossWarning plays it.
				String bgmabpath = String.Empty;
				if (IsMonsterTest)
				{
					bgmabpath = AudioSourceMaster.GetFieldBGM(1);
				}
				else
				{
					bgmabpath = AudioSourceMaster.GetFieldBGM(DungeonStage.GetDungeonEntry(doc.CurrentTryingDungeonId).FieldBGMId);
				}
				bossBgmABPath = AudioSourceMaster.GetFieldBGM(8);

				AddReserveLoadingUnmanagedAssetBundle(bgmabpath);
				AddReserveLoadingUnmanagedAssetBundle(bossBgmABPath);

				String[] jingleAbPath = new String[4];
				// Jingles 1 to 4 fill slots 0 to 3 of jingleAbPath, which LoadJingleAsset receives
				// after the download.
				for (int i = 1; i <= 4; i++)
				{
					jingleAbPath[i - 1] = AudioSourceMaster.GetJingle(i);
					AddReserveLoadingUnmanagedAssetBundle(AudioSourceMaster.GetJingle(i));
				}

				AddReserveLoadingAssetBundles(GetLocalDocuments().GetEquipItemAssetBundlePathes());
				AddReserveLoadingAssetBundles(GetLocalDocuments().GetEquippedItemImageAssetBundlePathes());
				
				// No stage-name image is reserved for dungeon 999, and StageNameTexture is not
				// loaded for it below.
				if(doc.CurrentTryingDungeonId != 999)
				{
					AddReserveLoadingAssetBundle(StageNameAssetBundlePath(doc.CurrentTryingDungeonId));
				}
				// Once every reserved bundle is downloaded, the tables are built and the BGM
				// starts. The character, weapon, shield and face textures and the equipment icons
				// are then applied before the state moves to Preload.
				StartReservedDownload(() =>
				{
					// 生成保存
					InitInstanceAllTable();
					PersistentSingleton.BgmComponent.SetBGMInitInScene(PersistentSingleton.BgmComponent.isSameBGM(bgmabpath));
					PlayBGMAfterLoaded(bgmabpath);

					LoadJingleAsset(jingleAbPath);
					var equipAttrs = doc.GetEquipItemAttrs();
					var equipImages = doc.GetEquipItemAssetBundlePathes().Map(eee => LoadDownloadedAssetAsTexture(eee));
					var equipQualitys = doc.GetEquipItemIconEntries().Map(eee => eee != null ? eee.ItemIconGrade : -1);
					CharaImages.GetCharaTextureForDungeonAssetBundlePath(0);
					var equippedItems = GetLocalDocuments().GetEquippedItemImageAssetBundlePathes().Map(eee => LoadDownloadedAssetAsTexture(eee));
					// Index 0 of the equipped-item images is used as the weapon and index 1 as the
					// shield, so that list needs at least two entries.
					MainChara.BaseTextures.WeaponImage = equippedItems[0] as Texture2D;
					MainChara.BaseTextures.ShieldImage = equippedItems[1] as Texture2D;
					var charTex = LoadDownloadedAssetAsTexture(CharaImages.GetCharaTextureForDungeonAssetBundlePath(doc.CurrentCharId)) as Texture2D;
					MainChara.BaseTextures.CharImage = charTex;
					MainChara.BaseTextures.SetTextureToMovingChara(MainChara);

					Texture faceTex = LoadDownloadedAssetAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(doc.CurrentCharId));
					StatusForEquips.SetFaceTexture(faceTex);

					StatusForEquips.SetEquipTextures(equipAttrs, equipImages, equipQualitys);

					StatusForEquips.SetLevel(GetLocalDocuments().CurrentLevel);
					StatusForCoinMahouseki.SetCoin(GetLocalDocuments().Gold);
					StatusForCoinMahouseki.SetStone(GetLocalDocuments().Mahouseki);

					// Passive skills change the maximum walking speed once, before play starts.
					CombatJudgement.MovingWorkspace passive = CombatJudgement.CheckMovingPassiveSkills(doc);
					MainChara.ModifyMaxWalkSpeed(passive.MovingModifier);

					SetEventQueue();
					// Tutorial sprites are hung under the UI root and bottom anchors and put on
					// the UI camera's layer. RemoveTutorialObjects later deactivates them.
					if (!IsMonsterTest && EventQueue.RequireTutorial)
					{
						workTutorialMaster = Resources.Load("Tutorial/TutorialMaster") as TutorialMaster;

						WorkTutorialMessage = (new GameObject("tutMessage", typeof(SsSprite))).GetComponent<SsSprite>();
						WorkTutorialGuide = (new GameObject("tutGuide", typeof(SsSprite))).GetComponent<SsSprite>();
						WorkTutorialMessage.SetParent(UIRoot.UIRoot);
						WorkTutorialGuide.SetParent(UIRoot.UIBottom);
						WorkTutorialMessage.SetLocalPosition(Vector3.zero);
						WorkTutorialGuide.SetLocalPosition(Vector3.zero);
						WorkTutorialMessage.gameObject.layer = UICamera.gameObject.layer;
						WorkTutorialGuide.gameObject.layer = UICamera.gameObject.layer;
					}

					// Setting Preload is what moves OnPlayerUpdate past the idle None state it
					// entered after MasterLoading.
					state.ReplaceTop(LocalState.Preload);

					if (!IsMonsterTest && doc.CurrentTryingDungeonId != 999)
					{
						StageNameTexture = LoadDownloadedAssetAsTexture(StageNameAssetBundlePath(doc.CurrentTryingDungeonId));
					}

					print("All Finished!");
				});
			}, () =>//サーバーに全データを取りに行く
			{
				GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), "EC104"); // テーブル取得失敗
			}
		);

        // These set initial UI visibility right away, independent of when loading finishes.
        StatusForEquips.MainSprite.SetPictAreaTemporary("bt_equip", 1456, 208);
		DungeonStageName.gameObject.SetActive(true);

		MainChara.PSHealingAnimation.SetGameObjectActive(false);
		HPTextInfo.SetRecoverButtohSpriteVisible(false);

		StatusForEquips.MainSprite.SetForceVisible("bt_parts", false);

		clearEffectFrame = 0;
		WindowPause.SetGameObjectActive(true);
		WindowPause.MainWindowSprite.SetGameObjectActive(true);

		StageNameTexture = null;

		DrawHPAfterFloorClear = false;
		isStageEnd = false;
	}

	/// <summary>
	/// Hides the pause, route and stage-name UI shown during awake and starts fully black; the
	/// fade-in starts in the UnloadPreloaded step.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();

		BCGoogleAds.HideBanner();

		Window04.SetGameObjectActive(false);

		WindowPause.SetGameObjectActive(false);
		WindowPause.MainWindowSprite.SetGameObjectActive(false);

		UIButtonForOpenRouteWindow.SetGameObjectActive(false);

		DungeonStageName.gameObject.SetActive(false);

		//ロード画面
		Fader.SetFullBlack();
	}

	/// <summary>
	/// Builds the floor's event queue from its wave entries, the reserved wave list and the
	/// reserved drop items, and reserves the floor's total experience on the game data.
	/// </summary>
	protected virtual void SetEventQueue()
	{
		int origIndex = doc.CurrentTryingFloorId;
		// Floor id 0 is treated as floor 1.
		if (origIndex == 0)
		{
			origIndex = 1; //for dev
		}

		int[] nextFloor = StageFloor.GetNextFloorIDs(origIndex);

		List<int> reserveWave = doc.GetReserveWaveInfo(origIndex);

		List<FloorWaves.WaveEventData> currentWaves = FloorWaves.GetFloorEventEntries(origIndex, reserveWave);

		// 経験値はここでセット
		int ex = doc.GetTotalExp(origIndex);
		var mgd = GetMainGameData();
		mgd.AddReservedExp(ex);

		int dungeonId = doc.CurrentTryingDungeonId;

		// The ResumeAtEnd key is read and cleared here, and its value is handed to the queue.
		if (CheckAndResetGameSessionStore(SessionKeyResumeAtEnd))
		{
			eventQueue = new StageEventQueue(currentWaves, nextFloor, doc.GetCurrentReservedDropItems(), true, dungeonId);
		}
		else
		{
			eventQueue = new StageEventQueue(currentWaves, nextFloor, doc.GetCurrentReservedDropItems(), false, dungeonId);
		}
	}

	/// <summary>
	/// Outside tutorial mode, treasures already collected in this session are rebuilt on the
	/// companion at their saved offsets.
	/// </summary>
	void preprocessMainGame()
	{
		if (!IsTutorialMode())
		{
            foreach(var tre in GetMainGameData().GetTreasures())
            {
                CreateTreasureOnOtomo(tre.TreasureBoxGradeId, tre.PositionOffsetX);
            }
		}

		// TimeWatch joins the frame loop only here; its Measure flag turns on when the fade-in
		// finishes.
		registerFrameAction(TimeWatch);
	}

	/// <summary>
	/// Sets the pause flag and pauses or resumes every sprite-owning object registered so far.
	/// </summary>
	public void SetAllSpritesToStop(bool b)
	{
		PauseSceneFlag = b;
		foreach (var v in cacheForPauseSprite)
		{
			v.SetAllSpritesToPause(b);
		}
	}
  
    /// <summary>
    /// Runs every frame and picks one path from the top state: idle, exclusive player, debug stop,
    /// paused, window input, the preload steps, or the full bucket loop.
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        LocalState currentState = state.Peek();

        if (currentState == LocalState.None) return;

        // MasterLoading lasts one update: the top becomes None and stays there until the load
        // callback sets Preload.
        if (currentState == LocalState.MasterLoading)
        {
            state.ReplaceTop(LocalState.None);
            return;
        }

		if (currentState == LocalState.ExclusiveLock)
		{
			// An empty player stack means the lock is stale; it is popped and the rest of the
			// update runs normally.
			if (exclusivePlayers.Count == 0)
			{
				state.Pop();
			}
			else
			{
				FrameAction sp = exclusivePlayers.Peek();
				sp.OnFrame();
				return;
			}
		}

		// While the debug GUI is up, the game does not advance at all, and innerFrame is not
		// counted.
		if (debugLayer.DebugGUIFlag)
		{ //デバッグフラグがたっているとここでクリアしておく
		  //こうやって処理をとめまくるしかないので結局DebugGUIは今のとこ全部UIコントローラの子供にしていく
			return;
		}

		innerFrame++;

		// Debug slow motion: with speedDen 3, only updates 3, 6, 9 and so on run the game. The
		// others stop sprites and process only UI touches, plus main-camera touches while Playing.
		if (debugLayer.speedDen > 1)
		{
			if (innerFrame % debugLayer.speedDen == 0)
			{
				//1フレームの時だけ回す
				this.SetAllSpritesToStop(false);
			}
			else
			{
				this.SetAllSpritesToStop(true);
				//停止しているフレーム
				//　直接、state => processでやる処理：

				LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", UICamera);

				var ss = state.Peek();
				switch (ss)
				{
					case LocalState.Playing:
						{
							LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
							break;
						}
				}

				// 処理させない
				return;
			}
		}

		// The paused branch handles skits, Window04 and the pause and retire windows, and then
		// returns so the unpaused switch below never runs.
		if (PauseSceneFlag)
		{
			switch (currentState)
			{
				case LocalState.PlayingEvent:
					{
						LocalSkitPlayer.OnFrame();

						if (InputExt.IfBackKeyProcess())
						{
							// Back during a skit goes to the skit's confirm window and the skit
							// object, then redraws the half-black overlay.
							EventSkitObject.ConfirmWindow.BackKeyProcess();
							EventSkitObject.BackKeyProcess();
							Fader.PlayHalfBlack(-200);
						}
					}
					break;

                case LocalState.PlayingWindow04:
                    {
						if (InputExt.IfBackKeyProcess())
						{
							Window04.BackKeyProcess();
							return;
						}

						InputExt.MouseProcessIfDown(UICamera, Window04.MouseProc);
                    }
                    break;

				default:
					{
						LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", UICamera);

						if (currentState == LocalState.Pausing)
						{
							if (InputExt.IfBackKeyProcess())
							{
								WindowPause.BackKeyProcess();
								return;
							}

							InputExt.MouseProcessIfDown(UICamera, WindowPause.MouseProc);
						}
						else if (currentState == LocalState.PromptRetire)
						{
							if (InputExt.IfBackKeyProcess())
							{
								Window03.BackKeyProcess();
								return;
							}

							InputExt.MouseProcessIfDown(UICamera, Window03.MouseProc);
						}

						// Only priority buckets 0 and 1 run while paused. Bucket 0 holds this
						// scene, so its OnFrame can still see EndPausing and resume.
						for (int i = 0; i < 2; i++)
						{
							if (allObjects.ContainsKey(i))
							{
								foreach (FrameAction obj in allObjects[i])
								{
									obj.OnFrame();
								}
							}
						}

						// Removals are applied before additions, and both happen only after
						// iteration, because changing a List inside its foreach throws.
						foreach (FrameAction obj in cacheForDelete)
						{
							unregisterFrameAction(obj);
						}
						cacheForDelete.Clear();

						foreach (FrameAction obj in cache)
						{
							registerFrameAction(obj);
						}
						cache.Clear();
					}
					break;
			}
			
			return;
		}

		switch (state.Peek())
        {
            case LocalState.WindowRouteDisplayed:
                if (InputExt.IfBackKeyProcess())
                {
                    WindowRoute.BackKeyProcess();
                    return;
                }

				InputExt.MouseProcessIfDown(UICamera, WindowRoute.MouseProc);
                break;

            case LocalState.WindowRecoverMeesageDisplayed:
                if (InputExt.IfBackKeyProcess())
                {
                    Window03.BackKeyProcess();
                    return;
                }

				InputExt.MouseProcessIfDown(UICamera, Window03.MouseProc);
	            break;

	        case LocalState.WindowMessageDisplayed:
                if (InputExt.IfBackKeyProcess())
                {
					Window03.BackKeyProcess();
                    return;
                }

				InputExt.MouseProcessIfDown(UICamera, Window03.MouseProc);
                break;

            // One-time step: loads the background and special-attack assets, fills the object
            // pools, and sets max HP from the active status and live HP from the character's
            // current HP.
            case LocalState.Preload:
                preloadStageBG();

                preloadPooledObjects();
				state.ReplaceTop(LocalState.UnloadPreloaded);
				var st = CharactorMaster.GetActiveStatus(
					doc,
					doc.CurrentCharId, doc.CurrentLevel);

				MainChara.MaxHP = st.TotalMaxHP;
				MainChara.LiveHP = doc.GetCurrentChara().CurrentHP;

				break;
			// The objects preloaded in the previous update are released now, so each pooled type
			// was instantiated once. FadeIn is set right after the fade starts, and the fade's
			// callback replaces it with Playing and turns on the stage timer.
			case LocalState.UnloadPreloaded:
				unloadPreloadedObjects();

                preprocessMainGame();

                Fader.PlayFadeIn(() =>
				{
					TimeWatch.Measure = true;
					state.ReplaceTop(LocalState.Playing);
				});
				state.ReplaceTop(LocalState.FadeIn);
				break;
			default:
				// Buckets 0 to 7 run in order. After each bucket the loop stops if the scene got
				// paused or an event started, so lower-priority objects skip that frame.
				for (int i = 0; i < 8; i++)
				{
					if (allObjects.ContainsKey(i))
					{
						foreach (FrameAction obj in allObjects[i])
						{
							//他のframeactionをstopしている可能性もある.
							obj.OnFrame();
						}
					}

					if (PauseSceneFlag)
					{
						break;
					}

					if (state.Peek() == LocalState.PlayingEvent)
					{
						break;
					}
				}

				foreach (FrameAction obj in cacheForDelete)
				{
					unregisterFrameAction(obj);
				}
				cacheForDelete.Clear();

				foreach (FrameAction obj in cache)
				{
					registerFrameAction(obj);
				}
				cache.Clear();
				break;
		}
	}

	/// <summary>
	/// Counts OnFrame calls; CreateGuardEffect compares it with finalFrame to throttle guard
	/// effects.
	/// </summary>
	int f = 0;

	/// <summary>
	/// Called from priority bucket 0. It advances the stage player, resumes after EndPausing, and
	/// handles touches, the pause button and per-state work.
	/// </summary>
	public void OnFrame()
	{
		//主にここでカメラやボードの移動を制御する
		f++;

		// PlayStage runs before the pause check, so the stage player is advanced on every call,
		// paused or not.
		if (!IsMonsterTest)
		{
			player.PlayStage();
		}

		if (PauseSceneFlag)
		{
			// EndPausing is the only way out of the paused early return: sprites restart and the
			// entry is popped, which uncovers the state that was paused.
			if (state.Peek() == LocalState.EndPausing)
			{
				this.SetAllSpritesToStop(false);
				state.Pop();
			}
			else
			{
				return;
			}
		}

		LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", UICamera);
        
        // The equipment button doubles as the pause button and is honoured only when CanPause is
        // true.
        if (InputExt.MouseProcessIfDown(UICamera, StatusForEquips.MainSprite.CheckProcForPart("bt_equip")) && CanPause)
        {
            procOnPause();
        }

        // The camera stays fixed until the character reaches x = -120 and then follows relative to
        // it.
        if (MainChara.transform.position.x >= -120.0f)
        {
            MainCamera.SetCameraRelative();
        }

        switch (state.Peek())
        {
            case LocalState.FadeIn:
                break;

			case LocalState.WaitingGameOver:
				break;

            case LocalState.GameOver:
                LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);

                break;

            // On Playing, the back key pauses when allowed. Main-camera touches are processed only
            // when pausing is allowed or in tutorial mode.
            case LocalState.Playing:
				if (InputExt.IfBackKeyProcess())
				{
					// for Android
					if (CanPause)
					{
						procOnPause();
						break;
					}
				}
				if (CanPause || IsTutorialMode())
				{
					LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
				}
                break;

            // During the clear effect the gauge is redrawn, and clearEffectFrame accumulates the
            // duration used in the rest-time calculation.
            case LocalState.FloorClearedProcessing:
                processRedrawHPGauge();

                clearEffectFrame++;

                break;

            // Floor-cleared menu with three choices: go to the next floor, return with rewards, or
            // recover HP. The recover button shows only when current HP is below the maximum from
            // the active status.
            case LocalState.FloorCleared:
                processRedrawHPGauge();
				var st = CharactorMaster.GetActiveStatus(
					doc,
					doc.CurrentCharId, doc.CurrentLevel);

				HPGaugeComponent.SetRecoverButtonActive(doc.CurrentChara.CurrentHP, st.TotalMaxHP, true, HPTextInfo.RecoverButtonSprite.gameObject);
				
				if (InputExt.MouseProcessIfDown(UICamera, UIButtonForOpenRouteWindow.CheckProcForPart("bt_next")))
				{
					// The top becomes None while the button blinks, so no second press is handled
					// before the route window opens.
					state.ReplaceTop(LocalState.None);

					LssProc.BlinkSprite(UIButtonForOpenRouteWindow, this, "bt_next", false,
						() =>
						{
							AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			                WindowRoute.SetActiveAndStart(doc.CurrentTryingStageId, doc.WorkCurrentTryingFloorIdForRoute, () =>
                            {
                                // On floor 23, when the server flag is not yet set, the flag is
                                // requested and skit920 plays before the route window. The
                                // request's results are not waited for.
                                if (doc.CurrentTryingFloorId == 23 && !BCConnectFlow.CheckServerFlag(doc, TitleScene.WindowRouteFlag))
                                {
                                    BCConnectFlow.AddServerFlag(this, doc, TitleScene.WindowRouteFlag, (bo, he) => { }, (err) => { });

                                    // スキットシーケンス
                                    CreateSkitEventImmediate("skit920", () =>
                                    {
                                        Fader.PushPlayHalfBlack(-50);
                                        state.ReplaceTop(LocalState.WindowRouteDisplayed);
                                    });
                                }
                                else
                                {
                                    Fader.PushPlayHalfBlack(-50);
                                    state.ReplaceTop(LocalState.WindowRouteDisplayed);
                                }
                            });
						});
				}
				else if (InputExt.MouseProcessIfDown(UICamera, UIButtonForOpenRouteWindow.CheckProcForPart("bt_return")) || InputExt.IfBackKeyProcess())
				{
					//報酬を受け取るなら
					state.Push(LocalState.None);
					// Return pushes None over FloorCleared, and the confirmation later pushes
					// WindowMessageDisplayed, which is why cancelling pops twice.
					LssProc.BlinkSprite(UIButtonForOpenRouteWindow, this, "bt_return", false,
						() =>
						{
							AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
							Window03.OnCanceled = () =>
							{
								state.Pop();
								state.Pop();

								Fader.PopPlayHalfBlack();
								Fader.SetGameObjectActive(false);
							};

							// Confirming marks the run as cleared, stores the clear result,
							// fetches server time, recomputes HP from rest time, and sends the
							// dungeon result to the server.
							Window03.OnSubmitted = () =>
							{
								// 報酬受け取り
								PersistentSingleton.BgmComponent.SimpleFadeOut();
								MainGameData gdat = GetMainGameData();
								gdat.ClearSuccessFlag = true;
								gdat.ChuukeiKikanFlag = true;
								gdat.GrowForResult = null; // nullCheckするつもりがない
								gdat.StoreClearResult();

								HSDCharaEntry ce = GetLocalDocuments().GetCurrentChara();
								// ここで次のとき使いたいので
								HCObjectsExchange hce = new HCObjectsExchange();
								// Uses the same server-time correction and capped rest-time rule
								// as route selection, but without subtracting the clear effect's
								// duration.
								hce.GetTime(this, unixepoch => {
									if (unixepoch < 0) {
										GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), "EC100");
										return;
									}

									long tmp = gdat.LastFloorEnteredServerTime;
									gdat.ServerUnixEpochTime = unixepoch;
									gdat.LastFloorEnteredServerTime = unixepoch;
									int dif = UnixEpochTimeLogic.CalcDiffSec(System.DateTime.UtcNow, (int)unixepoch);
									dif = Mathf.Abs(dif) > 30 ? dif : 0;
									gdat.CorrectionSec = dif;

									// サーバーサイド時刻で更新してから現在値更新.
									long get_tmp = gdat.LastFloorEnteredServerTime;
									String arrived_str = PlayerPrefs.GetString(BCPPKeys.RestPointArrived, "0");
									long lalt = 0; long.TryParse(arrived_str, out lalt);
									long lal = get_tmp - lalt;
									if (lal <= 0)
									{
										lal = 0;
									}
									else
									{
										long current = get_tmp - tmp;
										lal = current >= lal ? lal : current;
									}

									int livehp_for_request = !gdat.MoveFromTitleToChukei ? (int)MainChara.LiveHP : (int)gdat.MoveFromTitleToChukeiHP; // ここ影響が大きいので修正厳禁
									DebugScene.HPCalcByServerTime(gdat, livehp_for_request, lal); // clearはclear中だから上乗せしない

									// 端数を出さないように変更
									MainChara.LiveHP = ce.CurrentHP;
									ce.LiveHPPerCent = MainChara.LiveHPRatio * 100.0f;
									ce.SetCurrentRatio(doc, GetMainGameData());

									gdat.MoveFromTitleToChukei = false;

									HCObjectsExchange her = new HCObjectsExchange();
									// Sends the cleared floor, server ids, stage, HP percentage
									// and beat counts. The i-th created equipment model in the
									// reply is matched with the i-th id in info.ri, so both arrays
									// must line up.
									her.ApplyDungeonResult(this, gdat.SessionStoredClearedFloorId, gdat.ServerIds, doc.CurrentTryingStageId, ce.LiveHPPerCent, 0, 0, 0, null, gdat.SessionBeatCount, (dat, hed) =>
									{
										// Paused session data is deleted only after the server
										// accepts the result; a failure goes to the error scene
										// with sub code 3.
										PauseData.DeletePausedData();

										dat.GetUpdateModels().GetBCUserCharEntries().ForEach(ee => { doc.ReadCharInfo(ee); });

										JsonData ca = dat["create_models"];

										var ids = dat["info"]["ri"].GetIntArray();

										for (int i = 0; i < ca.Count; ++i)
										{
											var s = doc.ReadEquipInfo(ca[i]);
											gdat.ApplyTempInfo(s, ids[i]);
											var ee = gdat.NewItemsValues.Find(en => en.ServerItemIndex == ids[i]);

											if (ee != null)
											{
												ee.SetSkills(s.ActiveAttrs, s.PassiveSkills);
												ee.SetValues(s.MainValue, s.SubValue);
											}
										}

										BCGameLogic.ProcessNewGetFlag(gdat, doc);
										doc.ReadUserStockInfo(dat.GetUpdateModels().GetBCUserStockEntry());
										dat.GetUpdateModels().GetBCUserCharEntries().ForEach(ee => { doc.ReadCharInfo(ee); });
										doc.ApplyWorkValues();

										WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneDungeonResultName, gdat.NewItemAssetBundlePathes);
									},
									(err) => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), err); });
								});
							};

							Fader.PushPlayHalfBlack(-60.0f);
							Window03.SetActiveAndStart("戦利品を獲得して\nダンジョンから出ますか？\n\n※経験値は得られず、\nクエストの進行状況は\nプレイ前の状態に戻ります。", () => { });
							state.Push(LocalState.WindowMessageDisplayed);
						}
						);
				}
				else if(InputExt.MouseProcessIfDown(UICamera, HPTextInfo.RecoverButtonSprite.CheckPointForInput) && HPTextInfo.RecoverButtonSprite.IsGameObjectActive())
				{
					// The recover button is handled only while it is active. The top becomes None
					// during the blink, and HealWindow's start callback then sets RecoverMethod.
					LssProc.BlinkSpritesForUI(HPTextInfo.RecoverButtonSprite, this, HPTextInfo.BigRecBtnUIPartsName, () =>
					{
						state.ReplaceTop(LocalState.None);

						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

						Fader.PlayHalfBlack(-100);
						CharactorMaster.CharStatusEntry cm =
							CharactorMaster.GetActiveStatus(doc, doc.CurrentCharId, doc.CurrentLevel);

						var mgd = GetMainGameData();

						HealWindow.OnCanceled = () =>
						{
							Fader.SetGameObjectActive(false);
							state.ReplaceTop(LocalState.FloorCleared);
						};

						// Watching an ad leads to the server's movie-recovery call; on success HP
						// is filled, the ad count decremented, and a new session saved with the
						// corrected current time.
						HealWindow.OnMovieAd = () =>
						{
							state.ReplaceTop(LocalState.None);

							UnityAdsManager.ThisInstance.ShowAdOnRecover(cb =>
							{
								HCObjectsExchange hce = new HCObjectsExchange();
								hce.UseMovie(this, doc.GetCurrentChara().CharObjId, (bdat, hed) =>
								{
									UA.CustomForFlag("Recover", "Stage", "Movie");
									doc.RecoverCurrentCharHPFull(GetMainGameData());

									doc.ReadCharListInfo(bdat.GetUpdateModels().GetBCUserCharEntries());
									doc.DecrAdMovieCount();

									HPTextInfo.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cm.TotalMaxHP);
									MainChara.RecoverHPFull();

									// リセット
									SessionState ses = mgd.CreateCurrentSessionData(
										doc, (int)MainChara.LiveHP,
										UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec);
									PauseData.SaveSessionData(ses);

									MainChara.PSHealingAnimation.SetGameObjectActive(true);
									MainChara.PSHealingAnimation.Play();
									AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);

									HPTextInfo.SetRecoverButtohSpriteVisible(false);
									Fader.SetGameObjectActive(false);

									state.ReplaceTop(LocalState.FloorCleared);
								}, (err) => {GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(5), err);});
							});
						};

						HealWindow.OnUsePotion = () =>
						{
							Win01.OnCanceled = () =>
							{
								Fader.SetGameObjectActive(false);
								state.Push(LocalState.FloorCleared);
							};
							// Recovery sources are offered in a fixed order: free potions, then a
							// time-limited recovery item, then consumable slot 0, then 100 mana
							// stones. With fewer than 100 stones the shop prompt is shown instead.
							if (doc.FreePotionRemain > 0)
							{
								Win01.OnSubmitted = () =>
								{
									state.ReplaceTop(LocalState.None);

									HCObjectsExchange hce = new HCObjectsExchange();
									hce.UseFreeRecover(this, GetLocalDocuments().GetCurrentChara().CharObjId, (bo, he) =>
									{
										UA.CustomForFlag("Recover", "Stage", "Free");
										doc.FreePotionRemain--;
										doc.ReadCharListInfo(BCJsonDataExt.GetUpdateModels(bo).GetBCUserCharEntries());

										doc.RecoverCurrentCharHPFull(GetMainGameData());

										HPTextInfo.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cm.TotalMaxHP);
										MainChara.RecoverHPFull();

										// リセット
										SessionState ses = mgd.CreateCurrentSessionData(
											doc, (int)MainChara.LiveHP,
											UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec);
										PauseData.SaveSessionData(ses);

										MainChara.PSHealingAnimation.SetGameObjectActive(true);
										MainChara.PSHealingAnimation.Play();
										AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);

										HPTextInfo.SetRecoverButtohSpriteVisible(false);
										Fader.SetGameObjectActive(false);

										PauseData.SaveSessionDataForFullLife(GetMainGameData(), GetLocalDocuments());

										state.ReplaceTop(LocalState.FloorCleared);
									}, (err) => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(6), err); });
								};

								// The prompt shows the number of free potions left before this
								// use.
								Win01.SetActiveAndStart(String.Format("無料回復薬を使用して\nHPを回復しますか？\n（あと{0}回）", doc.FreePotionRemain), () => { });
							}
							else if (doc.ExistKigenAriKaihuku())
							{
								Win01.OnSubmitted = () =>
								{
									state.ReplaceTop(LocalState.None);

									var kaiid = doc.GetKigenAriKaihukuId();
									HCObjectsExchange hce = new HCObjectsExchange();
									hce.UseLimiedRecoverItem(this, kaiid, GetLocalDocuments().GetCurrentChara().CharObjId, (bo, he) =>
									{
										UA.CustomForFlag("Recover", "Stage", "Item");
										doc.UseKigenAriKaihuku(kaiid);
										doc.ReadCharListInfo(BCJsonDataExt.GetUpdateModels(bo).GetBCUserCharEntries());

										doc.RecoverCurrentCharHPFull(GetMainGameData());

										HPTextInfo.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cm.TotalMaxHP);
										MainChara.RecoverHPFull();

										// リセット
										SessionState ses = mgd.CreateCurrentSessionData(
											doc, (int)MainChara.LiveHP,
											UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec);
										PauseData.SaveSessionData(ses);

										MainChara.PSHealingAnimation.SetGameObjectActive(true);
										MainChara.PSHealingAnimation.Play();
										AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);

										HPTextInfo.SetRecoverButtohSpriteVisible(false);
										Fader.SetGameObjectActive(false);

										PauseData.SaveSessionDataForFullLife(GetMainGameData(), GetLocalDocuments());

										state.ReplaceTop(LocalState.FloorCleared);
									}, (err) => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(7), err); });
								};

								Win01.SetActiveAndStart("回復薬を使用してHPを回復しますか？", () => { });
							}
							else if (doc.Consumables[0] > 0)
							{
								Win01.OnSubmitted = () =>
								{
									state.ReplaceTop(LocalState.None);

									// Slot 0 is decremented when the player confirms, before the
									// server call returns.
									doc.Consumables[0]--;
									HCObjectsExchange hce = new HCObjectsExchange();
									hce.UseConsumable(this, 0, GetLocalDocuments().GetCurrentChara().CharObjId, (bo, he) =>
									{

										doc.RecoverCurrentCharHPFull(GetMainGameData());

										HPTextInfo.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cm.TotalMaxHP);
										MainChara.RecoverHPFull();

										// リセット
										SessionState ses = mgd.CreateCurrentSessionData(
											doc, (int)MainChara.LiveHP,
											UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec);
										PauseData.SaveSessionData(ses);

										MainChara.PSHealingAnimation.SetGameObjectActive(true);
										MainChara.PSHealingAnimation.Play();
										AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);

										HPTextInfo.SetRecoverButtohSpriteVisible(false);
										Fader.SetGameObjectActive(false);

										PauseData.SaveSessionDataForFullLife(GetMainGameData(), GetLocalDocuments());

										state.ReplaceTop(LocalState.FloorCleared);
									}, (err) => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(8), err); });
								};

								Win01.SetActiveAndStart("回復薬を使用してHPを回復しますか？", () => { });
							}
							else
							{
								Win01.OnSubmitted = () =>
								{
									state.ReplaceTop(LocalState.None);

									// Stone count is checked only when the player confirms, so a
									// balance below 100 leads to the shop prompt.
									if (doc.Mahouseki >= 100)
									{
										HCObjectsExchange hce = new HCObjectsExchange();
										hce.UseManaStoneForRecover(this, GetLocalDocuments().GetCurrentChara().CharObjId, (bo, he) =>
										{
											UA.CustomForFlag("Recover", "Stage", "ManaStone");
											doc.ConsumeMahouseki(100);
											doc.ReadCharListInfo(BCJsonDataExt.GetUpdateModels(bo).GetBCUserCharEntries());

											doc.RecoverCurrentCharHPFull(GetMainGameData());

											HPTextInfo.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cm.TotalMaxHP);
											MainChara.RecoverHPFull();

											// リセット
											SessionState ses = mgd.CreateCurrentSessionData(
												doc, (int)MainChara.LiveHP,
												UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - mgd.CorrectionSec);
											PauseData.SaveSessionData(ses);

											MainChara.PSHealingAnimation.SetGameObjectActive(true);
											MainChara.PSHealingAnimation.Play();
											CaravanScene.SetUICoinAndStoneAfterSomeAction(StatusForCoinMahouseki, this);
											AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);

											HPTextInfo.SetRecoverButtohSpriteVisible(false);
											Fader.SetGameObjectActive(false);

											PauseData.SaveSessionDataForFullLife(GetMainGameData(), GetLocalDocuments());

											state.ReplaceTop(LocalState.FloorCleared);
										}, (err) => { GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(9), err); });
									}
									else
									{
										SetMoveShopState();
									}
								};

								Win01.SetActiveAndStart("100マナストーンを使用して\nHPを回復しますか？", () => { });
							}

							// ConfirmRecover is pushed so back-key and tap input reach Win01 while
							// the chosen recovery is being confirmed.
							state.Push(LocalState.ConfirmRecover);
						};

						// The free-recovery label comes from the localized caravan string table,
						// and the ad option depends on CanPlayMovie.
						HealWindow.SetActiveAndStart(LocalizedResourceLoader.LoadStringAsCSVKVTable("AppUI/String/caravan", Application.systemLanguage)["recover_free"]
							, () => {
                                state.ReplaceTop(LocalState.RecoverMethod);
							}, UnityAdsManager.CanPlayMovie(doc));
					});
				}

				break;

            case LocalState.RecoverMethod:
                if (InputExt.IfBackKeyProcess())
                {
                    HealWindow.BackKeyProcess();
                    break;
                }
	            InputExt.MouseProcessIfDown(UICamera, HealWindow.MouseProc);
                break;

            case LocalState.ConfirmRecover:
                if (InputExt.IfBackKeyProcess())
                {
                    Win01.BackKeyProcess();
                    break;
                }

	            InputExt.MouseProcessIfDown(UICamera, Win01.MouseProc);
                break;
            case LocalState.ConfirmMoveShop:
                if (InputExt.IfBackKeyProcess())
                {
                    Win01.BackKeyProcess();
                    break;
                }

	            InputExt.MouseProcessIfDown(UICamera, Win01.MouseProc);
                break;

			case LocalState.StageCleared:
				break;
			// While waiting for the result upload, each frame checks the dungeon timeout timer.
			case LocalState.WaitingSendResultToServer:
				WaitingSendResultToServer();
				break;
        }
    }

    /// <summary>
    /// Pausing is refused in tutorials, after game over, while any recovery or shop confirmation is
    /// open, and once the stage has ended.
    /// </summary>
    protected bool CanPause
    {
		get { return !IsTutorialMode() && state.Peek() != LocalState.GameOver && 
			state.Peek() != LocalState.WaitingGameOver 
			&& state.Peek() != LocalState.RecoverMethod && state.Peek() != LocalState.ConfirmRecover && state.Peek() != LocalState.ConfirmMoveShop
			&& isStageEnd == false; }
    }

    /// <summary>
    /// Pushes Pausing, stops sprites and particles, and darkens the screen. After the equipment
    /// button blinks, it opens the pause window with the quest texts, rewards, beat progress,
    /// retire permission and the treasures collected so far.
    /// </summary>
    void procOnPause()
    {
        SetPausing();

        Fader.PushPlayHalfBlack(-40.0f);

        setParticlePause(true);

        LssProc.BlinkSprite(StatusForEquips.MainSprite, this, "bt_equip", true,
            () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                WindowPause.SetActiveAndStart(QuestMaster.GetQuestDescriptions(doc.CurrentTryingDungeonId),
                        QuestMaster.GetQuestRewards(doc.CurrentTryingDungeonId),
                        QuestMaster.ProgressQuestBeatCount(doc.CurrentTryingDungeonId, doc), !lockMenuRetire, this);
            });

        var mtreasures = GetMainGameData().GetTreasuresData();

        WindowPause.SetTreasure(mtreasures);
    }

    /// <summary>
    /// Top becomes None while Win01 is reused for the shop prompt. Its start callback sets
    /// ConfirmMoveShop, and submit flags MoveShopFromDungeon before loading the shop.
    /// </summary>
    void SetMoveShopState()
    {
        state.ReplaceTop(LocalState.None);

        Win01.OnSubmitted = () =>
        {
            var mgd = GetMainGameData();
            mgd.MoveShopFromDungeon = true;
            WaitingScene.LoadWaitSceneForShopMoney();
        };

        Win01.OnCanceled = () =>
        {
            Fader.SetGameObjectActive(false);
            state.ReplaceTop(LocalState.FloorCleared);
        };

        Win01.SetActiveAndStart("マナストーンが不足しています。\nショップへ行きますか？", () =>
        {
            state.ReplaceTop(LocalState.ConfirmMoveShop);
        });
    }

    /// <summary>
    /// A press on the next-stage object doubles the character's speed and reloads the dungeon scene
    /// after fade-out; the menu-button branch does nothing.
    /// </summary>
    public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button)
    {
        base.OnTouched(source, tpe, button);
        if (source == this.MenuButtonForInputCheck)
        {

            if (tpe == TouchProcessEvent.Down)
            {
            }
        }
        else if (source == this.NextStageObject)
        {
            if (tpe == TouchProcessEvent.Down)
            {
                MainChara.Speed = 2.0f;
                Fader.PlayFadeOut(() => { LocalScene.LoadLevel(ScenesDefinition.SceneDungeonName); });
            }
        }
    }

    /// <summary>
    /// Main-camera touch handler. In Playing, Down, Press and Up drive the character and the
    /// special-attack focus; in GameOver, a press leaves for the result scene.
    /// </summary>
    public void GamePlayTouchProc(TouchProcessEvent tpe, int button, Vector2 pos)
    {
        if (state.Peek() == LocalState.Playing)
        {
			if (tpe == TouchProcessEvent.Down)
			{
				// With the guard lock set, each touch phase is ignored entirely, including
				// releases.
				if (lockGuardInputFlag)
				{
					return;
				}
				MainChara.UISetInputFrame();
				MainChara.UISetPushing(true); //centerの位置でタッチがおきたかどうか
				if (!lockSAFlag)
				{
					MainChara.UIFeedbackUIFocus(UIForSpecialAttack.SetFocusCheck(pos));
				}
			}
			else if (tpe == TouchProcessEvent.Press)
			{
				if (lockGuardInputFlag)
				{
					return;
				}
				MainChara.UIPushFrame(true);
				if (!lockSAFlag)
				{
					MainChara.UIFeedbackUIFocus(UIForSpecialAttack.SetFocusCheck(pos));
				}
			}
			else if (tpe == TouchProcessEvent.Up)
			{
				if (lockGuardInputFlag)
				{
					return;
				}
				if (!lockSAFlag)
				{
					MainChara.UIReleasePushingPower(true);
				}
				else
				{
					// With the SA lock on, a release first cancels any pending finishing blow and
					// then releases the push as usual.
					MainChara.UICancelWillFinishBlow();
					MainChara.UIReleasePushingPower(true);
				}
			}
        }
        else if (state.Peek() == LocalState.GameOver)
        {
            if (tpe == TouchProcessEvent.Down)
            {
                // A monster test loads the title scene right away; the fade-out below is still
                // started.
                if (IsMonsterTest)
                {
                    LocalScene.LoadLevel(ScenesDefinition.SceneTitleName);
                }

                Fader.PlayFadeOut(() =>
				{
					// Game over stores the HP ratio and a failed result and sets the retire flag
					// before the result scene loads.
					state.ReplaceTop(LocalState.None);

					HSDCharaEntry ce = doc.CurrentChara;
					ce.LiveHPPerCent = MainChara.LiveHPRatio * 100.0f;
					ce.SetCurrentRatio(doc, GetMainGameData());

					var gdat = GetMainGameData();
					gdat.ClearSuccessFlag = false;
					SetGameSessionStore("GameRetire", true);
					gdat.StoreFailedResult();

					LocalScene.LoadLevel(ScenesDefinition.SceneDungeonResultName);
				});
            }
        }
    }

    public void DisableGameMainTouch()
    {
        GameMainTouchField.enabled = false;
    }

    /// <summary>
    /// Direct registration into the bucket named by Priority, creating the bucket on first use.
    /// Null is ignored. It must not run while a bucket is being iterated, which is why in-frame
    /// code uses the cache instead.
    /// </summary>
    void registerFrameAction(FrameAction fa)
    {
        if (fa == null)
        {
            return;
        }

        if (!this.allObjects.ContainsKey(fa.Priority))
        {
            this.allObjects[fa.Priority] = new List<FrameAction>();
        }
        this.allObjects[fa.Priority].Add(fa);
    }

    /// <summary>
    /// A priority with no bucket is ignored; otherwise the first matching entry is removed.
    /// </summary>
    void unregisterFrameAction(FrameAction fa)
    {
        if (!this.allObjects.ContainsKey(fa.Priority))
        {
            return;
        }

        this.allObjects[fa.Priority].Remove(fa);
    }

    /// <summary>
    /// Queues an object to join allObjects after the current update's loops. Sprite-owning objects
    /// join the pause list at once so a pause issued this frame also covers them.
    /// </summary>
    public void RegisterFrameActionInFrame(FrameAction fa)
    {
        cache.Add(fa);
		WithSsSprites wssp = fa as WithSsSprites;
		if (wssp != null)
		{
			cacheForPauseSprite.Add(wssp);
		}
    }

	/// <summary>
	/// Gives an event this scene as owner only if it has none yet.
	/// </summary>
	public void RegisterEventInFrame(EventObject e)
	{
		if (e.theStage == null)
		{
			e.theStage = this;
		}

		RegisterFrameActionInFrame(e);
	}

    public void UnregisterActionInFrame(FrameAction fa)
    {
        cacheForDelete.Add(fa);
		WithSsSprites wssp = fa as WithSsSprites;
		if (wssp != null)
		{
			cacheForPauseSprite.Remove(wssp);
		}
    }

    /// <summary>
    /// Characters are queued like other frame actions and also join the pause list.
    /// </summary>
    public void RegisterChara(MovingChara es)
    {
        RegisterFrameActionInFrame(es);

		WithSsSprites wssp = es as WithSsSprites;
		if (wssp != null)
		{
			cacheForPauseSprite.Add(wssp);
		}
    }

    public void UnegisterChara(MovingChara es)
    {
        UnregisterActionInFrame(es);

		WithSsSprites wssp = es as WithSsSprites;
		if (wssp != null)
		{
			cacheForPauseSprite.Remove(wssp);
		}
    }

    /// <summary>
    /// Raised by RegisterEnemy and IncrLiveEnemyCount, lowered by an enemy's remove hook and
    /// DecrLiveEnemyCount; AreAllEnemyBeated tests it for zero.
    /// </summary>
    private int liveEnemyCount = 0;

    public void IncrLiveEnemyCount()
    {
        liveEnemyCount += 1;
    }

    public void DecrLiveEnemyCount()
    {
        liveEnemyCount -= 1;
    }

    public bool AreAllEnemyBeated()
    {
        return liveEnemyCount == 0;
    }

    /// <summary>
    /// A wave counts as cleared only when no live enemies remain and no skit holds an end-stop
    /// lock.
    /// </summary>
    public bool IsWaveCleared()
    {
        return AreAllEnemyBeated() && !endStopFlags.IsLocked();
    }

    /// <summary>
    /// Enemies registered as buff providers; CheckBuff reads them and UnregisterEnemy removes them.
    /// </summary>
    List<EnemyScript> buffEnemyList = new List<EnemyScript>();

    private List<EnemyScript> enemies;

    private List<StaticObjectScript> statics;

    private List<BulletBaseScript> arrows;

    private Dictionary<int, List<FrameAction>> allObjects;

    private List<FrameAction> cache;

    private List<FrameAction> cacheForDelete;

	private List<WithSsSprites> cacheForPauseSprite;

    private Dictionary<StuffType, int> StuffToCacheID;

    public System.Action<EnemyScript> OnEnemyDead = (e) => { };

    private EnemyTerritory enemyTerritory;

    private List<LocalMonoPooled> preload;

    private StagePlayer player;

    private int finalFrame = 0;

    private bool isStageEnd = false;

    /// <summary>
    /// Returns false while either buff ratio is exactly 1.0, or when the enemy is already in the
    /// provider list.
    /// </summary>
    public bool CheckBufferProvider(EnemyScript enemyScript)
    {
        if (BuffAtkRatio == 1.0f)
        {
            return false;
        }

        if (BuffDefRatio == 1.0f)
        {
            return false;
        }

        if (buffEnemyList.Contains(enemyScript))
        {
            return false;
        }


            return true;
    }

    //バフ計算.
    public float BuffAtkRatio
    {
        get;
        set;
    }
    public float BuffDefRatio
    {
        get;
        set;
    }

    /// <summary>
    /// Recomputed from scratch each call. Each provider with buff data that is on screen overwrites
    /// both ratios, so the latest in the list wins; e.g. Item1 = 20 gives BuffAtkRatio 0.8.
    /// </summary>
    public void CheckBuff()
    {
        BuffAtkRatio = 1.0f;
        BuffDefRatio = 1.0f;

        for (int i = 0; i < buffEnemyList.Count; i++)
        {
            EnemyScript enemy = buffEnemyList[i];

            if (enemy.RefData == null) { continue; }
            if (enemy.RefData.WorkBuff == null) { continue; }
            if (!enemy.IsInScreen()) { continue; }
            // 攻撃バフ
            BuffAtkRatio = 1.0f - (enemy.RefData.WorkBuff.Item1 / 100.0f);

            // 防御バフ
            BuffDefRatio = 1.0f - (enemy.RefData.WorkBuff.Item2 / 100.0f);
        }

    }


    /// <summary>
    /// Counts the enemy as live, lists it, queues it for the frame loop, and installs hooks.
    /// Removal lowers the live count and fires OnEnemyDead; a kill by the character records the
    /// monster in the session and per-character beat counts.
    /// </summary>
    public void RegisterEnemy(EnemyScript es)
    {
        liveEnemyCount += 1;

        enemies.Add(es);

        this.RegisterFrameActionInFrame(es);

        es.OnEnemyRemoveHook = (e) =>
        {
            liveEnemyCount -= 1;

            this.OnEnemyDead(e);
        };

        es.OnEnemyBeatedByChar = (e) =>
        {
            var db = GetLocalDocuments();
            var gd = GetMainGameData();
            int monsterId = e.RefData.GetMasterData().MonsterId;
            gd.AddBeatCountInSession(monsterId);
            db.AddWorkBeatCountByChar(db.CurrentCharId, monsterId);
            if (e.IsBossFlag)
            {
                // Boss kills also trigger the mini-dialogue's boss-beaten lines.
                SerifProc.OnBeatBoss();
            }
        };

        if (es.IsBuffProvider)
        {
            buffEnemyList.Add(es);
        }
    }

    public void RegisterStaticObject(StaticObjectScript s)
    {
        statics.Add(s);

        this.RegisterFrameActionInFrame(s);
    }

    /// <summary>
    /// Removes the enemy from lists and the loop but leaves liveEnemyCount alone, which only the
    /// remove hook lowers.
    /// </summary>
    public void UnregisterEnemy(EnemyScript es)
    {
        enemies.Remove(es);

        this.UnregisterActionInFrame(es);

        if (es.IsBuffProvider)
        {
            buffEnemyList.Remove(es);
        }
    }

    public void UnregisterStaticObject(StaticObjectScript s)
    {
        statics.Remove(s);

        this.UnregisterActionInFrame(s);
    }

    public int EnemyCount
    {
        get
        {
            return this.enemies.Count;
        }
    }

    /// <summary>
    /// Based on the enemy list, so it turns true only after UnregisterEnemy, unlike
    /// AreAllEnemyBeated, which uses the live counter.
    /// </summary>
    public bool AreEnemiesCleared
    {
        get
        {
            return this.enemies.Count == 0;
        }
    }

    public void ForEachEnemies(System.Action<EnemyScript> act)
    {
        this.enemies.ForEach(act);
    }

    /// <summary>
    /// Stops at the first enemy for which the callback returns false.
    /// </summary>
    public void ForEachEnemies(Func<EnemyScript, bool> act)
    {
        foreach (var v in this.enemies)
        {
            if (!act(v))
            {
                return;
            }
        }
    }

    public void ForEachStaticObjects(System.Action<StaticObjectScript> act)
    {
        this.statics.ForEach(act);
    }

    public void UnregisterBullet(BulletBaseScript woodArrowScript)
    {
        this.arrows.Remove(woodArrowScript);

        this.UnregisterActionInFrame(woodArrowScript);
    }

    public void ForEachBullets(System.Action<BulletBaseScript> act)
    {
        this.arrows.ForEach(act);
    }

    /// <summary>
    /// Stops at the first bullet for which the callback returns false.
    /// </summary>
    public void ForEachBullets(Func<BulletBaseScript,bool> act)
    {
        foreach (var v in this.arrows)
        {
            if (!act(v))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Parks a preloaded instance far away on z so it is out of view during its one update of
    /// existence.
    /// </summary>
    void toInf(LocalMono o)
    {
        Vector3 v = new Vector3(0.0f, 0.0f, 100000.0f);
        o.transform.position = v;
    }

    /// <summary>
    /// Loads the floor background outside monster tests. It builds one SpecialActionMotions per
    /// equipped special-attack id with its assets, process and particle manager, then gives the
    /// icons to the special-attack UI.
    /// </summary>
    void preloadStageBG()
    {
        if (!IsMonsterTest)
        {
            BGRoot.ChangeTexture(LoadDownloadedAssetAsTexture(StageFloor.GetBGIDPath(GetLocalDocuments().CurrentTryingFloorId)));
        }

		var sal = doc.GetCurrentSAIDs();
		MainChara.SAMotions = new SpecialActionMotions[sal.Count];
		for (int n = 0; n < sal.Count; n++)
		{
			MainChara.SAMotions[n] = new SpecialActionMotions();

			SAAssets sa_a = SAAssets.LoadSAAssetsFromResources(sal[n].SAID);
			MainChara.SAMotions[n].Read(sa_a, doc.GetCurrentChara().CharaId);
			MainChara.SAMotions[n].SAProcess = SAImplement.CreateSAProcess(sal[n].SAID, this, MainChara, sal[n]);

			MainChara.PManager.Create(n, sa_a.ExtraParticlesPrefab);
		}

		UIForSpecialAttack.SetUIIcons(MainChara.SAMotions);
		UIForSpecialAttack.DisplayInput();

		//ロードし終わったときにdiryで更新する処理必要
		BGRoot.SetDirtyFlag();
    }

    /// <summary>
    /// Registers pool prefabs for every enemy type in the event queue and for the shared effects.
    /// It then instantiates one of each so later creation during play finds them ready.
    /// </summary>
    void preloadPooledObjects()
    {
		// 攻撃時の関係で予め外に出す方式.
		if (!IsMonsterTest)
		{
			HSDEnemyType[] ets = eventQueue.GetAllEnemyTypes();

			foreach (var et in ets)
			{
				RegisterEnemyPrefav(et);
			}
		}

		StuffToCacheID[StuffType.FloatingText] = ObjectPool.RegisterPrefav(FloatingTextPrefab);
		StuffToCacheID[StuffType.GuardEffect] = ObjectPool.RegisterPrefav(GuardEffectPrefab);
		StuffToCacheID[StuffType.HitEffect] = ObjectPool.RegisterPrefav(HitEffectPrefab);
		StuffToCacheID[StuffType.SmallHitEffect] = ObjectPool.RegisterPrefav(SmallHitEffectPrefab);
		StuffToCacheID[StuffType.Treasure] = ObjectPool.RegisterPrefav(TreasurePrefab);
		StuffToCacheID[StuffType.DamageDigits] = ObjectPool.RegisterPrefav(DamageDigitsPrefab);

        preload = new List<LocalMonoPooled>();
		{
			List<HSDEnemyType> ll = new List<HSDEnemyType>();
			List<HSDEnemyType> l2nd = new List<HSDEnemyType>();
			ll.AddRange(TypeToInnerPrefabID.Keys);
			// Breadth-wise pass: each round instantiates the current enemy types and their
			// sub-objects. Types spawned by spawners for which RegisterEnemyPrefav returns true go
			// into the next round, so the loop ends after a round that adds none.
			do
			{
				foreach(var w in ll)
				{
                    DEGameObject se = InstantiateAnyEnemy(w, toInf);
					preload.Add((LocalMonoPooled)se);

					SubDEGObjectOwner oser = se as SubDEGObjectOwner;
					if (oser != null)
					{
						GameObject[] objs = oser.GetSubObjects();
						int[] prefavs = new int[objs.Length];
						for (int q = 0; q < objs.Length; q++)
						{
							prefavs[q] = ObjectPool.RegisterPrefav(objs[q]);
							preload.Add(InstantiateAnySubEnemy(prefavs[q], toInf));
						}
						oser.OnRegisterPrefabs(prefavs);
					}

					OtherEnemySpawner oes = se as OtherEnemySpawner;
					if (oes != null)
					{
						l2nd.AddRange(oes.Spanwns);
					}
				}
				ll.Clear();

				foreach (HSDEnemyType w in l2nd)
				{
					if (this.RegisterEnemyPrefav(w))
					{
						ll.Add(w);
					}
				}
				l2nd.Clear();
			}
			while (ll.Count > 0);
 
			preload.Add(InstantiateHitEffect(toInf));
			preload.Add(InstantiateTreasure(toInf));
			preload.Add(InstantiateGuardEffect(toInf));
			preload.Add(InstantiateFloatingText(toInf));
			preload.Add(InstantiateSmallHitEffect(toInf));
			preload.Add(InstantiateDamageDigits(toInf));
		}
    }

	/// <summary>
	/// Releases every preloaded instance and drops the list; UnloadPreloaded calls it one update
	/// after Preload.
	/// </summary>
	void unloadPreloadedObjects()
	{
		preload.ForEach(p => { p.ReleaseOnLastUpdate(); });
		preload = null;
	}

    //プリロード対象：エネミー
    DEGameObject InstantiateAnySubEnemy(int poolId, Action<DEGameObject> init)
    {
        // Pooled sub-enemy creation: the stage owner is set before the caller's init runs.
        return InstantiatePooledGameObject<DEGameObject>(poolId, s =>
        { 
			s.SetParentStage(this);
			init(s);
        });
    }

	// => GameObject
	DEGameObject InstantiateAnyEnemy(HSDEnemyType et, Action<DEGameObject> init)
	{
		// Looks up the pool id for the enemy type; the type must have been registered by
		// RegisterEnemyPrefav first.
		return InstantiatePooledGameObject<DEGameObject>(TypeToInnerPrefabID[et], s =>
			{
				s.SetParentStage(this);
                init(s);
			});
	}

    //プリロード対象：被ダメージ
    OneShotAnime InstantiateHitEffect(Action<OneShotAnime> init)
    {
        return InstantiatePooledGameObject<OneShotAnime>(StuffToCacheID[StuffType.HitEffect], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

    //プリロード対象：宝
    Treasure InstantiateTreasure(Action<Treasure> init)
    {
        return InstantiatePooledGameObject<Treasure>(StuffToCacheID[StuffType.Treasure], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

    //プリロード対象：ガード時の演出
    OneShotAnime InstantiateGuardEffect(Action<OneShotAnime> init)
    {
        return InstantiatePooledGameObject<OneShotAnime>(StuffToCacheID[StuffType.GuardEffect], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

    //プリロード対象：フローティングテキスト
    FloatingText InstantiateFloatingText(Action<FloatingText> init)
    {
        return InstantiatePooledGameObject<FloatingText>(StuffToCacheID[StuffType.FloatingText], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

    //プリロード対象：小さいヒットエフェクト
    OneShotAnime InstantiateSmallHitEffect(Action<OneShotAnime> init)
    {
        return InstantiatePooledGameObject<OneShotAnime>(StuffToCacheID[StuffType.SmallHitEffect], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

    //プリロード対象：ダメージ表示
    DamageDigitsComponent InstantiateDamageDigits(Action<DamageDigitsComponent> init)
    {
        return InstantiatePooledGameObject<DamageDigitsComponent>(StuffToCacheID[StuffType.DamageDigits], s =>
            {
				s.SetParentStage(this);
				init(s);
            });
    }

	/// <summary>
	/// Bullets are placed at the given x and y with z 150 and tracked in arrows as well as the
	/// frame loop; the position is also logged.
	/// </summary>
	public T CreateBullet<T>(int poolId, Vector3 position, System.Action<T> onCreated) where T : BulletBaseScript
	{
		return InstantiatePooledGameObject<T>(poolId, s =>
			{
				Vector3 col = Vector3.zero;
				s.SetParentStage(this);
				col.x = position.x;
				col.y = position.y;
				col.z = 150.0f;
				Debug.Log(col);
				s.gameObject.transform.position = col;

				onCreated(s);

				this.RegisterFrameActionInFrame(s);
				this.arrows.Add(s);
			});
	}

	/// <summary>
	/// Effects and generic objects are placed at z 240 after the stage owner is set and before the
	/// caller's callback runs.
	/// </summary>
	public T CreateEffect<T>(int poolId, Vector3 position, System.Action<T> onCreated) where T : EffectBaseScript
	{
		return InstantiatePooledGameObject<T>(poolId, s =>
			{
				s.SetParentStage(this);
				Vector3 v;
				v.x = position.x;
				v.y = position.y;
				v.z = 240.0f;
				s.gameObject.transform.position = v;
				onCreated(s);

				this.RegisterFrameActionInFrame(s);
			});
	}

	public T CreateAny<T>(int poolId, Vector3 position, System.Action<T> onCreated) where T : DEGameObject
	{
		return InstantiatePooledGameObject<T>(poolId, s =>
			{
				s.SetParentStage(this);
				Vector3 v;
				v.x = position.x;
				v.y = position.y;
				v.z = 240.0f;
				s.gameObject.transform.position = v;
				onCreated(s);

				this.RegisterFrameActionInFrame(s);
			});
	}

    public EnemyScript CreateEnemyForWave(Monsters.MonsterImplEntry e, float position, System.Action<EnemyScript> onEnemyCreated)
    {
        return CreateEnemy<EnemyScript>(e, position, onEnemyCreated);
    }

    public T CreateEnemyFromEID<T>(int eid, float position, System.Action<T> OnEnemyCreated) where T : EnemyScript
    {
        var ent = Monsters.GetImplementedMonsterDataByEID(eid);
        return CreateEnemy(ent, position, OnEnemyCreated);
    }
    
    /// <summary>
    /// Pooled enemy creation: copies attack, defence and move speed from the master entry and
    /// places the enemy at its own height.
    /// </summary>
    public T CreateEnemy<T>(Monsters.MonsterImplEntry e, float position, System.Action<T> onEnemyCreated = null) where T : EnemyScript
    {
        return InstantiatePooledGameObject<T>(TypeToInnerPrefabID[e.GetEnemyType()], s =>
            {
                s.RefData = e;

                s.AttackPower = e.Attack;
                s.Defence = e.DamageRatio;

                s.SetParentStage(this);
                Vector3 v;
                v.x = position;
                v.y = s.EnemyPosHeight;
                // Each enemy type gets a slightly different depth; e.g. type 3 sits at z 100 +
                // 3/1024 = 100.0029296875.
                v.z = 100.0f + (e.GetEnemyType().ToInt32()) * (1.0f / 1024.0f);
                s.gameObject.transform.position = v;
                // Parented under SeaLevel after its world position is set; Unity keeps the world
                // position when the parent changes.
                s.gameObject.transform.parent = this.SeaLevel;
                s.MoveSpeed = e.GetMasterData().BasicMoveSpeed;

				if (onEnemyCreated != null)
				{
					onEnemyCreated(s);
				}
                // Registration runs after the caller's callback, so the live count and
                // buff-provider check see the enemy as the callback left it.
                this.RegisterEnemy(s);
            });
    }

	public EnemyScript CreateEnemy(Monsters.MonsterImplEntry e, float position)
	{
		return CreateEnemy<EnemyScript>(e, position, null);
	}

    /// <summary>
    /// The coin particle comes from the provider for that enemy and shows the given amount.
    /// </summary>
    public void CreateCoin(EnemyScript enemyScript, int amount)
    {
        var cptl = CPProvider.ProvideParticle(enemyScript);
        cptl.PlayCoin(amount);
    }

    public void CreateCrashSmoke(EnemyScript enemyScript)
    {
        var cptl = ParticleSources.ProvideSmokeParticle(enemyScript);
        cptl.PlayMainParticle();
    }

    public ParticleControllerBase CreatePoisonEffect(DEGameObject enemyScript)
    {
        // Poison plays its sound before the particle starts; stun and slow are silent here.
        PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE23);

        var cptl = ParticleSources.ProvidePoisonParticle(enemyScript.transform);
        cptl.PlayMainParticle();

        return cptl;
    }

    public ParticleControllerBase CreateStunEffect(DEGameObject enemyScript)
    {
        var cptl = ParticleSources.ProvideStunParticle(enemyScript.transform);
        cptl.PlayMainParticle();

        return cptl;
    }

    public ParticleControllerBase CreateSlowEffect(DEGameObject enemyScript)
    {
        var cptl = ParticleSources.ProvideSlowParticle(enemyScript.transform);
        cptl.PlayMainParticle();

        return cptl;
    }

    /// <summary>
    /// Each enemy keeps one buff-source particle under a fixed key in ParticleList; later calls
    /// restart it if stopped instead of creating another.
    /// </summary>
    public ParticleControllerBase CreateBuffSourceEffect(EnemyScript enemyScript)
    {
        ParticleControllerBase parentParticle;
        if (enemyScript.ParticleList.ContainsKey("BuffSourceParticle"))
        {
            parentParticle = enemyScript.ParticleList["BuffSourceParticle"];
            if (!parentParticle.IsPlaying)
            {
                parentParticle.PlayMainParticle();
            }
            return parentParticle;
        }

        var cptl = ParticleSources.ProvideBuffSourceParticle(enemyScript.transform);
        cptl.PlayMainParticle();
        enemyScript.ParticleList["BuffSourceParticle"] = cptl;
        return cptl;
    }

    /// <summary>
    /// Same reuse rule as the buff-source particle, under the key "BuffToParticle".
    /// </summary>
    public ParticleControllerBase CreateBufftoEffect(EnemyScript enemyScript)
    {
        ParticleControllerBase parentParticle;

        if (enemyScript.ParticleList.ContainsKey("BuffToParticle"))
        {
            parentParticle = enemyScript.ParticleList["BuffToParticle"];
            if (!parentParticle.IsPlaying)
            {
                parentParticle.PlayMainParticle();
            }
            return parentParticle;
        }

        var cptl = ParticleSources.ProvideBuffToParticle(enemyScript.transform);
        enemyScript.ParticleList["BuffToParticle"] = cptl;
        cptl.PlayMainParticle();

        return cptl;
    }

    /// <summary>
    /// The treasure's box grade is taken from the item for display, and the item is attached before
    /// its receipt is handled.
    /// </summary>
    public Treasure CreateTreasure(GameObject source, ItemBaseInterface item)
    {
        Treasure treasure = null;
        treasure = CreateTreasureCore(source, item.BoxGradeForDisplay);
		treasure.Temporary = item;

		treasure.InternalReceiptOfTreasure();

        return treasure;
    }

    /// <summary>
    /// Pooled treasure placed at the source's x and y with z 400 and queued for the frame loop.
    /// </summary>
    Treasure CreateTreasureCore(GameObject source, int i)
    {
        return InstantiateTreasure(o =>
            {
                o.SetTreasureId(i);
                Vector3 v = o.transform.position;
                v.x = source.transform.position.x;
                v.y = source.transform.position.y; // backgroundの都合上はsource.transform.position.y + 1.0f でも問題ないが表示上は少し浮いた方が良い
                v.z = 400.0f;
                o.transform.position = v;

                RegisterFrameActionInFrame(o);
            });
    }

    /// <summary>
    /// Rebuilt treasures start on the companion, jump to their final offset, skip their start-up,
    /// and are listed on the companion with a particle.
    /// </summary>
    void CreateTreasureOnOtomo(int i, float ofx)
    {
		Treasure tr = CreateTreasureCore(Otomo.gameObject, i);
        tr.SetFinalPos(ofx);
        tr.SetSkipOnStartFromStart();
        Otomo.TreasureList.Add(tr);
        Otomo.SetTreasureParticle(tr);
    }

    public void CreateHitEffect(GameObject source)
    {
        CreateHitEffect(source.transform.position.x, source.transform.position.y);
    }

    public void CreateHitEffect(Vector3 pos)
    {
        CreateHitEffect(pos.x, pos.y);
    }

	/// <summary>
	/// Plays the hit sound and places a pooled hit effect near the point. x is jittered by up to
	/// ±2, y is raised 8 with ±2 jitter, scale is 0.6 to 1 and angle 0 to 45 degrees.
	/// </summary>
	public OneShotAnime CreateHitEffect(float x, float y)
    {
        PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE09);

        return InstantiateHitEffect(o =>
            {
                Vector3 v = o.transform.position;
                v.x = x + UnityEngine.Random.Range(-2.0f, 2.0f);
                v.y = y + 8.0f + UnityEngine.Random.Range(-2.0f, 2.0f);
                v.z = -500.0f;
                o.transform.position = v;
                o.Set2DScale(UnityEngine.Random.Range(0.6f, 1.0f));
                o.Set2DAngle(UnityEngine.Random.Range(0.0f, 45.0f));

                RegisterFrameActionInFrame(o);
            });
    }

    public void CreateSmallHitEffect(GameObject source)
    {
        CreateSmallHitEffect(source.transform.position.x, source.transform.position.y);
    }

	/// <summary>
	/// Same placement and randomness as CreateHitEffect but with the small effect and no sound.
	/// </summary>
	public OneShotAnime CreateSmallHitEffect(float x, float y)
    {
        return InstantiateSmallHitEffect(o =>
            {
                Vector3 v = o.transform.position;
                v.x = x + UnityEngine.Random.Range(-2.0f, 2.0f);
                v.y = y + 8.0f + UnityEngine.Random.Range(-2.0f, 2.0f);
                v.z = -500.0f;
                o.transform.position = v;
                o.Set2DScale(UnityEngine.Random.Range(0.6f, 1.0f));
                o.Set2DAngle(UnityEngine.Random.Range(0.0f, 45.0f));

                RegisterFrameActionInFrame(o);
            });
    }

    public void CreateGuardEffect(GameObject source)
    {
        CreateGuardEffect(source.transform.position.x, source.transform.position.y);
    }

    public void CreateGuardEffect(Vector3 pos)
    {
        CreateGuardEffect(pos.x, pos.y);
    }

    /// <summary>
    /// Throttled to once per 10 OnFrame calls: with the last effect at frame 100, a call at 105 is
    /// dropped and one at 110 shows. The sound plays only when the effect does.
    /// </summary>
    public void CreateGuardEffect(float x, float y)
    {
        if (this.f - this.finalFrame < 10)
        {
            return;
        }

        this.finalFrame = this.f;

        InstantiateGuardEffect(o =>
            {
                Vector3 v = o.transform.position;
                v.x = x;
                v.y = y;
                v.z = -525.0f;
                o.transform.position = v;

                RegisterFrameActionInFrame(o);
            });

        PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE11);
    }

    /// <summary>
    /// Floating text is placed in game space relative to the source, then moved into the UI
    /// camera's space at depth -500.
    /// </summary>
    public FloatingText CreateFloaingText(Component source, float ofx, float ofy, string text, Color col)
    {
        FloatingText ft = InstantiateFloatingText(o =>
        {
            Vector3 v = o.transform.position;
            v.x = source.transform.position.x + ofx;
            v.y = source.transform.position.y + ofy;
            v.z = -700.0f;
            o.transform.position = v;

            o.SetContent(text, col);
            RegisterFrameActionInFrame(o);
        });

        UIRoot.ImportObjectFromGameCamera(ft.gameObject, -500.0f);

        return ft;
    }

    /// <summary>
    /// Guard digits appear 32 to 63 units left of the source and 48 to 79 above it. Integer
    /// Random.Range excludes its upper bound. Each digit unregisters and releases itself when its
    /// animation ends.
    /// </summary>
    public DamageDigitsComponent CreatePlayerGuardDamageDigit(Component source, int number)
    {
        return InstantiateDamageDigits(o =>
        {
            Vector3 v = o.transform.position;
            v.x = source.transform.position.x - UnityEngine.Random.Range((int)32, (int)64);
            v.y = source.transform.position.y + 48.0f + UnityEngine.Random.Range((int)0, (int)32);
            v.z = -650.0f;
            o.transform.position = v;

            o.SetParent(source);
            o.SetSkipOnStartDisable();
            
            o.PlayPlayerGuardNumber(number, () =>
            {
                UnregisterActionInFrame(o);
                o.ReleaseOnLastUpdate();
            });
            RegisterFrameActionInFrame(o);
        });
    }

    public DamageDigitsComponent CreatePlayerDamageDigit(Component source, int number)
    {
        return InstantiateDamageDigits(o =>
        {
            Vector3 v = o.transform.position;
            v.x = source.transform.position.x - UnityEngine.Random.Range((int)32, (int)64);
            v.y = source.transform.position.y + 48.0f + UnityEngine.Random.Range((int)0, (int)32);
            v.z = -650.0f;
            o.transform.position = v;

            o.SetParent(source);
            o.SetSkipOnStartDisable();

            o.PlayPlayerNormalNumber(number, () =>
            {
                UnregisterActionInFrame(o);
                o.ReleaseOnLastUpdate();
            });
            RegisterFrameActionInFrame(o);
        });
    }

    /// <summary>
    /// Enemy digits appear 40 to 119 units right of the source and 48 to 111 above. Critical hits
    /// sit 10 units nearer at z -660; others use the weak-attribute or normal animation.
    /// </summary>
    public DamageDigitsComponent CreateEnemyDamageDigit(Component source, int number, int subNum, bool isCritical, bool isWeak)
    {
        return InstantiateDamageDigits(o =>
        {
            Vector3 v = o.transform.position;
            //プレイヤー側優先で配置
            v.x = source.transform.position.x + UnityEngine.Random.Range((int)40, (int)120);
            v.y = source.transform.position.y + 48.0f + UnityEngine.Random.Range((int)0, (int)64);
            v.z = -650 + (isCritical ? -10 : 0);
            o.transform.position = v;

            o.SetParent(source);
            o.SetSkipOnStartDisable();

            if (!isCritical)
            {
                if (!isWeak)
                {
                    o.PlayEnemyNormalNumber(number, () =>
                        {
                            UnregisterActionInFrame(o);
                            o.ReleaseOnLastUpdate();
                        });
                }
                else
                {
                    o.PlayEnemyWeakAttrDigitNumber(number, subNum, () =>
                        {
                            UnregisterActionInFrame(o);
                            o.ReleaseOnLastUpdate();
                        });
                }
            }
            else
            {
                o.PlayEnemyCriticalNumber(number, () =>
                    {
                        UnregisterActionInFrame(o);
                        o.ReleaseOnLastUpdate();
                    });
            }
            RegisterFrameActionInFrame(o);
        });
    }

    /// <summary>
    /// Poison digits keep the source's x, rise 48 to 103 units, and hang under SeaLevel instead of
    /// the enemy; z is left as the pooled object had it.
    /// </summary>
    public DamageDigitsComponent CreateEnemyDamageDigitForPoison(Component source, int poisonDam)
    {
        return InstantiateDamageDigits(o =>
        {
            Vector3 v = o.transform.position;
            //プレイヤー側優先で配置
            v.x = source.transform.position.x;
            v.y = source.transform.position.y + 48.0f + UnityEngine.Random.Range((int)0, (int)56);
            o.transform.position = v;

			o.SetParent(SeaLevel);
            o.SetSkipOnStartDisable();

			o.PlayEnemyNormalNumber(poisonDam, () =>
                    {
                        UnregisterActionInFrame(o);
                        o.ReleaseOnLastUpdate();
                    });
            RegisterFrameActionInFrame(o);
        });
    }

    /// <summary>
    /// The judgement object is queued for the frame loop and checks the queue against the given
    /// flag there.
    /// </summary>
    public void CreateClearEnemyJudge(StageEventQueue q, string flag)
    {
		var s = new ClearEnemyJudgement();
		s.SetParameters(q, flag);
		s.theStage = this;
		this.RegisterFrameActionInFrame(s);
    }

    public void CreateEndFloorJudge(string nextFloor)
    {
		EndFloorJudgement s = new EndFloorJudgement();
        s.NextFloor = nextFloor;
		s.theStage = this;
		this.RegisterFrameActionInFrame(s);
    }

    public void CreateEndStageJudge()
    {
        EndStageJudgement s = new EndStageJudgement();
		s.theStage = this;
        this.RegisterFrameActionInFrame(s);
    }

    /// <summary>
    /// Always drops the last selected motion. Setting true also removes status effects, switches to
    /// StageCleared, and makes CanPause false from then on.
    /// </summary>
    public void SetStageEndFlag(bool b)
    {
        this.isStageEnd = b;
        MainChara.ReleaseLastSelectedMotion();

        if(b)
        {
            MainChara.ReleasePoison();
            MainChara.ReleaseSlow();
            MainChara.ReleaseStun();
		    this.state.ReplaceTop(LocalState.StageCleared);
        }
    }

	/// <summary>
	/// Ignored unless the stage has already ended.
	/// </summary>
	public void SetWaitingSendResultState() {
		if (!isStageEnd) { return; }
		this.state.ReplaceTop(LocalState.WaitingSendResultToServer);
	}

	private DungeonTimeoutTimer dTimer;

	public void SetDungeonTimeoutTimer(DungeonTimeoutTimer timer) {
		dTimer = timer;
	}

	/// <summary>
	/// Raises the error scene with sub code 100 once the timer reports a timeout.
	/// SetDungeonTimeoutTimer must have supplied a timer before this state is reached.
	/// </summary>
	private void WaitingSendResultToServer() {
		if (this.state.Peek() != LocalState.WaitingSendResultToServer)
		{
			return;
		}

		if(dTimer.IsTimeout) {
			GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(100), "EC100");
		}
	}

    /// <summary>
    /// Stops sprites and idles the state until the window starts, then takes its input as
    /// PlayingWindow04. Submit or cancel resumes sprites, sets Playing and calls the caller's
    /// callback.
    /// </summary>
    public void PlayWindow04(string msgid, System.Action onWindowClosed)
    {
        var entry = WindowMessageMaster.GetMessageEntry(msgid);
		SetAllSpritesToStop(true);

		state.ReplaceTop(LocalState.None);

		Action close = () =>
        {
			SetAllSpritesToStop(false);

			Fader.SetGameObjectActive(false);
			state.ReplaceTop(LocalState.Playing);
			onWindowClosed();
		};

        Window04.ParentScene = this;
        Window04.OnSubmitted = close;
        Window04.OnCanceled = close;
        
        Window04.SetActiveAndStart(entry.Entries, () =>
		{
			Fader.PlayHalfBlack(-200);
			state.ReplaceTop(LocalState.PlayingWindow04);
		});
	}

	/// <summary>
	/// Starts a skit at once: sprites stop, PlayingEvent goes on top, and an end-stop lock keeps
	/// the wave from counting as cleared. When the skit ends the lock is released, the overlay
	/// removed, and the callback decides the next state.
	/// </summary>
	public void CreateSkitEventImmediate(String skitId, Action callback)
	{
		var ses = new SkitPlayer();
		ses.FadeOn = () =>
		{
			Fader.PushPlayHalfBlack(-350.0f);
		};

		ses.FadeOff = () =>
		{
			Fader.PopPlayHalfBlack();
		};

		ses.ParentScene = this;
		ses.CameraForInput = UICamera;
		EventSkitObject.Init();
		ses.Actor1 = EventSkitObject;
		ses.TheScenario = SkitScenarioMaster.GetScenario(skitId);
		
		int stopId = endStopFlags.SetLock();

		Action a = () =>
		{
			SetAllSpritesToStop(false);
			endStopFlags.ReleaseLock(stopId);

			Fader.PopPlayHalfBlack();
			Fader.SetGameObjectActive(false);
			callback();
		};

		ses.OnScenePlayFinished = a;
		LocalSkitPlayer = ses;

		SetAllSpritesToStop(true);

		SetStatePlayingEvent();

		LocalSkitPlayer.CineIn();
		Fader.PushPlayHalfBlack(-200);
	}

    /// <summary>
    /// Unlike the immediate version, the skit is wrapped in an EventSkitPlayer frame action that
    /// starts it from the loop. On finish the state returns to Playing.
    /// </summary>
    public void CreateSkitEvent(String skitId)
	{
		var ses = new SkitPlayer();

        ses.FadeOn = () =>
        {
			Fader.PushPlayHalfBlack(-350.0f);
        };

        ses.FadeOff = () =>
        {
			Fader.PopPlayHalfBlack();
        };

		ses.ParentScene = this;
		ses.CameraForInput = UICamera;
		EventSkitObject.Init();
		ses.Actor1 = EventSkitObject;
		ses.TheScenario = SkitScenarioMaster.GetScenario(skitId);
		
		int stopId = endStopFlags.SetLock();

		Action a = () =>
		{
            SetAllSpritesToStop(false);
            endStopFlags.ReleaseLock(stopId);

			Fader.PopPlayHalfBlack();
			Fader.SetGameObjectActive(false);
			state.ReplaceTop(LocalState.Playing);
		};

		ses.OnScenePlayFinished = a;
		LocalSkitPlayer = ses;

		EventSkitPlayer esp = new EventSkitPlayer();
		esp.theStage = this;
		esp.Player = ses;
		RegisterFrameActionInFrame(esp);
	}

	/// <summary>
	/// Tutorial message and guide events are queued frame actions; they act on WorkTutorialMessage
	/// and WorkTutorialGuide when run.
	/// </summary>
	public void CreateTutorialMessageInEvent(String resource)
	{
		TutorialMessageIn tmi = new TutorialMessageIn();
		tmi.theStage = this;
		tmi.Resource = resource;
		RegisterFrameActionInFrame(tmi);
	}

	public void CreateTutorialMessageOutEvent()
	{
		TutorialMessageOut tmi = new TutorialMessageOut();
		tmi.theStage = this;
		RegisterFrameActionInFrame(tmi);
	}

	public void CreateTutorialGuideInEvent(String resource)
	{
		TutorialGuideIn tmi = new TutorialGuideIn();
		tmi.theStage = this;
		tmi.Resource = resource;
		RegisterFrameActionInFrame(tmi);
	}

	public void CreateTutorialGuideOutEvent()
	{
		TutorialGuideOut tmi = new TutorialGuideOut();
		tmi.theStage = this;
		RegisterFrameActionInFrame(tmi);
	}

	public void CreateJustGuardDemoEvent()
	{
		// Targets the first listed enemy, so at least one enemy must be registered when this runs.
		JustGuardDemo tmi = new JustGuardDemo();
		tmi.theStage = this;

		tmi.Target = enemies[0];
		RegisterFrameActionInFrame(tmi);
	}


	public void CreateImageWindow(FloorWaves.WaveEventEntry origEnt)
	{
		ImageWindow iw = new ImageWindow();
		iw.theStage = this;
		iw.me = origEnt;
		RegisterFrameActionInFrame(iw);
	}

	/// <summary>
	/// SAのロック可否をチュートリアルシーケンスからロックできるようにするメソッド.
	/// </summary>
	/// <param name="flag">Flag.</param>
	public void CreateSALock(String flag)
	{
		// Only "true", in any letter case, locks; any other string unlocks.
		LockPlayerSA ls = new LockPlayerSA();
		ls.theStage = this;
		ls.LockSA = flag.ToLower() == "true";
		RegisterFrameActionInFrame(ls);
	}

	public void CreateTutorialSpawnerG(StageEventEntry ev)
	{
		TutorialGuardJudgement tsp = new TutorialGuardJudgement();
		tsp.theStage = this;
		tsp.me = ev.RefMonsterEntry;
		tsp.Orig = ev;

		// The judgement listens to the main character's events and is initialised before it joins
		// the frame loop.
		MainChara.RegisterEventListener(tsp);
		tsp.Init();

		RegisterFrameActionInFrame(tsp);
	}

	public void CreateTutorialSpawnerSA(StageEventEntry ev)
	{
		TutorialSAFinishJudgement tsp = new TutorialSAFinishJudgement();
		tsp.theStage = this;
		tsp.IsSAFinished = false;
		tsp.me = ev.RefMonsterEntry;
		tsp.OringEntry = ev;

		MainChara.RegisterEventListener(tsp);
		RegisterFrameActionInFrame(tsp);
	}

	public void CreateWait(StageEventEntry ev)
	{
		NormalWaitProcess nwp = new NormalWaitProcess();
		nwp.theStage = this;
		// Reuses the entry's EventId as a duration in seconds at 60 frames each; 3 becomes 180
		// frames.
		nwp.WaitFrames = ev.origEnt.EventId * 60;
		nwp.Init();
		RegisterFrameActionInFrame(nwp);
	}

	public void CreateEndTutorial(StageEventEntry ev)
	{
		SetTutorialEndProcess stp = new SetTutorialEndProcess();
		stp.theStage = this;
		stp.Init();
		RegisterFrameActionInFrame(stp);
	}

	// ボスウォーニングイベント実装
	public void CreateShowBossWarning(StageEventEntry ev)
	{
		// Stops the stage player and switches to the boss BGM reserved during loading before the
		// warning process joins the frame loop.
		ShowBossWarningProcess sbwp = new ShowBossWarningProcess();
		sbwp.theStage = this;
		SetStagePlayerEnabled(false);

		PlayBGMAfterLoaded(bossBgmABPath);
		RegisterFrameActionInFrame(sbwp);
	}

	public void ReserveNextStage(int dungeonIndex)
	{
		// Stores 2 under "InitialDungeonPos"; the dungeonIndex argument does not affect the value.
		SetGameSessionStoreValue("InitialDungeonPos", 2);
	}

    /// <summary>
    /// Priority 0 places this scene in the first bucket, which runs even while paused.
    /// </summary>
    public int Priority
    {
        get
        {
            return 0;
        }
    }

    public static string StageNameAssetBundlePath(int no)
    {
        // The dungeon number is zero-padded to three digits, so 7 becomes dungeon_name_007.
        return string.Format("assets/exportitemroot/dungeonnames/dungeon_name_{0:D3}.png.mobile", no);
    }

    /// <summary>
    /// Pauses or resumes particles on the dash, companion, hit and kill effects, the mini balloon,
    /// every enemy and every bullet.
    /// </summary>
    void setParticlePause(bool b)
    {
        if (b)
        {
            MainChara.PSDash.Pause();
            Otomo.SetParticlePause(true);
            MainChara.PManager.SetHitEffectPause(true);
            MainChara.PManager.SetKillEffectPause(true);

            if (BattleMiniSefif != null)
            {
                BattleMiniSefif.SetPause(true);
            }

            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].SetPause(true);
            }

            for (int i = 0; i < arrows.Count; i++)
            {
                arrows[i].SetParticlePause(true);
            }
        }
        else
        {
            MainChara.PSDash.Play();
            Otomo.SetParticlePause(false);
            MainChara.PManager.SetHitEffectPause(false);
            MainChara.PManager.SetKillEffectPause(false);

            if (BattleMiniSefif != null)
            {
                BattleMiniSefif.SetPause(false);
            }

            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].SetPause(false);
            }

            for (int i = 0; i < arrows.Count; i++)
            {
                arrows[i].SetParticlePause(false);
            }
        }
    }

	/// <summary>
	/// Moves the component under SeaLevel so it shares the enemies' parent transform.
	/// </summary>
	public void SetSeaLevel(Component c)
	{
		c.transform.parent = SeaLevel;
	}

    /// <summary>
    /// Territory bookkeeping is delegated to the EnemyTerritory created in OnAwake.
    /// </summary>
    public int OccupyTerritory(EnemyScript es)
    {
        return enemyTerritory.OccupyTerritory(es);
    }

    public void LeaveTerritory(EnemyScript es)
    {
        enemyTerritory.RemoveTerritory(es);
    }

	/// <summary>
	/// Delivers the message to every registered enemy except the caller.
	/// </summary>
	public void SendEnemyMessage(DEGameObject caller, String message, params System.Object[] ps)
	{
		for (int i = 0; i < enemies.Count; i++)
		{
			if (caller == enemies[i])
			{
				continue;
			}
			enemies[i].OnReceiveEnemyMessage(caller, message, ps);
		}
	}


}
