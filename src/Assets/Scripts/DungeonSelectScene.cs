/*
 * Runs the dungeon select screen as a state machine that advances once per frame. OnAwake
 * registers callbacks on the stage list, the character verify window, the character scroll list,
 * the global menu and the dialogs. OnStart loads dungeon entries and queues asset bundle
 * downloads. OnPlayerUpdate branches on the private state field and passes input to whichever
 * window owns that state. While a blink, fade, dialog opening or server call is pending, handlers
 * set state to None and move it on from completion callbacks, so input is ignored in between.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene component for the dungeon list, the character verify window, the character list and their
/// dialogs; public fields are scene references, and the private state field decides each frame
/// which of them receives input.
/// </summary>
public class DungeonSelectScene : HSDLocalScene
{
    /// <summary>
    /// Keys into the game session store, read with CheckGameSessionStoreA or consumed with
    /// CheckAndResetGameSessionStoreA: RevealNextDungeon drives the unlock animation,
    /// InitialSelected chooses which cursor logic runs, InitialSelectedAndStar plays the star and
    /// crown animation, and RevealNextStage plays the next-stage reveal.
    /// </summary>
    public const string GameSessionKeyRevealNextDungeon = "RevealNextDungeon";
    public const string GameSessionKeyEquipTutorial01 = "GameSessionKeyEquipTutorial01";
    public const string GameSessionKeyInitialSelected = "InitialSelected";
    public const string GameSessionKeyInitialSelectedAndStar = "InitialSelectedAndStar";
    public const string GameSessionKeyRevealNextStage = "RevealNextStage";

	public SsSprite TitleBanner;
    public SsSprite StageSwitchButtonR;

    /// <summary>
    /// Part names blinked on the equip window's submit button when equipment changes are confirmed
    /// in the ChangeEquip state.
    /// </summary>
    public string[] parts = new string[] { "part 1", "part 2", "part 3", "text" };



    public UnityEngine.Camera UICamera;
    public CommonFader Fader;
    public UICanvasFader UIFader;

    public PrefabTableView table;
    public StageSelectorRoot StageSelector;
    public DugeonSelectBaseController SSDSBC;

    public DungeonSelectMainUIRoot MainUIRoot;

    public GameObject StageSelectRoot;
    public GameObject CharaSelectorRoot;
    public PrefabTableView charTable;
    public CharaDetailRoot DetailRoot;
    public SelectCharRootComponent CharaVerify;
    public DropItemsComponent DropItemsLine;

    public CharaSelectorRoot ScrollCharaSelect;

    public SsMainMenu SsGlobalMenu;

    public Window01Component Window01;
    public Window02Component MessageBoxOKOnly;
    public Window04Component ImageDialog;
    public Window08Component ShurenResetWindow;

    public HPGaugeComponent HPGauge;

    public HealWindowComponent HealWindow;

    public WindowEquipComponent EquipWindow;
    public WindowQuestInDungeonSelectComponent QuestWindow;

    public StatsForDisplay ForDisplay;
    public CharaAndBaloon CaBR;

    /// <summary>
    /// Replaced by a new instance on each StartSkit call and ticked only while state is
    /// PlayingSkit.
    /// </summary>
    private SkitPlayer skitPlayer;
    /// <summary>
    /// Static, so once the skit913 tutorial has finished it stays true for the rest of the process,
    /// across reloads of this scene; other code reads it through IsGouseiTutorialSkitPassed.
    /// </summary>
    private static bool isGouseiTutorialSkitPassed = false;
    /// <summary>
    /// Starts at -1 and is set by the cursor logic and the dungeon cell hook; the quest button
    /// passes it to QuestMaster.
    /// </summary>
    private int selectedDungeonId;

    /// <summary>
    /// Highlighted cell in the character list opened from the verify window; -1 means no cell has
    /// been tapped since the list opened, and the first tap replaces it with the list's
    /// initCursorIndex before comparing.
    /// </summary>
    private int latestTappedCell;

    /// <summary>
    /// Touch guide kept across the two steps of the dungeon category tutorial; the other tutorial
    /// paths create their guides in local variables instead.
    /// </summary>
    private GameObject tutorialGuideObj = null;

    public SsSprite StageSwitchButtonL;

    public StatusParamsComponent StatusParameters;

    /// <summary>
    /// Becomes true once the Shuren reset offer has been answered, so the Playing state does not
    /// offer it again every frame; it is cleared on awake and on every dungeon type switch, which
    /// re-arms the offer.
    /// </summary>
    private bool hearingResetShuren = false;

    /// <summary>
    /// Effect sprite played once by playingUnlockAnime or playingUnlockKey; it comes from the stage
    /// icon request at init or from an unlocked cell, and is set to null when its animation ends.
    /// </summary>
    private SsSprite unlockAnimeSprite;
    /// <summary>
    /// Out value of TouchProcForSS: the sprite that is blinked when the hint or quest button is
    /// pressed.
    /// </summary>
    private SsSprite spriteForCommand;

    /// <summary>
    /// Sets the picture area of the left and right category buttons' text part and the title banner
    /// for the given dungeon type. Each of the three types uses its own pair of offsets and banner
    /// index; any other value leaves all three sprites unchanged. Every type switch in this scene
    /// calls it after the switch.
    /// </summary>
    public static void SetStageSwitchButtonSprite(SsSprite targetR, SsSprite targetL, DungeonStage.DungeonType t, SsSprite banner)
    {
        switch (t)
        {
            case DungeonStage.DungeonType.Shuren:
                targetR.SetPictAreaTemporary("text", 0, 192);
                targetL.SetPictAreaTemporary("text", 0, 0);
                SsBannerChanger.ChangeBannerTtile(banner, 16);
                break;
            case DungeonStage.DungeonType.EventDungeon:
                targetR.SetPictAreaTemporary("text", 0, 288);
                targetL.SetPictAreaTemporary("text", 0, 192);
                SsBannerChanger.ChangeBannerTtile(banner, 15);
                break;
            case DungeonStage.DungeonType.Normal:
                targetR.SetPictAreaTemporary("text", 0, 0);
                targetL.SetPictAreaTemporary("text", 0, 288);
                SsBannerChanger.ChangeBannerTtile(banner, 3);
				break;
        }
    }

    private string[] switchButtonParts = new string[] { "dg_sl_01", "text", "part 1" };

    /// <summary>
    /// Builds a hit test for a category button. The returned function checks the point against
    /// dg_sl_02 for EventDungeon or dg_sl_01 for Normal, and reports no hit for Shuren or any other
    /// type. The type is captured when the function is built, not when it runs.
    /// </summary>
    public static System.Func<Vector3, bool> StageSwitchButtonProc(SsSprite target, DungeonStage.DungeonType t)
    {
        return (v) =>
        {
            switch (t)
            {
                case DungeonStage.DungeonType.EventDungeon:
                    return target.CheckPointForInput(v, "dg_sl_02");
                case DungeonStage.DungeonType.Normal:
                    return target.CheckPointForInput(v, "dg_sl_01");
                default:
                    return false;
            }
        };
    }

    /// <summary>
    /// Each value selects one branch of OnPlayerUpdate. None has no branch, so while it is set no
    /// input is routed; handlers use it as the busy state until a callback sets the next one.
    /// </summary>
    enum LocalState
    {
        Window01Playing,
        None,
        WaitForInit,
        WaitForInitAfterFadeIn,
        ReadyForDungeonInitCells,
        Playing,
        ReadyWindow,
        SelectCharactor,
        DisplayDetail,
        PassiveDetail,
        OKMessageOpening,
        ChangeEquip,
        SelectBoostItem,
        QuestWindowOpened,
        PlayUnlockAnime,
        CheckPlayingUnlockAnime,
        PlayingUnlockKey,
        DisplayLockedWarning,
        PromptUseKey,
        DisplayDropInfo,
        PlayingSkit,
        Window02Playing,
        Window04Playing,
        ShurenResetWindowPlaying,
        PlayingClearedStars,
        CheckPlayingRevealStage,
        RecoverMethod,
        ConfirmRecover,
        ConfirmMoveShop,
        WaitingTutorialEventButtonTap,
        WaitingTutorialEventEnd,
        WaitingMedalTutorial,
        WaitingGouseiTutorial,
        WaitingTutorialDungeonKettei,
        WaitingTutorialDeparture,
    }



    LocalState state;
    /// <summary>
    /// Hold the state and current character from before the equip window was opened; ChangeEquip
    /// restores both when the window closes, whether or not the change was submitted.
    /// </summary>
    LocalState prevState;
    int prevCharId;

    /// <summary>
    /// Readiness flags evaluated by WaitForInit: AB is false from awake until OnStart's downloads
    /// finish, and DS is added when OnDSInitProcessFinished runs.
    /// </summary>
    Dictionary<string, bool> initFlags;

    protected override SceneNameCode SceneCodeName
    {
        get
        {
            return SceneNameCode.DungeonSelectScene;
        }
    }

    /// <summary>
    /// Resets per-scene state and registers every callback before the first frame. The UI fader
    /// starts full black and fades in only after WaitForInit sees the init flags and the stage
    /// icons are ready.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        BCGoogleAds.ShowBanner();
        state = LocalState.WaitForInit;
        initFlags = new Dictionary<string, bool>();
        initFlags["AB"] = false;
        UIFader.SetFullBlack();
        EquipWindow.ParentScene = this;
        hearingResetShuren = false;

        // 音量を戻す
        if (PersistentSingleton.BgmComponent.BGMSource.volume <= 0.5 && PlayerPrefs.GetInt(BCPPKeys.BGMVolumeCursor, 1) != 0)
        {
            // Runs only when the BGM is at half volume or lower and the saved volume cursor is not
            // 0, the cursor defaulting to 1 when nothing was saved. For example, a volume of 0.3
            // with cursor 1 goes back to 1.0, while cursor 0 leaves the volume as it is.
            PersistentSingleton.BgmComponent.SetBGMVolume(1.0f);
        }

        // If focus came back before this scene woke, the server time is fetched, and then the
        // recover button is refreshed from the current character's HP and max HP. The flag is
        // cleared immediately, before the fetch completes.
        if (ForcusComesBack)
        {
            GetServerTime(PersistentSingleton, () =>
            {

                var calc = CharactorMaster.GetActiveStatus(HSDLocalScene.doc, HSDLocalScene.doc.CurrentCharId, HSDLocalScene.doc.CurrentLevel);
                HPGaugeComponent.SetRecoverButtonActive(doc.GetCurrentChara().CurrentHP, calc.TotalMaxHP, true, HPGauge.RecoverButtonSprite.gameObject);
            });
            ForcusComesBack = false;
        }

        // Only converts the tapped index to an available dungeon id and prints it; no selection
        // happens here.
        table.OnCellTapped = (n) =>
        {
            int did = DungeonStage.IndexToAvailableDungeonId(n, doc.LoadedCurrentDungeons);
            print(did);
        };


        // Swaps the stage list for the character selector root and plays a sound; state is not
        // changed.
        StageSelector.OnCellTapped = (n) =>
           {
               AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
               CharaSelectorRoot.SetActive(true);
               StageSelectRoot.SetActive(false);
           };

        // Loads the dungeon scene directly, without the EnterDungeon server call that the verify
        // window's depart button makes.
        charTable.OnCellTapped = (n) =>
        {
            print(n);
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            LocalScene.LoadLevel(ScenesDefinition.SceneDungeonName);
        };


        // Undoes the half-black pushed when the verify window opened, hides the fader and returns
        // to the dungeon list.
        CharaVerify.OnChVerifyWindowClosed =
            () =>
             {
                 Fader.PopPlayHalfBlack();
                 Fader.SetGameObjectActive(false);
                 state = LocalState.Playing;
             };
        // Departure flow. State goes to None so no input is handled, session memory is reset, the
        // quest state is stored for comparison after the run, and the stage target time is set
        // before the server is asked for entry.
        CharaVerify.OnChVerifyWindowDeparted =
            () =>
            {
                var mgd = GetMainGameData();
                state = LocalState.None;
                mgd.ResetCurrentSessionMemory();

                doc.StoreQuestStateBeforeEnter();
                doc.CurrentTryingStageTargetSec = DungeonStage.GetStageTargetTimeInSec(doc.CurrentTryingStageId);
                
                // Collects the ids of boost items whose flag is on, each id at most once; flags
                // {1: true, 2: false, 3: true} give the list [1, 3].
                var uii = new List<int>();

                foreach (var kvp in GetMainGameData().UseBoostItemFlag)
                {
                    if (kvp.Value)
                    {
                        if (!uii.Contains(kvp.Key))
                        {
                            uii.Add(kvp.Key);
                        }
                    }
                }

                var cmd = new HCObjectsExchange();
                // The info.ri field of the reply carries either the refusal code or the server
                // time as a number, and both cases are handled below.
                cmd.EnterDungeon(this, doc.CurrentTryingStageId, doc.HCCurrentSelectedCharObjId, uii, (dat, hed) =>
                {
                    var result = JsonDataExt.GetString(dat, "info", "ri");
                    // Entry refused: the verify window closes and an OK box explains why, with a
                    // separate message when the current type is Shuren. Closing the box hides the
                    // fader and returns to Playing.
                    if (result == "can_not_enter_dungeon")
                    {
                        state = LocalState.None;
                        CharaVerify.CloseWindow();
                        MessageBoxOKOnly.OnWindowCloseClicked = () => { };
                        MessageBoxOKOnly.OnWindowClosed = () =>
                        {
                            LocalMonoExt.SetGameObjectActive(Fader, false);
                            state = LocalState.Playing;
                        };
                        string okMessage = "有効時間外のため\nダンジョンに入れません。";
                        if( doc.CurrentDungeonType == DungeonStage.DungeonType.Shuren )
                        {
                            okMessage = "この修練場はクリア済みです。";
                        }
                        MessageBoxOKOnly.SetActiveAndStart(okMessage,
                            () =>
                            {
                                state = LocalState.Window02Playing;
                            }
                        );
                        return;
                    }
                    // The character list and dungeon info in the reply are stored before the time
                    // check, so they are kept even when ri does not turn out to be a number.
                    doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(dat)));
                    doc.StoreDungeonInfo(dat);

                    // ToLongOr yields -1 when ri does not parse; the check below treats a negative
                    // value like a refusal.
                    long serverTime = SystemExt.ToLongOr(result, -1);

                    if (serverTime < 0)
                    {
                        state = LocalState.None;
                        CharaVerify.CloseWindow();
                        MessageBoxOKOnly.OnWindowCloseClicked = () => { };
                        MessageBoxOKOnly.OnWindowClosed = () =>
                        {
                            LocalMonoExt.SetGameObjectActive(Fader, false);
                            state = LocalState.Playing;
                        };
                        MessageBoxOKOnly.SetActiveAndStart("有効時間外のため\nダンジョンに入れません。",
                            () =>
                            {
                                state = LocalState.Window02Playing;
                            }
                        );
                        return;
                    }

                    // From here entry is accepted: the BGM fades out and the server time becomes
                    // the reference for this run, both as the current server time and as the floor
                    // entry time.
                    PersistentSingleton.BgmComponent.SimpleFadeOut();

                    // サーバ時間修正
                    this.GetMainGameData().ServerUnixEpochTime = serverTime;
                    // メモリに記録したフロア入室時刻を還元後のものにする
                    mgd.LastFloorEnteredServerTime = serverTime;
                    // The clock offset is kept only when it exceeds 30 seconds in either
                    // direction: an offset of 12 is stored as 0, and an offset of -45 is stored as
                    // -45.
                    int diffsec = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow, (int)serverTime);
                    diffsec = Mathf.Abs(diffsec) > 30 ? diffsec : 0;
                    this.GetMainGameData().CorrectionSec = diffsec;

                    // UnityAnalyticsTracker
                    UA.CustomForFlag("StartDungeon", "Stage", string.Format("stage{0}", HSDLocalScene.doc.CurrentTryingStageId));
                    UA.CustomForFlag("EnterDungeon", "Chara", string.Format("Chara{0}", HSDLocalScene.doc.CurrentCharId));

                    // ブーストアイテムをリセット
                    GetMainGameData().UseBoostItemFlag.Clear();

                    // フェードアウト中の地雷回避用
                    UIFader.SetFaderEnable(true);
                    UIFader.gameObject.SetActive(true);

                    UIFader.PlayFadeOut(() =>
                    {
                        // Once the fade-out ends, the latest trying info is saved and WaitingScene
                        // is told what to fetch before the dungeon scene: the stage, floor and
                        // wave tables, the current floor's background and, only for dungeon ids
                        // below 100, the stage name bundle. The loading scene then takes over.
                        doc.SetLatesetTryingInfo();

                        WaitingScene.NextSceneName = ScenesDefinition.SceneDungeonName;
                        WaitingScene.InitNextDownload();

                        WaitingScene.AddNextDownloadEntry(DungeonStage.AssetBundlePath);
                        WaitingScene.AddNextDownloadEntry(StageFloor.AssetBundlePath);
                        WaitingScene.AddNextDownloadEntry(FloorWaves.AssetBundlePath);
                        WaitingScene.AddNextDownloadEntry(StageFloor.GetBGIDPath(GetLocalDocuments().CurrentTryingFloorId));
                        if (doc.CurrentTryingDungeonId < 100)
                        {
                            WaitingScene.AddNextDownloadEntry(StageDemoMaster.StageNameAssetBundlePath(doc.CurrentTryingDungeonId));
                        }
                        LocalScene.LoadLevel(ScenesDefinition.SceneLoadingName);
                    });
                },
                (err) =>
                {
                    // Any transport error moves to the global error scene with sub code 2.
                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), err);
                });
                
            };

        // Handler in effect until the verify window's change-character button replaces it. On
        // release over a cell, a weapon, shield or accessory slot opens the equip window for that
        // character; any other part selects the character and shows the verify window.
        ScrollCharaSelect.OnCharaCellTapped = (n, latestTouchPoint) =>
            {
                HSDCharaEntry cinfo = doc.GetCharaDataByOrderedIndex(n);
                // A null entry means no character at that index, and the tap is ignored.
                if (cinfo == null)
                {
                    return;
                }

                SsSprite tappedSprite = null;
                InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main, (pos) =>
                {
                    var ss = ScrollCharaSelect.TryHitTestAllCell(pos, out tappedSprite);
                    if (ss == "weapon" || ss == "shield" || ss == "accessory")
                    {
                        // change equip
                        prevState = state;
                        prevCharId = HSDLocalScene.doc.CurrentCharId;

                        // The current character is switched before StoreCurrentEquipIndexes so
                        // that the stored equip indexes belong to the tapped character.
                        HSDLocalScene.doc.SetCurrentCharId(cinfo.CharaId);
                        HSDLocalScene.doc.StoreCurrentEquipIndexes();

                        EquipWindow.ExplicitInitialize();
                        EquipWindow.SetChangeEquipMode();
                        // Icons load asynchronously; state is already ChangeEquip, and the window
                        // is shown and drawn only once the icons are ready.
                        EquipWindow.PrepareIcons(() =>
                        {
                            EquipWindow.gameObject.SetActive(true);
                            EquipWindow.SetIcons();
                            EquipWindow.RedrawPage();
                        });

                        state = LocalState.ChangeEquip;
                        return;
                    }

                    ScrollCharaSelect.gameObject.SetActive(false);
                    HSDLocalScene.doc.SetCurrentCharId(cinfo.CharaId);
                    CharaVerify.RefreshEquipEntries();
                    CharaVerify.ResetLoadedIcons();

                    state = LocalState.ReadyWindow;
                });
            };

        CharaVerify.ParentScene = this;
        CharaVerify.MessageBoxOKOnly = MessageBoxOKOnly;

        ScrollCharaSelect.SetParentScene(this);

        // Opens the character list over a half-black fader, clears latestTappedCell and installs
        // the cell handler used while the list is open; state becomes SelectCharactor at the end.
        CharaVerify.OnChangeCharaButtonClicked = () =>
             {
                 print("Window Open");

                 latestTappedCell = -1;
                 AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                 Fader.PushPlayHalfBlack(-105f);

                 ScrollCharaSelect.ResetAll();
                 ScrollCharaSelect.ReloadAll();
                 ScrollCharaSelect.gameObject.SetActive(true);
                 ScrollCharaSelect.CloseButton.gameObject.SetActive(true);


                 // Receives the cell index and the part name under the touch. bt_detail opens the
                 // detail view. Otherwise the first tap on a cell only moves the cursor, and a
                 // second tap on the same cell with a face, slot or part 1 command changes the
                 // character.
                 ScrollCharaSelect.OnCharaCellTapped = (n, command) =>
                    {
                        HSDCharaEntry cinfo = doc.GetCharaDataByOrderedIndex(n);
                        if (cinfo == null)
                        {
                            return;
                        }
                        var tappedSprite = ScrollCharaSelect.LatestTouchedSprite;

                        // This branch does not return, so the cursor logic below also runs for the
                        // same tap.
                        if (command == "bt_detail")

                        {
                            state = LocalState.None;
                            LssProc.BlinkSprite(tappedSprite, this, "bt_detail", false, () =>
                               {
                                   AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                   Fader.PushPlayHalfBlack(-250f);
                                   ScrollCharaSelect.CloseButton.SetLocalPositionZ(-500f);
                                   // キャラ詳細
                                   HSDCharaEntry ci = cinfo;
                                   int cid = cinfo.CharaId;
                                   CharactorMaster.CharLevelUpTableEntry result = CharactorMaster.GetEntry(cid, ci.CappedLevel);
                                   CharaPersonalMaster.PersonalEntry pers = CharaPersonalMaster.GetEntryById(cid);
                                   // Up to level 40 the experience shown comes from the level
                                   // table: the character's total, the table's total minus the
                                   // required amount, and the table's total. Above 40 a fixed set
                                   // of figures is shown at level 40.
                                   if (ci.CappedLevel <= 40)
                                   {
                                       DetailRoot.SetLvExp(ci.CappedLevel, ci.TotalExp, result.TotalExpWork - result.RequiredExp, result.TotalExpWork);
                                   }
                                   else
                                   {
                                       DetailRoot.SetLvExp(40, 49999, 50000, 50000);
                                   }

                                   DetailRoot.SetStatusValues(result);
                                   DetailRoot.SetInfo(pers);

                                   {
                                       string detailAp = CharaImages.GetCharaStandingImageAssetBundlePath(cid);
                                       string[] req = new string[] { detailAp };
                                       // The standing image bundle is requested before the view is
                                       // shown; its failure callback does nothing.
                                       RequestAssetBundles(req,
                                           () =>
                                           {
                                               var da = LoadDownloadedAssetResult(detailAp);
                                               DetailRoot.HideEquipTextures();
                                               DetailRoot.SetCharaTexture(da);

                                               DetailRoot.gameObject.SetActive(true);

                                               int[] awakeids = doc.GetAllAwakeSkillIds(cid);
                                               List<int> availableAwakes = doc.GetAvailableAwakeSkills(cid, ci.CappedLevel);

                                               // Pairs each awake skill id with the availability
                                               // entry at the same position and skips positions
                                               // past the end of availableAwakes. With three ids
                                               // and two entries, slots 0 and 1 are set and slot 2
                                               // is left as it was; skillIdDic gets a new key or an
                                               // overwritten value per slot.
                                               for (int i = 0; i < awakeids.Length; i++)
                                               {
                                                   if (i >= availableAwakes.Count)
                                                   {
                                                       continue;
                                                   }
                                                   DetailRoot.SetPassiveIcon(i, awakeids[i], availableAwakes[i]);
                                                   if (!DetailRoot.skillIdDic.ContainsKey(i))
                                                   {
                                                       DetailRoot.skillIdDic.Add(i, awakeids[i]);
                                                   }
                                                   else
                                                   {
                                                       DetailRoot.skillIdDic[i] = awakeids[i];
                                                   }
                                               }
                                               DetailRoot.PassiveDetail.gameObject.SetActive(false);
                                               // State becomes DisplayDetail only when the fade-in
                                               // ends, so CharaDetailProc does not run during the
                                               // fade.
                                               DetailRoot.FadeIn(() =>
                                               {
                                                   state = LocalState.DisplayDetail;
                                               });

                                           },
                                           () =>
                                           {
                                               return;
                                           }
                                       );
                                   }


                               });
                        }

                        // A value of -1 means no tap since the list opened, so the list's initial
                        // cursor counts as the selected cell.
                        if (latestTappedCell == -1)
                        {
                            latestTappedCell = ScrollCharaSelect.initCursorIndex;
                        }

                        // A tap on a different cell only moves the cursor. With the cursor on 2,
                        // tapping 5 hides cursor 2, shows cursor 5 and returns; tapping 5 again
                        // passes this check.
                        if (latestTappedCell != n)
                        {
                            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
                            LssProc.SetGameObjectActive(ScrollCharaSelect.Cursors[latestTappedCell], false);
                            LssProc.SetGameObjectActive(ScrollCharaSelect.Cursors[n], true);
                            latestTappedCell = n;
                            return;
                        }




                        // On a confirmed cell these parts blink the change button, and
                        // processForChangeChara then applies the choice.
                        if (command == "ch_face" || command == "weapon" || command == "shield" || command == "accessory" || command == "part 1")
                        {
                            state = LocalState.None;
                            LssProc.BlinkSpriteForSpecialParts(tappedSprite, this, new string[] { "bt_chara_change" }, false,
                                () =>
                                {
                                    processForChangeChara(n);
                                });
                        }

                    };


                state = LocalState.SelectCharactor;
            };

        // Refreshes the boost item textures and counts, then sends input to the boost item window.
        CharaVerify.OnBoostIconClicked = (n) =>
        {
            state = LocalState.None;
            CharaVerify.SetBoostItemTextureAndNum();
            state = LocalState.SelectBoostItem;
        };

        // A tab icon tap only turns an item off: SetUseBoostItemFlag runs when the item is allowed
        // and its flag is currently on.
        CharaVerify.OnBoostItemWindowTabIconClicked = (n) =>
        {
            state = LocalState.None;
            if (canChooseBoostItem(n))
            {
                if (GetMainGameData().GetUseBoostItemFlag(n))
                {
                    SetUseBoostItemFlag(n);
                }
            }
            state = LocalState.ReadyWindow;
        };

        // An item cell tap only turns an item on: the flag is toggled when the item is allowed and
        // currently off. canChooseBoostItem may open an OK box that sets state itself, and
        // ReadyWindow is still assigned here afterwards.
        CharaVerify.OnBoostItemWindowItemCellTapped = (n) =>
        {
            state = LocalState.None;
            if (canChooseBoostItem(n))
            {
                if (!GetMainGameData().GetUseBoostItemFlag(n))
                {
                    SetUseBoostItemFlag(n);
                }
            }
            state = LocalState.ReadyWindow;
        };



        SSDSBC.ParentScene = this;
        // Records the chosen stage and floor as the run target, and remembers dungeon and stage
        // for the current type; getLatestDid and getLatestSid read these back when the cursor is
        // placed again.
        SSDSBC.OnStageCellTappedHook =
            (did, stageId, floorId) =>
            {
                var ndc = GetLocalDocuments();
                var mgd = GetMainGameData();
                ndc.CurrentTryingStageId = stageId;
                ndc.CurrentTryingFloorId = floorId;

                mgd.LatestDungeonIds[ndc.CurrentDungeonType] = did;
                mgd.LatestStageIds[ndc.CurrentDungeonType] = stageId;
            };


        // Stores the same per-type memory as the stage hook and also sets selectedDungeonId, which
        // the quest window uses.
        SSDSBC.OnDungeonCellTappedHook =
            (did, sid) =>
            {
                doc.CurrentTryingDungeonId = did;
                doc.CurrentTryingStageId = sid;
                var mgd = GetMainGameData();
                mgd.LatestDungeonIds[HSDLocalScene.doc.CurrentDungeonType] = did;
                mgd.LatestStageIds[HSDLocalScene.doc.CurrentDungeonType] = sid;
                selectedDungeonId = did;
            };

        // Locked cell that cannot be opened: the cell's effect sprite blinks with its assigned
        // colour forced on, then an OK box gives the dungeon's reason. The forced colour is turned
        // off right after the box is started.
        SSDSBC.OnLockedCellTapped =
            (le, did) =>
            {
                state = LocalState.None;
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
                var s = SSDSBC.GetEffectSprite(le.GOIndex);
                s.ForceUseAssignedColorValue = true;
                LssProc.BlinkSprite(s, this, "part 1", false, () =>
                {
                    MessageBoxOKOnly.OnWindowClosed = () =>
                    {
                        LocalMonoExt.SetGameObjectActive(Fader, false);
                        state = LocalState.Playing;
                    };
                    MessageBoxOKOnly.SetActiveAndStart(DungeonStage.GetCanNotOpenLockPrompt(did), () =>
                    {
                        Fader.PlayHalfBlack(-100f);
                        state = LocalState.DisplayLockedWarning;
                    });

                    s.ForceUseAssignedColorValue = false;
                });
            };


        // Locked cell that a key can open: after the blink, Window01 asks whether to use it.
        // Submit unlocks through procUnlockShurenDungeon for Shuren or procUnlockDungeon
        // otherwise; cancel hides the fader and returns to Playing.
        SSDSBC.OnPromptLockedCellTapped =
            (le, did) =>
                {
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
                    var s = SSDSBC.GetEffectSprite(le.GOIndex);
                    s.ForceUseAssignedColorValue = true;
                    LssProc.BlinkSprite(s, this, "part 1", false, delegate ()
                    {
                        Window01.OnSubmitted = () =>
                            {
                                if (HSDLocalScene.doc.CurrentDungeonType == DungeonStage.DungeonType.Shuren)
                                {
                                    procUnlockShurenDungeon(did, le.GOIndex);
                                }
                                else
                                {
                                    procUnlockDungeon(did, le.GOIndex);
                                }
                            };
                        Window01.OnCanceled = () =>
                            {
                                LocalMonoExt.SetGameObjectActive(Fader, false);
                                state = LocalState.Playing;
                            };
                        Window01.SetActiveAndStart(DungeonStage.GetLockedPrompt(did), () =>
                        {
                            Fader.PlayHalfBlack(-100f);
                            state = LocalState.PromptUseKey;
                        });

                        s.ForceUseAssignedColorValue = false;

                    });
                };

        // Opens the verify window. The first time, the TutorialGlobalMenuDungeon server flag is
        // added and a touch guide is placed on part 3 of the window; both that callback's state
        // and the ReadyWindow set below are assigned, and the one assigned last wins.
        SSDSBC.OnKetteiTapped = () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                Fader.PushPlayHalfBlack(-90f);

                if (!BCConnectFlow.CheckServerFlag(doc, "TutorialGlobalMenuDungeon"))
                {
                    BCConnectFlow.AddServerFlag(this, doc, "TutorialGlobalMenuDungeon",
                        (ibo, ihe) =>
                        {
                            GameObject tutorialGuideObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"));
                            tutorialGuideObj.SetLocalPosition(0f, 0f, -10f);
                            tutorialGuideObj.transform.SetParent(CharaVerify.SSWindowsChVerifyIn.gameObject.transform, false);
                            tutorialGuideObj.Set2DPosition(CharaVerify.SSWindowsChVerifyIn.GetCenterOfPart("part 3"));
                            tutorialGuideObj.GetComponent<SsSprite>().Play();
                            state = LocalState.WaitingTutorialDeparture;
                        },
                        (ier) =>
                        {
                            GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(4), ier);
                        });
                }
                state = LocalState.ReadyWindow;

                // The global menu is moved to z 10 while the window opens, and its previous z is
                // restored in the StartWindow callback.
                float prevz = SsGlobalMenu.transform.localPosition.z;
                SsGlobalMenu.SetLocalPositionZ(10f);
                CharaVerify.ParentScene = this;
                CharaVerify.StartWindow(GetLocalDocuments(), () =>
                {
                    SsGlobalMenu.SetLocalPositionZ(prevz);
                });
            };

        // Ignores taps while drop info is already shown. The detail opens with a flag that is true
        // when the item's drop count for this stage and dungeon is above zero; the DisplayDropInfo
        // branch closes it on the next input.
        SSDSBC.OnDropCellTapped =
            (zbIdx, sid, iid, dgid) =>
            {
                if (state == LocalState.DisplayDropInfo)
                {
                    return;
                }
                state = LocalState.None;

                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
                ItemsMaster.ItemImplEntry iie = SSDSBC.CurrentDisplayedDropItems[zbIdx];

                ForDisplay.OpenForDropItemDetail(transform, iie, (HSDLocalScene.doc.GetDropInStage(sid, dgid) > 0));
                Fader.PushPlayHalfBlack(-100f);

                state = LocalState.DisplayDropInfo;

            };

        SsGlobalMenu.SetPartsState(5, false);

        // Entries 1 to 4 each play the same sound, fade the UI fader from black and load a
        // different waiting scene; any other value is only printed.
        SsGlobalMenu.OnMenuClicked =
            (n) =>
            {
                print(n);
                switch (n)
                {
                    case 1:
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForTown();
                        });
                        break;
                    case 2:
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForPrepare();
                        });
                        break;
                    case 3:
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForShopMain();
                        });
                        break;
                    case 4:
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForOthers();
                        });
                        break;
                }
            };


        // Initial visibility: the detail view, reset window, list close button and status panel
        // start hidden, and selectedDungeonId starts at -1 until the cursor logic sets it.
        DetailRoot.SetParentScene(this);
        DetailRoot.SetGameObjectActive(false);
        ShurenResetWindow.SetGameObjectActive(false);
        ScrollCharaSelect.CloseButton.gameObject.SetActive(false);

        StatusParameters.SetGameObjectActive(false);

        selectedDungeonId = -1;
    }

    /// <summary>
    /// Applies character n from the list to the verify window. Face and equip textures are loaded
    /// from bundles already downloaded, and the equip frame colours, attributes, HP gauge and level
    /// are redrawn for the new character. The server is told the last selected character with empty
    /// callbacks, so nothing waits for that reply. The list is then closed, its bundles released,
    /// and state returns to ReadyWindow.
    /// </summary>
    private void processForChangeChara(int n)
    {
        HSDCharaEntry cinfo = doc.GetCharaDataByOrderedIndex(n);
        if (cinfo == null)
        {
            return;
        }

        Fader.PushPlayHalfBlack(-250f);

        doc.SetCurrentCharId(cinfo.CharaId);
        StatusFieldComponent.SetFaceTexturePart(CharaVerify.SSStatusBase02, LoadDownloadedAssetAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(HSDLocalScene.doc.CurrentCharId)));

        // Map loads one texture per equip bundle path, in the order the paths are returned.
        Texture[] nextTextures = SystemExt.Map<Texture, string>(GetLocalDocuments().GetEquipItemAssetBundlePathes(),
            eee => LoadDownloadedAssetAsTexture(eee), new int[0]);

        int[] nextGrades = GetLocalDocuments().GetItemIconGradesFromCurrentEquips();

        StatusFieldComponent.SetEquipTexturesPart(CharaVerify.SSStatusBase02, nextTextures);
        CharaVerify.EffectLayer.SetAttrInfoForStatus(HSDLocalScene.doc.GetEquipItemAttrs());
        StatusFieldComponent.SetEquipWakuColorByGrade(CharaVerify.SSStatusBase02, nextGrades);

        var cst = CharactorMaster.GetActiveStatus(doc, doc.CurrentCharId, doc.CurrentLevel);
        HPGauge.SetHPByChangeChara(doc.GetCurrentChara(), cst.TotalMaxHP);
        StatusFieldComponent.SetLevelPart(CharaVerify.SSStatusBase02, doc.CurrentLevel);
        var hc = new HCObjectsExchange();
        var hcoj = doc.CurrentChara.CharObjId;

        Debug.Log(string.Format("objId = {0}", hcoj));
        hc.ChangeUserLastSelectedChar(PersistentSingleton, hcoj, (bo, he) => { }, (err) => { });

        Fader.PushPlayHalfBlack(-90f);
        ScrollCharaSelect.SetMouseRelease();
        ScrollCharaSelect.gameObject.SetActive(false);
        ScrollCharaSelect.CloseButton.gameObject.SetActive(false);
        ScrollCharaSelect.ReleaseAssetBundleObjects();
        state = LocalState.ReadyWindow;
    }

    /// <summary>
    /// Used when no dungeon is remembered for this type: the cursor goes to the latest opened
    /// dungeon and that dungeon's latest opened stage.
    /// </summary>
    void defaultWayToSelectDungeon()
    {
        int vDestId = doc.GetLatestOpenedDungeonId();
        selectedDungeonId = vDestId;
        int index = DungeonStage.DungeonIdToListIndex(vDestId, doc.LoadedCurrentDungeons);
        SSDSBC.SetInitialPosition(index, doc.GetLatestOpenedStageIdInDungeon(vDestId));
        SSDSBC.selectedDungeonId = vDestId;
    }

    /// <summary>
    /// Falls back to the first loaded dungeon and its first stage, and stores them as the
    /// remembered ids for this type. It reads index 0 of both the dungeon list and its stages, so
    /// neither may be empty.
    /// </summary>
    void planeWayToSelectDungeon()
    {
        selectedDungeonId = doc.LoadedCurrentDungeons[0].did;
        SSDSBC.selectedDungeonId = doc.LoadedCurrentDungeons[0].did;
        SSDSBC.SetInitialPosition(0, doc.LoadedCurrentDungeons[0].did);
        var mgd = GetMainGameData();
        mgd.LatestDungeonIds[HSDLocalScene.doc.CurrentDungeonType] = doc.LoadedCurrentDungeons[0].did;
        mgd.LatestStageIds[HSDLocalScene.doc.CurrentDungeonType] = doc.LoadedCurrentDungeons[0].stages[0].sid;
    }

    /// <summary>
    /// Dungeon entries are loaded before the cursor is placed. Downloads are queued only after
    /// master data is loaded: all table bundles, the current character's dungeon texture, equip
    /// icons and images, and the BGM. When they finish, the BGM plays, the tables are built and AB
    /// is set, which lets WaitForInit proceed. A master load failure goes to the error scene with
    /// EC104.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        doc.LoadCurrentDungeonEntries();
        doc.SetCurrentDungeonEntries();
        SSDSBC.ForceVisibleAllDungeon(false);

        SetStageSwitchButtonSprite(StageSwitchButtonR, StageSwitchButtonL, HSDLocalScene.doc.CurrentDungeonType, TitleBanner);
        RedrawPageForDungeonCursor();
        LocalMonoExt.SetGameObjectActive(EquipWindow, false);
        LocalMonoExt.SetGameObjectActive(Window01, false);
        LocalMonoExt.SetGameObjectActive(MessageBoxOKOnly, false);
        ImageDialog.SetGameObjectInactiveAtLeaveOnStart();

        masterListManager.StartLoadMasterIfNotLoaded(this, () =>
        {
            InitReserveLoading();
            AddReserveLoadingAllTablesAssetBundles();

            AddReserveLoadingAssetBundle(CharaImages.GetCharaTextureForDungeonAssetBundlePath(doc.CurrentCharId));

            AddReserveLoadingAssetBundles(GetLocalDocuments().GetEquipItemAssetBundlePathes());
            AddReserveLoadingAssetBundles(GetLocalDocuments().GetEquippedItemImageAssetBundlePathes());
            AddReserveLoadingUnmanagedAssetBundle(AudioSourceMaster.CaravanBGM);

            StartReservedDownload(
                () =>
            {
                PlayBGMAfterLoaded(AudioSourceMaster.CaravanBGM);

                InitInstanceTablesForDungeonSelect();
                initFlags["AB"] = true;
                SSDSBC.SetCharaTexture();
            });
        }, () =>
        {
            GlobalErrorScene.LoadErrorScene(SceneCodeName, "EC104");
        });
    }

    /// <summary>
    /// Adds the DS flag to initFlags; WaitForInit evaluates the flags every frame.
    /// </summary>
    protected override void OnDSInitProcessFinished()
    {
        base.OnDSInitProcessFinished();
        print("DS");
        initFlags["DS"] = true;
    }

    /// <summary>
    /// Per-frame router: at most one branch runs, chosen by state, and most branches only pass
    /// input to the window that owns that state.
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        switch (state)
        {
            // Once the init flags match, contents are drawn and stage icons are requested for the
            // latest opened dungeon, together with whether a dungeon reveal is pending. The sprite
            // returned by the coroutine is kept for the unlock animation, and the screen fades in.
            case LocalState.WaitForInit:

                if (SystemExt.MatchForAllForBoolValues(initFlags))
                {
                    state = LocalState.None;

                    SSDSBC.SetAndDrawInitialContents();

                    int vDestId = doc.GetLatestOpenedDungeonId();

                    int index = DungeonStage.DungeonIdToListIndex(vDestId, doc.LoadedCurrentDungeons);

                    StartCoroutine(SSDSBC.RequireStageIcons(index, CheckGameSessionStoreA(GameSessionKeyRevealNextDungeon), (sss) =>
                    {
                        UIFader.PlayFadeIn(() =>
                        {
                            state = LocalState.WaitForInitAfterFadeIn; ;
                            unlockAnimeSprite = sss;
                            UIFader.SetFaderEnable(false);
                        });
                    }));
                }
                break;
            // After the fade-in, the star and crown animation plays only if InitialSelectedAndStar
            // was set, and this check consumes that key.
            case LocalState.WaitForInitAfterFadeIn:

                var mgd = GetMainGameData();
                if (CheckAndResetGameSessionStoreA(GameSessionKeyInitialSelectedAndStar))
                {
                    state = LocalState.PlayingClearedStars;
                    SSDSBC.PlayStageValueStarAndCrown(mgd.ModifyStageStarsBefore, mgd.ModifyStageStarsAfter, () =>
                    {
                        mgd.SetsModifyStageStars = false;
                        state = LocalState.CheckPlayingRevealStage;
                    });
                }
                else
                {
                    state = LocalState.CheckPlayingRevealStage;
                }

                break;
            // The next-stage reveal plays only when RevealNextStage is set and the dungeon still
            // has uncleared stages; the key is cleared only after the reveal has played.
            case LocalState.CheckPlayingRevealStage:
                {
                    if (!CheckGameSessionStoreA(GameSessionKeyRevealNextStage))
                    {
                        state = LocalState.CheckPlayingUnlockAnime;
                    }
                    else if (SSDSBC.AllStageClearedInDungeon())
                    {
                        state = LocalState.CheckPlayingUnlockAnime;
                    }
                    else
                    {
                        state = LocalState.None;

                        SSDSBC.PlayRevealNextStage(() =>
                        {
                            HSDLocalScene.SetGameSessionStore(GameSessionKeyRevealNextStage, false);
                            state = LocalState.CheckPlayingUnlockAnime;
                        });
                    }
                }
                break;
            // Consumes RevealNextDungeon and plays the unlock animation if a sprite came back from
            // the icon request.
            case LocalState.CheckPlayingUnlockAnime:
                StartRevealDungonIfFlagged(HSDLocalScene.doc.GetLatestOpenedDungeonId());
                break;
            // One-frame step into Playing.
            case LocalState.ReadyForDungeonInitCells:
                state = LocalState.Playing;
                break;
            // The back key leaves for the town. Otherwise tutorials are tried in a fixed order,
            // and at most one starts per frame: the first skit, medal, dungeon category, gousei,
            // image tutorial, Shuren intro, then the Shuren reset offer. Regular input is handled
            // only when none of them applies.
            case LocalState.Playing:
                if (InputExt.IfBackKeyProcess())
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    Fader.gameObject.SetActive(true);
                    SsGlobalMenu.SetPartsState(1, false);
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForTown();
                    });
                    return;
                }

                // skit912 runs until the TutorialSkit server flag is saved. StartSkit sets None
                // after the skit, and the flag callback returns the scene to Playing.
                if (!doc.CheckFlag("TutorialSkit"))
                {
                    StartSkit("skit912", LocalState.None, () =>
                    {
                        BCConnectFlow.AddServerFlag(this, doc, "TutorialSkit",
                            (inf, hed) =>
                            {
                                state = LocalState.Playing;
                            },
                            (er) =>
                            {
                                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(5), er);
                            });
                    });
                }
                else if (!doc.CheckFlag("TutorialMedal") && TutorialSession.CheckTutorialMedalProgress(-1, 0))
                {
                    // Medal tutorial: after skit9183 the guide points at the menu's shop part, and
                    // WaitingMedalTutorial accepts only that button.
                    StartSkit("skit9183", LocalState.WaitingMedalTutorial, () =>
                    {
                        GameObject tutorialGuideObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"));
                        tutorialGuideObj.SetLocalPosition(0f, 0f, -10f);
                        tutorialGuideObj.transform.SetParent(SsGlobalMenu.gameObject.transform, false);
                        tutorialGuideObj.Set2DPosition(SsGlobalMenu.ThisMainSprite.GetCenterOfPart("shop"));
                        tutorialGuideObj.GetComponent<SsSprite>().Play();
                        TutorialSession.SetTutorialMedalProgress(0);
                    });
                }
                else if (!doc.CheckFlag("TutorialDungeonCategory") && TutorialSession.CheckTutorialDungeonCategoryProgress(-1, 0))
                {
                    // After skit917 the guide is placed on the right category button's text part
                    // at z -50 and the progress is stored; WaitingTutorialEventButtonTap then
                    // waits for that button.
                    StartSkit("skit917", LocalState.WaitingTutorialEventButtonTap, () =>
                    {
                        tutorialGuideObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"));
                        tutorialGuideObj.transform.SetParent(StageSwitchButtonR.gameObject.transform, false);
                        tutorialGuideObj.Set2DPosition(StageSwitchButtonR.GetCenterOfPart("text"));
                        tutorialGuideObj.SetLocalPosition(tutorialGuideObj.transform.localPosition.x, tutorialGuideObj.transform.localPosition.y, -50f);
                        tutorialGuideObj.GetComponent<SsSprite>().Play();
                        TutorialSession.SetTutorialDungeonCategory(0);
                    });
                }
                else
                {
                    // The gousei tutorial applies when its flag is missing and either the -1
                    // session key or the saved preference is set. The 0 session key marks that the
                    // skit has run this session, so it is not replayed. The break skips the rest
                    // of Playing for this frame.
                    if (!doc.CheckFlag("TutorialGousei") &&
                        (CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(-1)) || PlayerPrefs.GetInt(BCPPKeys.GouseiTutorial, 0) == 1))
                    {
                        if (!CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(0)))
                        {
                            StartSkit("skit913", LocalState.WaitingGouseiTutorial, () =>
                            {
                                GameObject tuts = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"));
                                tuts.SetLocalPosition(0f, 0f, -10f);
                                tuts.transform.SetParent(SsGlobalMenu.gameObject.transform, false);
                                tuts.Set2DPosition(SsGlobalMenu.ThisMainSprite.GetCenterOfPart("preparation"));
                                tuts.GetComponent<SsSprite>().Play();
                                SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(0));
                                isGouseiTutorialSkitPassed = true;
                            });
                            break;
                        }
                    }

                    // Image tutorial: Window04 shows msg004 over the fader. When it closes, a
                    // guide is placed on the stage list's bt_agree part, and once the server flag
                    // is saved WaitingTutorialDungeonKettei waits for that button.
                    if (!BCConnectFlow.CheckServerFlag(doc, "TutorialImage"))
                    {
                        Fader.PushPlayHalfBlack(-100f);
                        PlayWindow04("msg004",
                        () =>
                        {
                            BCConnectFlow.AddServerFlag(this, doc, "TutorialImage",
                                (bo, he) =>
                                {
                                    state = LocalState.WaitingTutorialDungeonKettei;
                                },
                                (er) =>
                                {
                                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(6), er);
                                });
                        }
                        );
                    }
                    else if (!BCConnectFlow.CheckServerFlag(doc, "TutorialShurenjo") && HSDLocalScene.doc.CurrentDungeonType == DungeonStage.DungeonType.Shuren)
                    {
                        // First visit to Shuren: skit805 leads into an OK box, the server flag is
                        // saved when that box closes, and only then does the scene return to
                        // Playing.
                        StartSkit("skit805", LocalState.None, () =>
                        {
                            MessageBoxOKOnly.OnWindowClosed = () =>
                            {
                                state = LocalState.None;
                                BCConnectFlow.AddServerFlag(this, doc, "TutorialShurenjo",
                                (bo, he) =>
                                {
                                    LocalMonoExt.SetGameObjectActive(Fader, false);
                                    state = LocalState.Playing;
                                },
                                (er) =>
                                {
                                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(7), er);
                                });
                            };

                            MessageBoxOKOnly.SetActiveAndStart(
                                "修練場は、強力な魔物と戦い\n『修練の証』や武具を入手する\nバトルコンテンツです。\n『修練の証』は『アイテム購入』で\n消耗品やメダルとの交換に\n使用できます。",
                                () =>
                                {
                                    Fader.PushPlayHalfBlack(-130f);
                                    state = LocalState.Window02Playing;
                                });
                        });
                    }
                    else if ( DungeonStage.IsAllShurenCleared(doc) && HSDLocalScene.doc.CurrentDungeonType == DungeonStage.DungeonType.Shuren &&  !hearingResetShuren )
                    {
                        // When every Shuren is cleared and the offer has not been answered since
                        // the last type switch, skit806 leads into the reset window, which shows
                        // the current mana stone count. Cancel hides the panel and marks the offer
                        // as answered.
                        StartSkit("skit806", LocalState.None, () =>
                        {
                            ShurenResetWindow.OnSubmitted = () => {
                                processShurenReset();
                            };

                            ShurenResetWindow.OnCanceled = () =>
                            {
                                LocalMonoExt.SetGameObjectActive(StatusParameters, false);
                                LocalMonoExt.SetGameObjectActive(Fader, false);
                                hearingResetShuren = true;
                                state = LocalState.Playing;
                            };

                            ShurenResetWindow.SetActiveAndStart("300マナストーンで\n修練場の状態をリセットしますか？\n（＋修練の鍵10個をプレゼント）\n\n※毎週月曜日のAM4:00に\n自動でリセットされます。",
                            () =>
                                {
                                    Fader.PushPlayHalfBlack(-130f);
                                    StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
                                    LocalMonoExt.SetGameObjectActive(StatusParameters, true);
                                    state = LocalState.ShurenResetWindowPlaying;
                                });

                        });
                    }
                    else
                    {
                        // A pending scenario event plays skit019 and clears its preference when it
                        // ends; a pending scenario dialog clears its preference and shows the
                        // end-of-scenario OK box. The touch handling below still runs in this
                        // frame.
                        if (PlayerPrefs.GetInt(BCPPKeys.LastScenarioEvent, 0) == 1)
                        {
                            state = LocalState.None;
                            StartSkit("skit019", LocalState.Playing, () =>
                            {
                                PlayerPrefs.SetInt(BCPPKeys.LastScenarioEvent, 0);
                                PlayerPrefs.Save();
                            });
                        }
                        else if (PlayerPrefs.GetInt(BCPPKeys.LastScenarioDialog, 0) == 1)
                        {
                            state = LocalState.None;
                            procLastScenarioWindow();

                        }

                        // Regular input: tap routing, the global menu chain and both tables get
                        // their frame.
                        LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", UICamera);

                        InputExt.MouseProcessIfDownChain(Camera.main, SsGlobalMenu.MouseProc);
                        table.OnFrame();
                        charTable.OnFrame();

                        // The right and left category buttons cycle the dungeon type. After the
                        // blink, the list is hidden, the type is switched, buttons and banner are
                        // redrawn, new stars and crowns are cleared, the reset offer is re-armed,
                        // the cursor is placed again and the list is rebuilt. The left check sits
                        // in the else branch, so only one button is handled per frame.
                        if (InputExt.MouseProcessIfDown(Camera.main, StageSwitchButtonR.CheckPointForInput))
                        {
                            StageSwitchButtonR.BlinkWholeSprite(this, false, () =>
                            {
                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                SSDSBC.ForceVisibleAllDungeon(false);
                                HSDLocalScene.doc.SwitchDungeonSelectTypeRight();
                                SetStageSwitchButtonSprite(StageSwitchButtonR, StageSwitchButtonL, HSDLocalScene.doc.CurrentDungeonType, TitleBanner);
                                SSDSBC.ClearAllStageNewStarsAndCrown();
                                hearingResetShuren = false;
                                RedrawPageForDungeonCursor();
                                SSDSBC.ChangeList();
                            });
                        }
                        else
                        {
                            if (InputExt.MouseProcessIfDown(Camera.main, StageSwitchButtonL.CheckPointForInput))
                            {
                                StageSwitchButtonL.BlinkWholeSprite(this, false, () =>
                                {
                                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                    SSDSBC.ForceVisibleAllDungeon(false);
                                    HSDLocalScene.doc.SwitchDungeonSelectTypeLeft();
                                    SetStageSwitchButtonSprite(StageSwitchButtonR, StageSwitchButtonL, HSDLocalScene.doc.CurrentDungeonType, TitleBanner);
                                    SSDSBC.ClearAllStageNewStarsAndCrown();
                                    hearingResetShuren = false;
                                    RedrawPageForDungeonCursor();
                                    SSDSBC.ChangeList();
                                });
                            }

                            // Press on the stage list: bt_hint opens an OK box with the current
                            // stage's hint, and bt_quest opens the quest window for
                            // selectedDungeonId with its quest states, descriptions, rewards and
                            // beat progress.
                            InputExt.MouseProcessIfDownMultiKeyCallBack(Camera.main,
                                (pos) =>
                                {
                                    string ss = SSDSBC.TouchProcForSS(pos, out spriteForCommand);

                                    if (ss == "bt_hint")
                                    {
                                        spriteForCommand.BlinkSprite(this, "bt_hint", false, () =>
                                            {
                                                Fader.PushPlayHalfBlack(-100f);
                                                string hint = DungeonStage.GetStageHint(doc.CurrentTryingStageId);
                                                state = LocalState.None;
                                                MessageBoxOKOnly.OnWindowClosed = () =>
                                                        {
                                                            Fader.gameObject.SetActive(false);
                                                            state = LocalState.Playing;
                                                        };
                                                MessageBoxOKOnly.SetActiveAndStart(hint,
                                                    () =>
                                                    {
                                                        state = LocalState.OKMessageOpening;
                                                    });
                                            });
                                    }
                                    else if (ss == "bt_quest")
                                    {
                                        spriteForCommand.BlinkSprite(this, "bt_quest", false, () =>
                                        {
                                            Fader.PushPlayHalfBlack(-90f);
                                            state = LocalState.None;
                                            QuestWindow.OnWindowClosed = () =>
                                            {
                                                Fader.PopPlayHalfBlack();
                                                Fader.gameObject.SetActive(false);
                                                state = LocalState.Playing;
                                            };
                                            // CheckQuestState receives a new three-element array
                                            // on every open.
                                            QuestWindow.OpenWindow(QuestMaster.CheckQuestState(selectedDungeonId, GetLocalDocuments(), new int[3]),
                                                QuestMaster.GetQuestDescriptions(selectedDungeonId),
                                                QuestMaster.GetQuestRewards(selectedDungeonId),
                                                QuestMaster.ProgressQuestBeatCount(selectedDungeonId, doc),
                                                () =>
                                                {
                                                    state = LocalState.QuestWindowOpened;
                                                }
                                            );
                                        });
                                    }
                                }
                             );

                            // Release events are passed to the stage list's own handler.
                            string ss2 = InputExt.MouseProcessIfUpMultiKey(Camera.main,
                            (pos) =>
                           {
                               return SSDSBC.TouchProcForSSUp(pos);
                           }
                            );
                        }
                    }
                }
                break;
            // The back key closes the OK box; otherwise presses go to the box and then to the
            // global menu chain.
            case LocalState.OKMessageOpening:

                if (InputExt.IfBackKeyProcess())
                {
                    MessageBoxOKOnly.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDown(Camera.main, (MessageBoxOKOnly.MouseProc));
                InputExt.MouseProcessIfDownChain(Camera.main, SsGlobalMenu.MouseProc);
                break;
            // Verify window open: the HP gauge is redrawn and the three boost item timers advance
            // each frame. The back key goes to the OK box when it is shown and to the verify
            // window otherwise; the recover button is tried only when the verify window did not
            // take the press and is no longer opening.
            case LocalState.ReadyWindow:
                processRedrawHPGauge();
                CharaVerify.ClockBoostItemHours(1);
                CharaVerify.ClockBoostItemHours(2);
                CharaVerify.ClockBoostItemHours(3);

                if (InputExt.IfBackKeyProcess())
                {
                    if (MessageBoxOKOnly.MainSprite.IsGameObjectActive())
                    {
                        MessageBoxOKOnly.BackKeyProcess();
                    }
                    else
                    {
                        CharaVerify.BackKeyProcess();
                    }
                    return;
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, CharaVerify.MouseProc))
                {
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, HPGauge.RecoverButtonSprite.CheckPointForInput))
                {
                    if (!CharaVerify.OpeningWindow)
                    {
                        procRecoverHP();
                    }
                }
                break;

            case LocalState.RecoverMethod:
                if (InputExt.IfBackKeyProcess())
                {
                    HealWindow.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDown(Camera.main, HealWindow.MouseProc);
                break;
            // Both confirm states route to Window01, whose callbacks were set by procRecoverHP or
            // SetMoveShopState.
            case LocalState.ConfirmRecover:
                if (InputExt.IfBackKeyProcess())
                {
                    Window01.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
                break;
            case LocalState.ConfirmMoveShop:
                if (InputExt.IfBackKeyProcess())
                {
                    Window01.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
                break;
            case LocalState.DisplayDetail:
                CharaDetailProc();
                break;
            case LocalState.PassiveDetail:
                PassiveDetailProc();
                break;
            // Same timers and back key routing as ReadyWindow. A press goes first to the boost
            // item window, then to the verify window, then to the OK box, stopping at the first
            // that takes it.
            case LocalState.SelectBoostItem:
                CharaVerify.ClockBoostItemHours(1);
                CharaVerify.ClockBoostItemHours(2);
                CharaVerify.ClockBoostItemHours(3);
                if (InputExt.IfBackKeyProcess())
                {
                    if (MessageBoxOKOnly.MainSprite.IsGameObjectActive())
                    {
                        MessageBoxOKOnly.BackKeyProcess();
                    }
                    else
                    {
                        CharaVerify.BackKeyProcess();
                    }

                    return;
                }

                InputExt.MouseProcessIfDownChain(Camera.main, SsGlobalMenu.MouseProc);
                if (InputExt.MouseProcessIfDown(Camera.main, CharaVerify.MouseProcForBoostItemWindow))
                {
                    break;
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, CharaVerify.MouseProc))
                {
                    break;
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, MessageBoxOKOnly.MouseProc))
                {
                }
                break;
            case LocalState.QuestWindowOpened:
                if (InputExt.IfBackKeyProcess())
                {
                    QuestWindow.BackKeyProcess();
                    return;
                }

                InputExt.MouseProcessIfDown(Camera.main, QuestWindow.MouseProc);
                InputExt.MouseProcessIfDownChain(Camera.main, SsGlobalMenu.MouseProc);
                break;
            // The unlock states only start the animation; the methods set None at once, so each
            // runs for one frame.
            case LocalState.PlayUnlockAnime:

                playingUnlockAnime();
                break;
            case LocalState.DisplayLockedWarning:
                InputExt.MouseProcessIfDown(Camera.main, MessageBoxOKOnly.MouseProc);
                break;
            case LocalState.PromptUseKey:
                InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
                break;
            case LocalState.PlayingUnlockKey:
                playingUnlockKey();
                break;
            // Any press or the back key closes the drop info, undoes the fader and returns to
            // Playing; until then only the global menu takes input.
            case LocalState.DisplayDropInfo:
                if (InputExt.InputAnyFirstDown() || InputExt.IfBackKeyProcess())
                {
                    state = LocalState.None;
                    Fader.PopPlayHalfBlack();
                    Fader.gameObject.SetActive(false);
                    ForDisplay.CloseInfo();
                    ForDisplay.EqSkill.SetWindowActive(false);
                    state = LocalState.Playing;
                    return;
                }
                else
                {
                    InputExt.MouseProcessIfDownChain(Camera.main, SsGlobalMenu.MouseProc);
                }
                break;

            // ===============  here down charactor select  ======================= //
            case LocalState.SelectCharactor:
                // Close button or back key: the cell index is copied before the blink. If no cell
                // was tapped since the list opened, the list closes and ReadyWindow resumes;
                // otherwise processForChangeChara applies the highlighted character.
                if (InputExt.MouseProcessIfDown(Camera.main, ScrollCharaSelect.CheckCloseButton) || InputExt.IfBackKeyProcess())
                {
                    int tmpLatestTappedCell = latestTappedCell;
                    LssProc.BlinkWholeSprite(ScrollCharaSelect.CloseButton, PersistentSingleton, false, () =>
                    {
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                        if (tmpLatestTappedCell < 0)
                        {
                            Fader.PopPlayHalfBlack();
                            ScrollCharaSelect.CloseButton.gameObject.SetActive(false);
                            ScrollCharaSelect.SetMouseRelease();
                            ScrollCharaSelect.gameObject.SetActive(false);
                            ScrollCharaSelect.ReleaseAssetBundleObjects();
                            state = LocalState.ReadyWindow;
                        }
                        else
                        {
                            processForChangeChara(latestTappedCell);
                        }
                    });

                    return;
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, ScrollCharaSelect.CheckCellsButton))
                {
                }
                // The list scrolls and receives taps each frame; cell taps arrive through
                // OnCharaCellTapped.
                ScrollCharaSelect.OnFrame();
                LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
                break;

            // ===============  here down change equip ======================= //

            case LocalState.ChangeEquip:
                // Close restores the saved state and character without saving. Submit applies the
                // equip choice, saves the local document, restores state and character, and
                // rebuilds the list.
                InputExt.MouseProcessIfDown(Camera.main, EquipWindow.MouseProc);

                if (InputExt.MouseProcessIfDown(Camera.main, EquipWindow.CheckCloseButton))
                {
                    EquipWindow.gameObject.SetActive(false);
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                    state = prevState;
                    HSDLocalScene.doc.SetCurrentCharId(prevCharId);
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, EquipWindow.CheckSubmitButton))
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                    LssProc.BlinkSpritesForUI(EquipWindow.SubmitButton, this, parts, () =>
                    {
                        GetLocalDocuments().ModifyEquipState(EquipWindow.WindowState, EquipWindow.GetCanEquipAllSlectedInTab());
                        SaveLocalDocument();
                        state = prevState;
                        HSDLocalScene.doc.SetCurrentCharId(prevCharId);
                        ScrollCharaSelect.ReloadAll();
                        ScrollCharaSelect.OnCreateAll();
                        EquipWindow.gameObject.SetActive(false);
                    });
                }
                break;
            // The skit player reads input and advances each frame until its finish callback sets
            // the next state.
            case LocalState.PlayingSkit:
                skitPlayer.OnFrame();
                break;
            // Dialog states: the back key goes to the dialog's own back handler, and presses go to
            // its mouse handler.
            case LocalState.Window04Playing:

                if (InputExt.IfBackKeyProcess())
                {
                    ImageDialog.BackKeyProcess();
                    break;
                }

                InputExt.MouseProcessIfDown(Camera.main, (v) =>
                    {
                        return ImageDialog.MouseProc(v);
                    });
                break;
            case LocalState.Window02Playing:
                if (InputExt.IfBackKeyProcess())
                {
                    MessageBoxOKOnly.BackKeyProcess();
                    break;
                }
                InputExt.MouseProcessIfDown(Camera.main, MessageBoxOKOnly.MouseProc);
                break;
            case LocalState.Window01Playing:
                if (InputExt.IfBackKeyProcess())
                {
                    Window01.BackKeyProcess();
                    break;
                }
                InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
                break;
            case LocalState.ShurenResetWindowPlaying:
                if (InputExt.IfBackKeyProcess())
                {
                    ShurenResetWindow.BackKeyProcess();
                    break;
                }
                InputExt.MouseProcessIfDown(Camera.main, ShurenResetWindow.MouseProc);
                break;
            // First step of the category tutorial: the right button switches type, and the guide
            // is hidden during skit9171, then moved to the left button's text part.
            case LocalState.WaitingTutorialEventButtonTap:
                if (InputExt.MouseProcessIfDown(Camera.main, StageSwitchButtonR.CheckPointForInput))
                {
                    StageSwitchButtonR.BlinkWholeSprite(this, false, () =>
                    {
                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                        SSDSBC.ForceVisibleAllDungeon(false);
                        HSDLocalScene.doc.SwitchDungeonSelectTypeRight();
                        SetStageSwitchButtonSprite(StageSwitchButtonR, StageSwitchButtonL, HSDLocalScene.doc.CurrentDungeonType, TitleBanner);
                        SSDSBC.ClearAllStageNewStarsAndCrown();
                        hearingResetShuren = false;
                        RedrawPageForDungeonCursor();
                        SSDSBC.ChangeList();
                        tutorialGuideObj.gameObject.SetActive(false);
                        StartSkit("skit9171", LocalState.WaitingTutorialEventEnd, () =>
                        {
                            tutorialGuideObj.gameObject.SetActive(true);
                            tutorialGuideObj.transform.SetParent(StageSwitchButtonL.gameObject.transform, false);
                            tutorialGuideObj.Set2DPosition(StageSwitchButtonL.GetCenterOfPart("text"));
                            tutorialGuideObj.SetLocalPosition(tutorialGuideObj.transform.localPosition.x, tutorialGuideObj.transform.localPosition.y, -50f);
                            tutorialGuideObj.GetComponent<SsSprite>().Play();
                        });
                    });
                }
                break;
            // Second step: the left button saves the TutorialDungeonCategory flag, and on success
            // switches back to the previous type, hides the guide and returns to Playing.
            case LocalState.WaitingTutorialEventEnd:
                if (InputExt.MouseProcessIfDown(Camera.main, StageSwitchButtonL.CheckPointForInput))
                {
                    StageSwitchButtonL.BlinkWholeSprite(this, false, () =>
                    {
                        BCConnectFlow.AddServerFlag(this, doc, "TutorialDungeonCategory",
                            (ibo, ihe) =>
                            {
                                tutorialGuideObj.SetActive(false);
                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                SSDSBC.ForceVisibleAllDungeon(false);
                                HSDLocalScene.doc.SwitchDungeonSelectTypeLeft();
                                SetStageSwitchButtonSprite(StageSwitchButtonR, StageSwitchButtonL, HSDLocalScene.doc.CurrentDungeonType, TitleBanner);
                                SSDSBC.ClearAllStageNewStarsAndCrown();
                                hearingResetShuren = false;
                                RedrawPageForDungeonCursor();
                                SSDSBC.ChangeList();
                                state = LocalState.Playing;
                            },
                            (ier) =>
                            {
                                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), ier);
                            }
                        );
                    });
                }
                break;
            // Tutorial wait states accept only the guided button and ignore all other input.
            case LocalState.WaitingMedalTutorial:
                InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.CheckGlobalMenuShop);
                break;
            case LocalState.WaitingGouseiTutorial:
                InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.CheckGlobalMenuItem);
                break;
            case LocalState.WaitingTutorialDungeonKettei:
                InputExt.MouseProcessIfDownMultiKey(Camera.main, SSDSBC.TouchProcForDepartureTutorial);
                break;
            case LocalState.WaitingTutorialDeparture:
                InputExt.MouseProcessIfDown(Camera.main, CharaVerify.MouseProcForDepartureTutorial);
                break;
        }
    }

    /// <summary>
    /// Close or back fades the detail view out, restores the close button's depth and returns to
    /// the list. A press that the detail view takes opens the passive skill window above a deeper
    /// fader and moves the close button along with it.
    /// </summary>
    void CharaDetailProc()
    {
        if (InputExt.MouseProcessIfDown(Camera.main, ScrollCharaSelect.CheckCloseButton) || InputExt.IfBackKeyProcess())
        {
            state = LocalState.None;

            LssProc.BlinkSpritesForUI(ScrollCharaSelect.CloseButton, this, new string[] { "part 1", "part 2", "icon" }, () =>
            {
                DetailRoot.FadeOut(() =>
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                    Fader.PopPlayHalfBlack();
                    ScrollCharaSelect.CloseButton.SetLocalPositionZ(-250f);
                    DetailRoot.gameObject.SetActive(false);
                    EnsureRelease();
                    state = LocalState.SelectCharactor;
                });
            });

            return;
        }


        else if (InputExt.MouseProcessIfDown(Camera.main, DetailRoot.MouseProc))
        {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            ScrollCharaSelect.CloseButton.SetLocalPositionZ(-330f);
            Fader.PushPlayHalfBlack(-350f);
            state = LocalState.None;
            DetailRoot.PassiveDetail.gameObject.SetActive(true);
            DetailRoot.PassiveDetail.StartWindow(() =>
            {
                state = LocalState.PassiveDetail;
            });
            return;
        }
    }

    /// <summary>
    /// Any press or the back key closes the passive window; when it has closed, state returns to
    /// DisplayDetail and the fader pushed on opening is undone.
    /// </summary>
    void PassiveDetailProc()
    {
        if (InputExt.InputAnyFirstDown() || InputExt.IfBackKeyProcess())
        {
            state = LocalState.None;
            DetailRoot.PassiveDetail.CloseWindow(() =>
            {
                state = LocalState.DisplayDetail;

                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                DetailRoot.PassiveDetail.gameObject.SetActive(false);
                Fader.PopPlayHalfBlack();
                ScrollCharaSelect.CloseButton.SetLocalPositionZ(-500f);
            });
        }
    }

    /// <summary>
    /// The preference is cleared before the box is shown, so the end-of-scenario message appears
    /// once per setting of the flag.
    /// </summary>
    void procLastScenarioWindow()
    {
        PlayerPrefs.SetInt(BCPPKeys.LastScenarioDialog, 0);
        PlayerPrefs.Save();

        MessageBoxOKOnly.OnWindowClosed = () =>
        {
            LocalMonoExt.SetGameObjectActive(Fader, false);
            state = DungeonSelectScene.LocalState.Playing;
        };
        MessageBoxOKOnly.SetActiveAndStart("現在配信中のシナリオは\nここまでです。\n続きが配信されるまで\nイベントダンジョンを\nお楽しみください。",
            () =>
            {
                Fader.PushPlayHalfBlack(-130f);
                state = LocalState.Window02Playing;
            }
        );
    }

    public static bool IsGouseiTutorialSkitPassed()
    {
        return isGouseiTutorialSkitPassed;
    }

    void processRedrawHPGauge()
    {
        CaravanScene.ProcessRedrawHPGauge(doc, HPGauge);
    }

    /// <summary>
    /// Redraws the cell of every currently available Shuren with its new state, then places the
    /// cursor again and rebuilds the list.
    /// </summary>
    void redrawAfterShurenReset()
    {
        List<DungeonStage.DungeonEntry> availableShurens = DungeonStage.GetCurrentAvailableDungeonList(DungeonStage.DungeonType.Shuren);
        foreach (DungeonStage.DungeonEntry de in availableShurens)
        {
            int stateShuren = DungeonStage.GetDungeonState(doc, de.did);
            int index = DungeonStage.DungeonIdToListIndex(de.did, doc.LoadedCurrentDungeons);
            SSDSBC.AnyDungeonCellUpdate(stateShuren, index, de.did);
        }
        RedrawPageForDungeonCursor();
        SSDSBC.ChangeList();
    }

    /// <summary>
    /// Consumes InitialSelected. When it is set, the cursor goes to the dungeon and stage whose
    /// stars changed in the last run; otherwise it goes to the remembered ids for this type.
    /// </summary>
    void RedrawPageForDungeonCursor()
    {
        if (!CheckAndResetGameSessionStoreA(GameSessionKeyInitialSelected))
        {
            logicSetCursorIfSessionFalse();
        }
        else
        {
            logicSetCursorIfSessionTrue();
        }
    }

    /// <summary>
    /// With no remembered dungeon (-1), the latest opened one is used. Event dungeons fall back to
    /// the first dungeon when the remembered index no longer maps to an available one, Shuren falls
    /// back when the remembered one fails its clear condition, and Normal and any other type use
    /// the remembered ids directly.
    /// </summary>
    void logicSetCursorIfSessionFalse()
    {
        int latestDid = getLatestDid();
        if (latestDid < 0)
        {
            defaultWayToSelectDungeon();
        }
        else
        {
            int index = DungeonStage.DungeonIdToListIndex(latestDid, doc.LoadedCurrentDungeons);
            switch (doc.CurrentDungeonType)
            {
                case DungeonStage.DungeonType.EventDungeon:
                    int availableId = DungeonStage.IndexToAvailableDungeonId(index, doc.LoadedCurrentDungeons);
                    if (availableId < 0)
                    {
                        planeWayToSelectDungeon();
                    }
                    else
                    {
                        logicSetCursorPosIfSessionFalse(index, latestDid);
                    }
                    break;
                case DungeonStage.DungeonType.Shuren:
                    bool isShurenAvailable = DungeonStage.CheckClearCondition(latestDid, doc);
                    if (!isShurenAvailable)
                    {
                        planeWayToSelectDungeon();
                    }
                    else
                    {
                        logicSetCursorPosIfSessionFalse(index, latestDid);
                    }
                    break;
                case DungeonStage.DungeonType.Normal:
                default:
                    logicSetCursorPosIfSessionFalse(index, latestDid);
                    break;
            }
        }
    }

    /// <summary>
    /// The stage list's selectedDungeonId and the index come from the dungeon whose stars changed,
    /// while the fallback checks and the selected id passed on use the remembered dungeon for this
    /// type.
    /// </summary>
    void logicSetCursorIfSessionTrue()
    {
        int latestDid = getLatestDid();
        MainGameData mgd = GetMainGameData();
        SSDSBC.selectedDungeonId = mgd.ModifyStageStarsDungeonId;
        int index = DungeonStage.DungeonIdToListIndex(mgd.ModifyStageStarsDungeonId, doc.LoadedCurrentDungeons);
        switch (doc.CurrentDungeonType)
        {
            case DungeonStage.DungeonType.EventDungeon:
                int availableId = DungeonStage.IndexToAvailableDungeonId(index, doc.LoadedCurrentDungeons);
                if (availableId < 0)
                {
                    planeWayToSelectDungeon();
                }
                else
                {
                    logicSetCursorPosIfSessionTrue(index, latestDid);
                }
                break;
            case DungeonStage.DungeonType.Shuren:
                bool isShurenAvailable = DungeonStage.CheckClearCondition(latestDid, doc);
                if (!isShurenAvailable)
                {
                    planeWayToSelectDungeon();
                }
                else
                {
                    logicSetCursorPosIfSessionTrue(index, latestDid);
                }
                break;
            case DungeonStage.DungeonType.Normal:
            default:
                logicSetCursorPosIfSessionTrue(index, latestDid);
                break;
        }
    }

    /// <summary>
    /// nextIndex is the stage index of the changed stage plus one: for a changed stage at index 2,
    /// the star setup receives 3 and the reveal setup receives 4. Each setup is prepared only when
    /// its session key is set; OnPlayerUpdate consumes the keys later.
    /// </summary>
    void logicSetCursorPosIfSessionTrue(int index, int did)
    {
        MainGameData mgd = GetMainGameData();
        selectedDungeonId = did;
        SSDSBC.SetInitialPosition(index, mgd.ModifyStageStarsStageId);
        SSDSBC.selectedDungeonId = did;
        int nextIndex = DungeonStage.GetStageIndex(mgd.ModifyStageStarsDungeonId, mgd.ModifyStageStarsStageId) + 1;
        if (CheckGameSessionStoreA(GameSessionKeyInitialSelectedAndStar))
        {
            SSDSBC.SetReadyStageValueStarAndCrown(mgd.ModifyStageStarsBefore, nextIndex);
        }
        if (CheckGameSessionStoreA(GameSessionKeyRevealNextStage))
        {
            // The reveal callback moves the initial position to the list index after the
            // remembered dungeon and the stage id after the remembered one.
            SSDSBC.SetReadyRevealNextStage(nextIndex + 1, () =>
            {
                selectedDungeonId = did;
                int newIndex = DungeonStage.DungeonIdToListIndex(did, doc.LoadedCurrentDungeons);
                // 1番左のステージリストを表示
                SSDSBC.SetInitialPosition(newIndex + 1, getLatestSid() + 1);
                SSDSBC.selectedDungeonId = did;
            });
        }
    }

    /// <summary>
    /// Places the cursor on the remembered stage of the given dungeon.
    /// </summary>
    void logicSetCursorPosIfSessionFalse(int index, int did)
    {
        selectedDungeonId = did;
        SSDSBC.SetInitialPosition(index, getLatestSid());
        SSDSBC.selectedDungeonId = did;
    }

    /// <summary>
    /// Remembered dungeon id for the current type, or -1 when none has been stored; getLatestSid
    /// does the same for stages.
    /// </summary>
    public int getLatestDid()
    {
        MainGameData mgd = GetMainGameData();
        Dictionary<DungeonStage.DungeonType, int> latestIds = mgd.LatestDungeonIds;
        if (!latestIds.ContainsKey(doc.CurrentDungeonType))
        {
            return -1;
        }
        else
        {
            return latestIds[doc.CurrentDungeonType];
        }
    }

    public int getLatestSid()
    {
        MainGameData mgd = GetMainGameData();
        Dictionary<DungeonStage.DungeonType, int> latestIds = mgd.LatestStageIds;
        if (!latestIds.ContainsKey(doc.CurrentDungeonType))
        {
            return -1;
        }
        else
        {
            return latestIds[doc.CurrentDungeonType];
        }
    }

    /// <summary>
    /// Replaces Window01's callbacks with a go-to-shop confirmation: submit loads the shop wait
    /// scene, and cancel hides the fader and returns to ReadyWindow.
    /// </summary>
    private void SetMoveShopState()
    {
        state = LocalState.None;
        Window01.OnSubmitted = () =>
        {
            WaitingScene.LoadWaitSceneForShopMoney();
        };
        Window01.OnCanceled = () =>
        {
            LocalMonoExt.SetGameObjectActive(Fader, false);
            state = LocalState.ReadyWindow;
        };
        Window01.SetActiveAndStart("マナストーンが不足しています。\nショップへ行きますか？",
                () =>
                {
                    state = LocalState.ConfirmMoveShop;
                }
            );
    }

    /// <summary>
    /// Runs only while the recover button is shown. The heal window offers a video ad, when one can
    /// play, or a potion. The active status is read once after the blink, so the max HP used to
    /// redraw the gauge is the current character's at that moment.
    /// </summary>
    void procRecoverHP()
    {
        if (HPGauge.RecoverButtonSprite.gameObject.activeSelf)
        {
            state = LocalState.None;

            LssProc.BlinkSpritesForUI(HPGauge.RecoverButtonSprite, this, HPGauge.RecBtnUIPartsName, () =>
            {
                var cstatus = CharactorMaster.GetActiveStatus(HSDLocalScene.doc, HSDLocalScene.doc.CurrentCharId, HSDLocalScene.doc.CurrentLevel);
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                Fader.PushPlayHalfBlack(-110f);
                HealWindow.OnCanceled = () =>
                {
                    Fader.PopPlayHalfBlack();
                    state = LocalState.ReadyWindow;
                };

                // After the ad callback, UseMovie restores full HP on the server; the reply
                // refreshes the character list, and the local ad count is decreased.
                HealWindow.OnMovieAd = () =>
                {
                    state = LocalState.None;
                    UnityAdsManager.ThisInstance.ShowAdOnRecover((cb) =>
                    {
                        HCObjectsExchange cmd = new HCObjectsExchange();
                        cmd.UseMovie(this, doc.GetCurrentChara().CharObjId, (bo, he) =>
                        {
                            UA.CustomForFlag("Recover", "DungeonSelect", "Movie");
                            HSDLocalScene.doc.RecoverCurrentCharHPFull(GetMainGameData());
                            HSDLocalScene.doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(bo)));
                            HSDLocalScene.doc.DecrAdMovieCount();
                            HPGauge.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cstatus.TotalMaxHP);
                            HPGauge.SetRecoverButtohSpriteVisible(false);
                            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
                            Fader.PopPlayHalfBlack();
                            state = LocalState.ReadyWindow;

                        },
                        (err) =>
                        {
                            GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(7), err);
                        });
                    });
                };


                // Chooses what to spend in a fixed order: free potions while any remain, then a
                // limited-time recovery item, then consumable 0, then 100 mana stones. Each option
                // sets Window01's submit callback and text, while cancel is shared; state becomes
                // ConfirmRecover whichever option applies.
                HealWindow.OnUsePotion = () =>
                {
                    Window01.OnCanceled = () =>
                    {
                        Fader.PopPlayHalfBlack();
                        state = LocalState.ReadyWindow;
                    };

                    if (doc.FreePotionRemain > 0)
                    {
                        Window01.OnSubmitted = () =>
                        {
                            state = LocalState.None;
                            HCObjectsExchange cmd = new HCObjectsExchange();
                            cmd.UseFreeRecover(this, doc.GetCurrentChara().CharObjId, (bo, he) =>
                            {
                                UA.CustomForFlag("Recover", "DungeonSelect", "Free");
                                // The remaining free count is decreased only after the server
                                // accepts the request.
                                HSDLocalScene.doc.FreePotionRemain--;
                                doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(bo)));
                                HSDLocalScene.doc.RecoverCurrentCharHPFull(GetMainGameData());
                                HPGauge.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cstatus.TotalMaxHP);
                                HPGauge.SetRecoverButtohSpriteVisible(false);
                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
                                Fader.PopPlayHalfBlack();
                                state = LocalState.ReadyWindow;
                            },
                            (err) =>
                            {
                                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(8), err);
                            });
                        };
                        Window01.SetActiveAndStart(string.Format("無料回復薬を使用して\nHPを回復しますか？\n（あと{0}回）", HSDLocalScene.doc.FreePotionRemain),
                                () =>
                                {

                                }
                            );
                    }
                    else if (HSDLocalScene.doc.ExistKigenAriKaihuku())
                    {
                        Debug.Log("期限あり回復薬を使用します");
                        Window01.OnSubmitted = () =>
                        {
                            state = LocalState.None;
                            string kaiid = HSDLocalScene.doc.GetKigenAriKaihukuId();
                            HCObjectsExchange cmd = new HCObjectsExchange();
                            cmd.UseLimiedRecoverItem(this, kaiid, doc.GetCurrentChara().CharObjId, (bo, he) =>
                            {
                                UA.CustomForFlag("Recover", "DungeonSelect", "Item");
                                HSDLocalScene.doc.UseKigenAriKaihuku(kaiid);
                                doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(bo)));
                                HSDLocalScene.doc.RecoverCurrentCharHPFull(GetMainGameData());
                                HPGauge.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cstatus.TotalMaxHP);
                                HPGauge.SetRecoverButtohSpriteVisible(false);
                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
                                Fader.PopPlayHalfBlack();
                                state = LocalState.ReadyWindow;
                            },
                            (err) =>
                            {
                                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(9), err);
                            });
                        };

                        Window01.SetActiveAndStart("回復薬を使用してHPを回復しますか？",
                                () =>
                                {

                                }
                            );
                    }
                    else if (HSDLocalScene.doc.Consumables[0] > 0)
                    {
                        Window01.OnSubmitted = () =>
                        {
                            state = LocalState.None;
                            var cst = HSDLocalScene.doc.Consumables;
                            // Here the consumable count is decreased locally before the server
                            // call is made.
                            --(cst[0]);
                            HCObjectsExchange cmd = new HCObjectsExchange();
                            cmd.UseConsumable(this, 0, doc.GetCurrentChara().CharObjId, (bo, he) =>
                            {
                                HSDLocalScene.doc.RecoverCurrentCharHPFull(GetMainGameData());
                                HPGauge.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cstatus.TotalMaxHP);
                                HPGauge.SetRecoverButtohSpriteVisible(false);
                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
                                Fader.PopPlayHalfBlack();
                                state = LocalState.ReadyWindow;
                            },
                            (err) =>
                            {
                                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(10), err);
                            });

                        };

                        Window01.SetActiveAndStart("回復薬を使用してHPを回復しますか？",
                            () =>
                            {

                            }
                        );
                    }
                    else
                    {
                        Window01.OnSubmitted = () =>
                        {
                            state = LocalState.None;
                            // The stone balance is checked when the player confirms; with fewer
                            // than 100 stones, the shop prompt takes over Window01.
                            if (HSDLocalScene.doc.Mahouseki >= 100)
                            {
                                HCObjectsExchange cmd = new HCObjectsExchange();
                                cmd.UseManaStoneForRecover(this, doc.GetCurrentChara().CharObjId, (bo, he) =>
                                {
                                    UA.CustomForFlag("Recover", "DungeonSelect", "ManaStone");
                                    HSDLocalScene.doc.ConsumeMahouseki(100);
                                    HSDLocalScene.doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(bo)));
                                    HSDLocalScene.doc.RecoverCurrentCharHPFull(GetMainGameData());
                                    HPGauge.SetHP(doc, GetMainGameData(), doc.GetCurrentChara(), cstatus.TotalMaxHP);
                                    HPGauge.SetRecoverButtohSpriteVisible(false);
                                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE06);
                                    Fader.PopPlayHalfBlack();
                                    state = LocalState.ReadyWindow;
                                },
                                (err) =>
                                {
                                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(11), err);
                                });
                            }
                            else
                            {
                                SetMoveShopState();

                            }
                        };

                        Window01.SetActiveAndStart("100マナストーンを使用して\nHPを回復しますか？",
                                () =>
                                {

                                }
                            );
                    }

                    state = LocalState.ConfirmRecover;
                };

                // The heal window text is the recover_free entry of the localized caravan table
                // for the system language.
                HealWindow.SetActiveAndStart(LocalizedResourceLoader.LoadStringAsCSVKVTable("AppUI/String/caravan", Application.systemLanguage)["recover_free"],
                    () =>
                    {
                        state = LocalState.RecoverMethod;
                    },
                    UnityAdsManager.CanPlayMovie(doc)
                );
            }
            );
        }
    }

    /// <summary>
    /// Flips the flag for item n and redraws its decided icon.
    /// </summary>
    void SetUseBoostItemFlag(int n)
    {
        if (GetMainGameData().GetUseBoostItemFlag(n))
        {
            GetMainGameData().SetBoostItemFlag(n, false);
        }
        else
        {
            GetMainGameData().SetBoostItemFlag(n, true);
        }

        CharaVerify.SetBoostItemIconDecided(n);
    }

    /// <summary>
    /// An item with no stock opens the purchase hint and is refused. An item whose recorded time is
    /// one hour or less before now is also refused: 30 minutes ago gives 0.5 hours and false, 90
    /// minutes ago gives 1.5 and true. The time check is skipped when no times are recorded.
    /// </summary>
    bool canChooseBoostItem(int n)
    {

        if (doc.Consumables[n] <= 0)
        {
            EmptyBoostItem();
            return false;
        }

        DateTime nowDateTime = DateTime.UtcNow;

        if (doc.BoostItemTime.Count > 0)
        {
            if ((nowDateTime - UnixEpochTimeLogic.CreateDateTime(doc.BoostItemTime[n])).TotalHours <= 1)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Closing the box returns to ReadyWindow with the fader at half black again.
    /// </summary>
    void EmptyBoostItem()
    {
        state = LocalState.None;
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);

        MessageBoxOKOnly.OnWindowClosed = () =>
        {
            Fader.PlayHalfBlack(-90f);
            state = LocalState.ReadyWindow;
        };
        MessageBoxOKOnly.SetActiveAndStart("ブーストアイテムは\nメニューの『アイテム』内で\n購入できます。\n\n※購入にはマナストーンが\n必要です。",
        () =>
        {
            Fader.PushPlayHalfBlack(-130f);
            state = LocalState.Window02Playing; ;
        }
        );
    }

    /// <summary>
    /// Plays the unlock effect once; when it ends, the sprite is hidden, released and cleared, and
    /// the scene returns to Playing.
    /// </summary>
    void playingUnlockKey()
    {
        state = LocalState.None;
        unlockAnimeSprite.PlayCount = 1;
        unlockAnimeSprite.AnimationFinished = (sss) =>
            {
                unlockAnimeSprite.SetGameObjectActive(false);
                unlockAnimeSprite.ReleaseOnfinished();
                unlockAnimeSprite = null;
                state = LocalState.Playing;
            };
        unlockAnimeSprite.Play();
    }

    /// <summary>
    /// Same one-shot play as playingUnlockKey. When it ends, a latest opened dungeon that is a
    /// Shuren also has its cell redrawn with its current state, and the dungeon reveal key is
    /// cleared.
    /// </summary>
    void playingUnlockAnime()
    {
        state = LocalState.None;
        unlockAnimeSprite.PlayCount = 1;
        unlockAnimeSprite.AnimationFinished = (sss) =>
            {
                unlockAnimeSprite.SetGameObjectActive(false);
                unlockAnimeSprite.ReleaseOnfinished();
                unlockAnimeSprite = null;
                int latestOpenDid = doc.GetLatestOpenedDungeonId();
                if (DungeonStage.IsShurenDungeon(latestOpenDid))
                {
                    int latestDungeonState = DungeonStage.GetDungeonState(doc, latestOpenDid);
                    int index = DungeonStage.DungeonIdToListIndex(latestOpenDid, doc.LoadedCurrentDungeons);
                    SSDSBC.AnyDungeonCellUpdate(latestDungeonState, index, latestOpenDid);
                }

                SetGameSessionStore(GameSessionKeyRevealNextDungeon, false);

                state = LocalState.Playing;
            };
        unlockAnimeSprite.Play();
    }

    /// <summary>
    /// Asks the server to spend a key. Not enough keys and a required caravan refresh each show an
    /// OK box that returns to Playing on close. Any other reply updates the stock, and the cell's
    /// effect sprite then plays through PlayingUnlockKey.
    /// </summary>
    void procUnlockShurenDungeon(int did, int gOIndex)
    {
        HCObjectsExchange cmd = new HCObjectsExchange();
        cmd.UnlockShuren(this, did, (bo, he) =>
        {
            string res = JsonDataExt.GetString(bo, "info", "ri");
            if (res == "not enough keys")
            {
                state = LocalState.None;
                MessageBoxOKOnly.OnWindowClosed = () =>
                {
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    state = LocalState.Playing;
                };
                MessageBoxOKOnly.SetActiveAndStart("鍵が不足しています。\n修練場を開けませんでした。\n\n※修練場の鍵は二日目以降の\nログインボーナスで配布されます。",
                                () =>
                                {
                                    LocalMonoExt.SetGameObjectActive(Window01, false);
                                    Fader.PushPlayHalfBlack(-130f);
                                    state = LocalState.OKMessageOpening;
                                }
                            );
            }
            else if ( res == "caravan_refresh_required" )
            {
                state = LocalState.None;
                MessageBoxOKOnly.OnWindowClosed = () =>
                {
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    state = LocalState.Playing;
                };
                MessageBoxOKOnly.SetActiveAndStart("修練場がリセットされました。\nキャラバン画面に移動して\nログインボーナスを受け取ってください",
                                () =>
                                {
                                    LocalMonoExt.SetGameObjectActive(Window01, false);
                                    Fader.PushPlayHalfBlack(-130f);
                                    state = LocalState.OKMessageOpening;
                                }
                            );
            }
            else
            {
                HSDLocalScene.doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(bo)));
                LocalMonoExt.SetGameObjectActive(Fader, false);
                unlockAnimeSprite = SSDSBC.GetEffectSprite(gOIndex);
                state = LocalState.PlayingUnlockKey;
            }
        },
            (err) =>
            {
                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), err);
            });
    }

    /// <summary>
    /// Works like the Shuren unlock, but cannot unlock is the only refusal, and success also shows
    /// the dungeon's timer parts.
    /// </summary>
    void procUnlockDungeon(int did, int goIndex)
    {
        HCObjectsExchange cmd = new HCObjectsExchange();
        cmd.UnlockDungeon(this, did, (bo, he) =>
        {
            string res = JsonDataExt.GetString(bo, "info", "ri");
            if (res == "cannot unlock")
            {
                state = LocalState.None;
                MessageBoxOKOnly.OnWindowClosed = () =>
                {
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    state = LocalState.Playing;
                };
                MessageBoxOKOnly.SetActiveAndStart("有効時間外のため\nアンロックできません",
                                () =>
                                {
                                    LocalMonoExt.SetGameObjectActive(Window01, false);
                                    Fader.PushPlayHalfBlack(-130f);
                                        state = LocalState.OKMessageOpening;
                                }
                            );
            }
            else
            {
                HSDLocalScene.doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(bo)));
                LocalMonoExt.SetGameObjectActive(Fader, false);
                unlockAnimeSprite = SSDSBC.GetEffectSprite(goIndex);
                SSDSBC.SetVisibleDungeonTimerParts(goIndex, true);
                state = LocalState.PlayingUnlockKey;
            }
        },
            (err) =>
            {
                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), err);
            });
    }

    /// <summary>
    /// Asks the server to reset Shuren. Not enough stone shows an OK box; success updates stock and
    /// basic info, refreshes the stone display and redraws every Shuren cell. Both outcomes mark
    /// the offer as answered.
    /// </summary>
    void processShurenReset()
    {
        state = LocalState.None;
        HCObjectsExchange cmd = new HCObjectsExchange();


        cmd.ReplayShuren(this,
            (info, he) =>
            {
                string res = JsonDataExt.GetString(info, "info", "ri");
                if (res == "not_enough_stone")
                {
                    state = LocalState.None;
                    MessageBoxOKOnly.OnWindowClosed = () =>
                    {
                        LocalMonoExt.SetGameObjectActive(StatusParameters, false);
                        LocalMonoExt.SetGameObjectActive(Fader, false);
                        state = LocalState.Playing;
                    };
                    MessageBoxOKOnly.SetActiveAndStart("マナストーンが不足しています。",
                                    () =>
                                    {
                                        state = LocalState.Window02Playing;
                                    }
                                );
                    hearingResetShuren = true;
                }
                else
                {
                    UA.CustomForFlag("ReplayShuren", "Replay", "ManaStone");
                    HSDLocalScene.doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(info)));
                    HSDLocalScene.doc.ReadBasicInfo(BCJsonDataExt.GetBCRootUserEntry(BCJsonDataExt.GetUpdateModels(info)));
                    StatusParameters.SetStone(HSDLocalScene.doc.Mahouseki);
                    redrawAfterShurenReset();
                    LocalMonoExt.SetGameObjectActive(StatusParameters, false);
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    hearingResetShuren = true;
                    state = LocalState.Playing;
                }
            },
            (er) =>
            {
                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(8), er);
            });
    }

    /// <summary>
    /// Consumes RevealNextStage. When it was not set, state moves to ReadyForDungeonInitCells; when
    /// it was set, state is left unchanged.
    /// </summary>
    void StartRevealStageIfReserved()
    {
        if (CheckAndResetGameSessionStoreA(GameSessionKeyRevealNextStage))
        {
        }
        else
        {
            state = LocalState.ReadyForDungeonInitCells;
        }
    }

    /// <summary>
    /// Consumes RevealNextDungeon. The unlock animation plays only when the key was set and an
    /// effect sprite was returned; in every other case state moves to ReadyForDungeonInitCells.
    /// </summary>
    void StartRevealDungonIfFlagged(int did)
    {
        if (CheckAndResetGameSessionStoreA(GameSessionKeyRevealNextDungeon))
        {
            if (unlockAnimeSprite != null)
            {
                state = LocalState.PlayUnlockAnime;
            }
            else
            {
                state = LocalState.ReadyForDungeonInitCells;
            }
        }
        else
        {
            state = LocalState.ReadyForDungeonInitCells;
        }
    }

    /// <summary>
    /// Starts a new skit player with the balloon actor and routes frames to it through PlayingSkit.
    /// The fader is pushed once before CineIn, and FadeOn and FadeOff push and pop around skit
    /// steps. On finish the fader is popped and hidden, onFinished runs, and only then is state set
    /// to nextState, so any state onFinished sets synchronously is replaced.
    /// </summary>
    void StartSkit(string skitId, LocalState nextState, System.Action onFinished)
    {
        skitPlayer = new SkitPlayer();
        skitPlayer.ParentScene = this;
        skitPlayer.CameraForInput = Camera.main;
		CaBR.Init();
        skitPlayer.Actor1 = CaBR;
        CaBR.SetGameObjectActive(true);
        state = LocalState.PlayingSkit;

        skitPlayer.FadeOn =
                () =>
                {
                    Fader.PushPlayHalfBlack(-450f);
                };

        skitPlayer.FadeOff =
                () =>
                {
                    Fader.PopPlayHalfBlack();
                };

        skitPlayer.Reset();
        skitPlayer.TheScenario = SkitScenarioMaster.GetScenario(skitId);
        skitPlayer.OnScenePlayFinished =
            () =>
            {
                Fader.PopPlayHalfBlack();
                LocalMonoExt.SetGameObjectActive(Fader, false);
                onFinished.Invoke();
                state = nextState;
            };




        Fader.PushPlayHalfBlack(-450f);
        skitPlayer.CineIn();
    }

    /// <summary>
    /// Shows the message sequence for msgid in the image dialog. Submit and cancel share one end
    /// action that undoes the fader, places a touch guide on the stage list's bt_agree part and
    /// calls onWindowClosed.
    /// </summary>
    public void PlayWindow04(string msgid, System.Action onWindowClosed)
    {
        state = LocalState.None;
        WindowMessageMaster.WindowMessageSequence msg = WindowMessageMaster.GetMessageEntry(msgid);
        System.Action endAction = () =>
        {
            Fader.PopPlayHalfBlack();
            LocalMonoExt.SetGameObjectActive(Fader, false);
            GameObject tutorialGuideObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"));
            tutorialGuideObj.SetLocalPosition(0f, 0f, -10f);
            tutorialGuideObj.transform.SetParent(SSDSBC.Main.gameObject.transform, false);
            tutorialGuideObj.Set2DPosition(SSDSBC.Main.GetCenterOfPart("bt_agree"));
            tutorialGuideObj.GetComponent<SsSprite>().Play();
            onWindowClosed.Invoke();
        };

        ImageDialog.ParentScene = this;
        ImageDialog.OnSubmitted = endAction;
        ImageDialog.OnCanceled = endAction;
        ImageDialog.SetActiveAndStart(msg.Entries,
            () =>
            {
                state = LocalState.Window04Playing;
            }
        );
    }

    public override void OnTouchPressed(GameObject source, int button)
    {
        base.OnTouchPressed(source, button);
        print(source);
    }

    /// <summary>
    /// On touch down, writes the part number into the stage part name text.
    /// </summary>
    public void OnPartButtonTouched(GameObject gameObject, TouchProcessEvent a, int b, int partNo)
    {
        if (a == TouchProcessEvent.Down)
        {
            this.MainUIRoot.TextStagePartName.text = string.Format("{0}. The Promised Place", partNo);
        }
    }

    /// <summary>
    /// On every focus change the server time is fetched, and the clock offset is recalculated with
    /// the same 30-second threshold used on departure. The current character's HP is then rebuilt
    /// from its last server state, and the recover button is shown only while HP is below max: 80
    /// of 100 shows it, 100 of 100 hides it.
    /// </summary>
    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);

        HCObjectsExchange cmd = new HCObjectsExchange();
        cmd.GetTime(HSDLocalScene.PersistentSingleton, (sTime) =>
        {
            Debug.LogWarning(string.Format("serverTime = {0}", sTime));
            MainGameData mgd2 = HSDLocalScene.GetMainGameDataS();
            mgd2.ServerUnixEpochTime = sTime;
            int diffsec = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow, (int)sTime);
            diffsec = Mathf.Abs(diffsec) > 30 ? diffsec : 0;
            mgd2.CorrectionSec = diffsec;
            doc.GetCurrentChara().ResetHPInfoFromLastServerState();
            doc.GetCurrentChara().ApplyCharHP(doc);
            var cstatus = CharactorMaster.GetActiveStatus(doc, doc.CurrentCharId, doc.CurrentLevel);
            HPGaugeComponent.SetRecoverButtonActive(doc.GetCurrentChara().CurrentHP, cstatus.TotalMaxHP, (doc.GetCurrentChara().CurrentHP < cstatus.TotalMaxHP), HPGauge.RecoverButtonSprite.gameObject);
        });
    }
}
