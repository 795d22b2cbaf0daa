/*
 * Runs the result screen that follows a dungeon run as a state machine that advances once per
 * frame. OnAwake queues the face and equipment icon bundles. When they have loaded, it fills the
 * status panel and records the latest dungeon and stage. It then picks a success or failed state
 * manager and a starting state from the game data flags. OnPlayerUpdate switches on that state:
 * the init states load icons for the new items and then hand over to ManagerFlow, which ticks the
 * chosen manager each frame. The input states for equipment, detail windows, skits and image
 * windows return to ManagerFlow when they close. The methods in the callback region start effects,
 * skits and windows and set state themselves, so any caller should expect state to change after
 * the call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using UniRx;

using static ItemsMaster;
using static CharactorMaster;

public partial class DungeonResultScene : HSDLocalScene
{
    public CommonFader Fader;
    public UICanvasFader CanvasFader;
    public LocalAnchorPoints GUIAnchor;
    public Canvas MainCanvas;
    public SsMessageWindows MessageDialog;

    // StatusAbility
    public StatusFieldComponent StatusField;
    public HPGaugeComponent HPGauge;
    public StatusParamsComponent StatusParameters;

    // Failed
    public Window03Component FailedWindowHogo;
    public SsSprite FailedWindowHogoSprite;
    public Window02Component FailedWindowNotHogo;
    public SsSprite FailedWindowNotHogoSprite;

    // Common
    public SSBtDR01 TsugiheButton;
    /// <summary>
    /// Part names of the next button, kept as a public serialized list.
    /// </summary>
    public string[] tsugiheButtonParts = new string[]{"part 1", "part 1 (2)", "part 2", "icon", "text"};
    public SsSprite TsugiheButtonSprite;
    public SsSprite FailedSprite;

    // UI
    public StageClearUI UIForClearStage;

    // TreasureOpened
    public SsSprite TopBanner;

    // StageClearedValue
    public ResultQuestComponent WindowResultQuest;

    // StageClearedQuest
    public ResultValueComponent WindowResultValue;
    public ResultAbilityRoot WindowResultAbility;

    // ShowSubWindow those owned by UIForClearStage
    public WindowEquipDetailComponent WindwEquipItemDetail;
    public WindowsLvupSkilRootComponent WindowsSkillDetail;

    // ChangingEquip
    private HCObjectsExchange processForChangeEquip;
    /// <summary>
    /// Passed as the constructor argument to every HCObjectsExchange this scene creates, both in
    /// OnAwake and after each equipment submission.
    /// </summary>
    private float waitForChangeAPI;

    // StageCleared/Growing
    public LvExpComponent LvExp;
    public SsSprite EffectLvUp;
    public ParticleSystem LvUpParticleEffect;
    public ParticleSystem NewRecordParticleEffect;
    public ParticleSystem ScoreYParticleEffect;
    public ParticleSystem ScoreBParticleEffect;
    public ParticleSystem ScoreRParticleEffect;
    public ParticleSystem ScoreWParticleEffect;


    // ChangingEquip
    public WindowEquipComponent WindowEquip;
    // PlayingImageWindow
    public Window04Component Window04;
    // PlayingSkit
    public CharaAndBaloon Balloon;
    /// <summary>
    /// Created in OnAwake, set up by SetStartPlaySkit and ticked every frame while state is
    /// PlayingSkit.
    /// </summary>
    private SkitPlayer skitPlayer;

    // StageClearedGrowingFinish
    public SsSprite EffectGetSkill;

    public QuestRewardDetail RewardDetail;

    /// <summary>
    /// Chooses which state manager ManagerFlow ticks. It stays None until an init state runs, and
    /// while it is None ManagerFlow does nothing.
    /// </summary>
    enum FlowMode
    {
        None,
        Success,
        Failed,
    }

    /// <summary>
    /// Reset to false in StageClearedInit, then set to true only when the result tutorial flag is
    /// absent and some new item has AbstractItemId of 1000 or more.
    /// </summary>
    public bool CallTutorial
    {
        get;
        set;
    }

    public int ResultStateSkipLevel
    {
        get;
        set;
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        Debug.Log("This is DungeonResultScene Awake");

        TopBanner.SetPictAreaTemporary("title", 0, 672);

        skitPlayer = new SkitPlayer();
        // The first exchange object. The equipment submit path cancels it if it is still waiting
        // and replaces it with a new one for each request.
        processForChangeEquip = new HCObjectsExchange(waitForChangeAPI);

        // Everything that needs these textures has to run inside the StartReservedDownload
        // callback below, because the bundles are only usable after the queued downloads finish.
        InitReserveLoading();
        AddReserveLoadingAssetBundle(CharaImages.GetCharaFaceIconAssetBundlePath(HSDLocalScene.doc.CurrentCharId));
        AddReserveLoadingAssetBundles(HSDLocalScene.doc.GetEquipItemAssetBundlePathes());
        AddReserveLoadingAssetBundles(HSDLocalScene.doc.GetEquippedItemImageAssetBundlePathes()); // カラー付きアイコン画像
        StartReservedDownload(() => {
            PlayBGMAfterLoaded(null);

            // Yields one texture per equipment slot path, in slot order, matching the order that
            // SetEquipTexturesPart expects.
            var itemIconTextures = HSDLocalScene.doc.GetEquipItemAssetBundlePathes()
                .Map(eee => LoadDownloadedAssetAsTexture(eee as string));

            var nEs = HSDLocalScene.doc.GetEquipItemIconEntries();
            // Gives one frame grade per slot, with -1 for an empty slot. For example, entries of a
            // grade 3 weapon, an empty slot and a grade 1 accessory give the grades 3, -1 and 1.
            var egs = nEs.Map(e => (e==null) ? -1 : e.ItemIconGrade).ToArray();

            StatusFieldComponent.SetFaceTexturePart(
                UIForClearStage.StatusBase,
                LoadDownloadedAssetAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(HSDLocalScene.doc.CurrentCharId))
            );
            StatusFieldComponent.SetLevelPart(
                UIForClearStage.StatusBase,
                HSDLocalScene.doc.CurrentLevel
            );
            StatusFieldComponent.SetEquipTexturesPart(
                UIForClearStage.StatusBase,
                itemIconTextures
            );

            UIForClearStage.EffectLayer.SetAttrInfoForStatus(
                HSDLocalScene.doc.GetEquipItemAttrs()
            );

            // Borrows the shared material of the first treasure cell's renderer for the frame
            // colouring, so TreasureCells must have at least one cell at this point.
            var wh  = UIForClearStage.TreasureCells[0].ItemBase.ThisRenderer.sharedMaterial;

            StatusFieldComponent.SetEquipWakuColorByGrade(
                UIForClearStage.StatusBase,
                egs,
                wh
            );

            // Takes the max HP from the character's active status at its current level, so the
            // gauge shows CurrentHP against that total.
            var status = CharactorMaster.GetActiveStatus(HSDLocalScene.doc, HSDLocalScene.doc.CurrentChara.CharaId, HSDLocalScene.doc.CurrentLevel);
            HPGaugeComponent.SetHPProc(
                UIForClearStage.StatusBase,
                HSDLocalScene.doc.CurrentChara.CurrentHP,
                status.TotalMaxHP
            );

            // 結果画面

            Debug.LogFormat("ClearSuccessFlag = {0}", GetMainGameData ().ClearSuccessFlag);

            var gameData = GetMainGameData();
            // Stores the attempted dungeon and stage under the current dungeon type, replacing any
            // previous entry for that type.
            gameData.LatestDungeonIds[HSDLocalScene.doc.CurrentDungeonType] = HSDLocalScene.doc.CurrentTryingDungeonId;
            gameData.LatestStageIds[HSDLocalScene.doc.CurrentDungeonType] = HSDLocalScene.doc.CurrentTryingStageId;

            // The intermediate-return flag is checked first, so it wins even when ClearSuccessFlag
            // is also set. Its shuren branch starts at KikanFromShurenWaitUserInput and its other
            // branch at OpeningTreasures. A plain clear starts at ApplyingMoneyAndScore, and
            // anything else is a failure that starts at ShowTreasures.
            if (gameData.ChuukeiKikanFlag)
            {
                // The flag is cleared at once so that a later load of this scene takes the clear
                // or fail path instead.
                gameData.ChuukeiKikanFlag = false;
                if (DungeonStage.IsShurenDungeon(HSDLocalScene.doc.CurrentTryingDungeonId))
                {
                    // On a shuren dungeon the new item data and treasures are dropped before the
                    // manager starts, both here and in the failed branch below.
                    GetMainGameData().ClearNewItemData();
                    GetMainGameData().ClearTreasures();
                    successProcess = new DungeonResultSuccessStateManager(this, DungeonResultSceneStates.KikanFromShurenWaitUserInput);
                    state = LocalState.StageClearedInit;
                }
                else
                {
                    successProcess = new DungeonResultSuccessStateManager(this, DungeonResultSceneStates.OpeningTreasures);
                    state = LocalState.StageClearedInit;
                }
            }
            else if (gameData.ClearSuccessFlag)
            {
                successProcess = new DungeonResultSuccessStateManager(this, DungeonResultSceneStates.ApplyingMoneyAndScore);
                state = LocalState.StageClearedInit;
            }
            else
            {
                if (DungeonStage.IsShurenDungeon(HSDLocalScene.doc.CurrentTryingDungeonId))
                {
                    GetMainGameData().ClearNewItemData();
                    GetMainGameData().ClearTreasures();
                }
                failedProcess = new DungeonResultFailedStateManager(this, DungeonResultSceneFailedStates.ShowTreasures);
                state = LocalState.StageFailedInit;
            }

        });
    }

    protected override void OnStart()
    {
        base.OnStart();

        Debug.Log("This is DungeonResultScene Start");

        // All three quest queries use the attempted dungeon id; the descriptions and rewards feed
        // both result windows.
        string[] questDescs = QuestMaster.GetQuestDescriptions(GetLocalDocuments().CurrentTryingDungeonId);
        string[] questRewards = QuestMaster.GetQuestRewards(GetLocalDocuments().CurrentTryingDungeonId);
        var questProgresses = QuestMaster.ProgressQuestBeatCount(GetLocalDocuments().CurrentTryingDungeonId, GetLocalDocuments());

        var result = GetMainGameData().GrowForResult;
        WindowResultValue.InitResultData(result, questDescs, questRewards);
        WindowResultQuest.InitResultData(questDescs, questRewards, questProgresses);

        // Hides every overlay that a later state or manager turns on, so that none shows until its
        // step.
        WindwEquipItemDetail.gameObject.SetActive(false);
        EffectLvUp.gameObject.SetActive(false);
        EffectGetSkill.gameObject.SetActive(false);
        WindowsSkillDetail.SetVisible(false, null);

        UIForClearStage.SetTreasuresActive(false);
        LssProc.SetGameObjectActive(FailedSprite, false);
        WindowResultQuest.gameObject.SetActive(false);

        // Common
        LssProc.SetGameObjectActive(WindowEquip.CloseButton, false);
        Window04.gameObject.SetActive(false);
        // Balloon and RewardDetail are handed to a helper to be made inactive, rather than hidden
        // directly as the windows above are.
        LocalMonoExt.SetGameObjectInactiveAtLeaveOnStart(Balloon);
        LocalMonoExt.SetGameObjectInactiveAtLeaveOnStart(RewardDetail);

        WindowEquip.gameObject.SetActive(false);
        // WindowEquip needs its parent scene before ExplicitInitialize runs, and it is put into
        // change-equip mode before the first time it is opened.
        WindowEquip.ParentScene = this;
        WindowEquip.ExplicitInitialize();
        WindowEquip.SetChangeEquipMode();
        // UI
        CommonButtonText01Functions.SetSurfaceNext(TsugiheButton.MainSprite);
        // Sets up the next button's text sprite and then keeps it hidden until a state shows it.
        TsugiheButtonSprite.SetPictAreaTemporary("text", 0, 256);
        LssProc.SetGameObjectActive(TsugiheButtonSprite, false);
    }

    /// <summary>
    /// Filled from the game data in both init states. An index n refers to the same item in
    /// NewItems, NewItemsValues, NewGetIds and treasure cell n.
    /// </summary>
    public List<ItemsMaster.ItemImplEntry> NewItems
    {
        get;
        set;
    }

    public List<ItemBaseInterface> NewItemsValues
    {
        get;
        set;
    }

    public List<bool> NewGetIds
    {
        get;
        set;
    }

    public bool[] NewQuestCleared
    {
        get;
        set;
    }

    /// <summary>
    /// Runs the state machine once per frame, and base.OnPlayerUpdate still runs after every case.
    /// An init state sets state to None first so it runs only once; its download callback then
    /// moves it on.
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        switch (state)
        {
        case LocalState.StageFailedInit:
            // Setting None keeps this init from running again while the icon download is pending.
            state = LocalState.None;
            CurrentMode = FlowMode.Failed;

            LvExp.gameObject.SetActive(false);

            {
                var gameData = GetMainGameData();

                NewItems = gameData.NewItems;
                NewItemsValues = gameData.NewItemsValues;
                // Builds one flag per drop value, true where the value belongs to a new drop
                // group.
                NewGetIds = new List<bool>(gameData.NewItemsValues.Map(e => e.IsNewDropGroup));

                // Shown here because the panel may arrive hidden when the battle scene had no
                // boxes.
                UIForClearStage.gameObject.SetActive(true); // hidden at From Battle Scene WithBoxZero
                UIForClearStage.SetInitialDisplay();
                UIForClearStage.SetOpeningBoxesForFailed(gameData, gameData.NewItems, gameData.NewItemsValues);
                UIForClearStage.SetTreasuresActive(false);

                InitReserveLoading();
                // Maps each new item to its icon bundle path and then removes null or empty paths,
                // so only real bundles are queued. Wood items get their icons from Resources in
                // the loaded state instead.
                var newItemIconAssets = NewItems.Map(e => ItemIcons.GetItemIconAssetBundlePathById(e.ItemId));
                var newItemAssetList = new List<string>(newItemIconAssets);
                newItemAssetList.RemoveAll(string.IsNullOrEmpty);
                newItemIconAssets = newItemAssetList.ToArray();

                AddReserveLoadingAssetBundles(newItemIconAssets);

                StartReservedDownload(() => {
                    state = LocalState.StageFailedInitLoaded;
                });
                // Runs in the same frame, right after the opening boxes were built from the new
                // item lists above, without waiting for the download.
                GetMainGameData().ClearTreasures();
            }

            break;

        case LocalState.StageFailedInitLoaded:
            {
                var gameData = GetMainGameData();

                // Produces one texture per new item, in NewItems order. Wood item 400 uses its own
                // resource icon, and every other wood id, 100 included, uses the resource icon of
                // id 103. Non-wood items load from the bundles downloaded in the init state.
                var ts = gameData.NewItems.Map(ee => {
                    if(ee.IsWoodItem)
                    {
                        if (ee.ItemId == 400)
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(400));
                        else if(ee.ItemId == 100)
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(103));
                        else
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(103));
                    }
                    else
                    {
                        return (Texture)LoadDownloadedAssetAsTexture(ItemIcons.GetItemIconAssetBundlePathById(ee.ItemId));
                    }
                }).ToArray();

                // On the failure path the background music and any jingle are stopped before the
                // manager takes over.
                HSDLocalScene.PersistentSingleton.BgmComponent.BGMSource.Stop();
                JingleMaster.GetInstance().StopJingleWithUnloadAB();

                UIForClearStage.SetOpeningBoxesTextures(ts);
                state = LocalState.ManagerFlow;
            }
            break;

        case LocalState.StageFailed:
            // The first input of any kind calls StartConfirmSaveTreasures and returns control to
            // the failed manager.
            if (InputExt.InputAnyFirstDown())
            {
                StartConfirmSaveTreasures();
                state = LocalState.ManagerFlow;
            }
            break;

        case LocalState.StageFailedDialog:
            break;

        case LocalState.StageClearedInit:
            state = LocalState.None;
            CurrentMode = FlowMode.Success;
            {
                var gameData = GetMainGameData();

                NewItems = gameData.NewItems;
                NewItemsValues = gameData.NewItemsValues;
                NewGetIds = new List<bool>(gameData.NewItemsValues.Map(e => e.IsNewDropGroup));

                CallTutorial = false;

                // The tutorial check runs only while the result tutorial flag is missing from
                // OtherFlags. The flag is sent to the server whether or not a qualifying item was
                // found, so once it is stored the check is skipped. For example, item ids 12 and
                // 1005 set CallTutorial, while 12 and 999 do not. A server error loads the error
                // scene.
                if (!HSDLocalScene.doc.OtherFlags.Contains("TutorialResult")) {
                    bool plus = false;
                    foreach (var r in NewItemsValues)
                    {
                        var wwE = r.AbstractItemId;
                        if (wwE >= 1000)
                        {
                            plus = true;
                        }
                    }
                    if (plus)
                    {
                        CallTutorial = true;
                    }

                    BCConnectFlow.AddServerFlag(this, HSDLocalScene.doc, "TutorialResult", (ibo, ihe) => {
                    }, (ier) => {
                        GlobalErrorScene.LoadErrorScene(SceneNameCode.DungeonResultState, ier);
                    });
                }

                InitReserveLoading();
                var newItemIconAssets = NewItems.Map(e => ItemIcons.GetItemIconAssetBundlePathById(e.ItemId));
                var newItemAssetList = new List<string>(newItemIconAssets);
                newItemAssetList.RemoveAll(string.IsNullOrEmpty);
                newItemIconAssets = newItemAssetList.ToArray();

                AddReserveLoadingAssetBundles(newItemIconAssets);

                StartReservedDownload(() => {
                    state = LocalState.StageClearedInitLoaded;
                });

                UIForClearStage.gameObject.SetActive(true);
                UIForClearStage.SetInitialDisplay();
                UIForClearStage.SetOpeningBoxes(GetMainGameData(), HSDLocalScene.doc, NewItems, NewItemsValues);
                UIForClearStage.SetTreasuresActive(false);
                // Treasures are cleared only after SetOpeningBoxes has been given the game data
                // and item lists.
                GetMainGameData().ClearTreasures();

                FailedSprite.gameObject.SetActive(false);

                LvExp.gameObject.SetActive(false);

                // Maps the effect numbers 1 to 4 to the red, blue, yellow and white score
                // particles; any other number does nothing.
                WindowResultValue.CallbackForEffect = (n) => {
                   switch (n)
                   {
                   case 1:
                       ScoreRParticleEffect.gameObject.SetActive(true);
                       break;
                   case 2:
                       ScoreBParticleEffect.gameObject.SetActive(true);
                       break;
                   case 3:
                       ScoreYParticleEffect.gameObject.SetActive(true);
                       break;
                   case 4:
                       ScoreWParticleEffect.gameObject.SetActive(true);
                       break;
                   }
                };
            }
            break;

        case LocalState.StageClearedInitLoaded:
            {
                var gameData = GetMainGameData();

                var ts = gameData.NewItems.Map(ee => {
                    if(ee.IsWoodItem)
                    {
                        if (ee.ItemId == 400)
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(400));
                        else if(ee.ItemId == 100)
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(103));
                        else
                            return Resources.Load<Texture2D> (ItemIcons.GetItemIconResourceById(103));
                    }
                    else
                    {
                        return (Texture)LoadDownloadedAssetAsTexture(ItemIcons.GetItemIconAssetBundlePathById(ee.ItemId));
                    }
                }).ToArray();

                UIForClearStage.SetOpeningBoxesTextures(ts);
                state = LocalState.ManagerFlow;
            }
            break;

        case LocalState.StageClearedValue:
            {
                // Tap Change
                UIForClearStage.OnFrame();

                // A cell index of 0 or more means a treasure cell was hit. Any hit moves to
                // ShowSubWindowDetail, but the detail window is filled only for a non-wood item
                // within NewItems.
                int n = InputExt.MouseProcessIfDownMulti(Camera.main, UIForClearStage.CheckForItemCells);
                if(n >= 0)
                {
                    Debug.Log(n);
                    if(n < NewItems.Count)
                    {
                        var entry = NewItems[n];
                        if (!entry.IsWoodItem)
                        {
                            WindwEquipItemDetail.gameObject.SetActive(true);
                            WindwEquipItemDetail.SetTreasureData (NewItems[n], NewItemsValues[n]);
                        }
                    }

                    state = LocalState.ShowSubWindowDetail;
                }
                else
                {
                    // With no cell hit, the tap goes to the ordered touch handler and the mouse
                    // goes to the result value window.
                    TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
                    InputExt.MouseProcessIfDown(Camera.main, WindowResultValue.MouseProc);
                }
                break;
            }

        case LocalState.ShowSubWindowDetail:
            // The back key closes the detail window. A tap-down close in this state is handled in
            // OnTouched.
            if (InputExt.IfBackKeyProcess())
            {
                WindwEquipItemDetail.gameObject.SetActive(false);
                state = LocalState.ManagerFlow;
            }
            else
                TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
            break;

        case LocalState.ChangingEquip:
            // While the skill detail is open, the back key closes only that detail and skips the
            // rest of this frame's equipment input.
            if(InputExt.IfBackKeyProcess() && WindowEquip.SkillDetailOpening)
            {
                WindowEquip.BackKeyProcess();
                break;
            }

            // A close button hit, or the back key with no skill detail open, blinks the close
            // button. After the blink it hides the window, removes the dimming and returns to
            // ManagerFlow.
            InputExt.MouseProcessIfDown(Camera.main, WindowEquip.MouseProc);
            if (InputExt.MouseProcessIfDown(Camera.main, WindowEquip.CheckCloseButton)
                ||
                (InputExt.IfBackKeyProcess() && ! WindowEquip.SkillDetailOpening))
            {
                LssProc.BlinkWholeSprite(WindowEquip.CloseButton, this, false, () => {
                    AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
                    WindowEquip.gameObject.SetActive(false);
                    LssProc.SetGameObjectActive(WindowEquip.CloseButton, false);
                    Fader.PlayHalfBlack(-250.0f);
                    state = LocalState.ManagerFlow;
                });
            }
            else if(InputExt.MouseProcessIfDown(Camera.main, WindowEquip.CheckSubmitButton))
            {
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
                state = LocalState.None;
                // Once the blink callback runs, the local equip state is changed and then sent to
                // the server through a new exchange, after any waiting one is cancelled. On
                // success the slot icons, frame grades and attributes are reloaded. The window
                // closes only after the blink has finished, and an error loads the error scene.
                LssProc.BlinkSpritesForUISync(WindowEquip.SubmitButton, this, WindowEquip.parts, blink => {
                    GetLocalDocuments().ModifyEquipState(WindowEquip.WindowState, WindowEquip.GetCanEquipAllSlectedInTab());
                    processForChangeEquip.CancelProcessIfWaiting();
                    processForChangeEquip = new HCObjectsExchange(waitForChangeAPI);
                    processForChangeEquip.ChangeUserStateEquip(HSDLocalScene.PersistentSingleton, HSDLocalScene.doc.CurrentChara, (body, head) => {
                        AddReserveLoadingAssetBundles(HSDLocalScene.doc.GetEquipItemAssetBundlePathes());
                        StartReservedDownload(() => {
                            var itemIconTextures = HSDLocalScene.doc.GetEquipItemAssetBundlePathes()
                                .Map(eee => LoadDownloadedAssetAsTexture(eee as string));
                            // Uses the same rule as OnAwake, with -1 for an empty slot.
                            var egs = GetLocalDocuments().GetEquipItemIconEntries()
                                .Map(e => (e==null) ? -1 : e.ItemIconGrade);
                            var wh  = UIForClearStage.TreasureCells[0].ItemBase.ThisRenderer.sharedMaterial;

                            StatusFieldComponent.SetEquipWakuColorByGrade(UIForClearStage.StatusBase, egs, wh);
                            StatusFieldComponent.SetEquipTexturesPart(UIForClearStage.StatusBase, itemIconTextures);
                            UIForClearStage.EffectLayer.SetAttrInfoForStatus(HSDLocalScene.doc.GetEquipItemAttrs());
                            EnsureRelease();

                            blink.WaitBlinkFinished(() => {
                                WindowEquip.gameObject.SetActive(false);
                                WindowEquip.CloseButton.gameObject.SetActive(false);
                                Fader.PlayHalfBlack(-250.0f);
                                state = LocalState.ManagerFlow;
                            });
                        });
                    }, (err) => {
                        GlobalErrorScene.LoadErrorScene(SceneNameCode.DungeonResultState, err);
                    });
                });
                // This replaces the None set above, so the manager flow runs again from the next
                // frame while the blink and the request may still be pending.
                state = LocalState.ManagerFlow;
            }
            break;

        case LocalState.EquipDetail:
            // Any left click closes the equipment detail. The None in between has no effect,
            // because state is set again before the frame ends.
            if (Input.GetMouseButtonDown (0))
            {
                state = LocalState.None;
                UIForClearStage.ResetEquipDetailObj();

                state = LocalState.ManagerFlow;
            }
            break;

        case LocalState.PlayingSkit:
            // The skit advances every frame. The back key goes first to the balloon's confirm
            // window and then to the balloon itself.
            skitPlayer.OnFrame();
            if(InputExt.IfBackKeyProcess())
            {
                Balloon.ConfirmWindow.BackKeyProcess();
                Balloon.BackKeyProcess();
                break;
            }
            break;

        case LocalState.PlayingImageWindow:
            if(InputExt.IfBackKeyProcess())
            {
                Window04.BackKeyProcess();
                break;
            }
            InputExt.MouseProcessIfDown(Camera.main, Window04.MouseProc);
            break;


        case LocalState.StageClearedGrowing:
            TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
            break;

        case LocalState.StageClearedGrowingFinish:
            // A click plays the skill effect and opens the skill window. Once the window reports
            // it is open, state moves to the exit step.
            if(Input.GetMouseButtonDown(0))
            {
                state = LocalState.None;

                EffectGetSkill.GetComponent<Renderer>().enabled = true;
                EffectGetSkill.gameObject.SetActive(true);
                EffectGetSkill.Play();

                WindowsSkillDetail.SetVisible(true, null);
                WindowsSkillDetail.Play();
                WindowsSkillDetail.OnWindowOpened = () => {
                    state = LocalState.WaitForSkillExit;
                };
            }
            break;

        case LocalState.WaitForSkillExit:
            // Runs once: it reserves the interstitial, drops the new item data and stops all
            // audio. It clears the current clip before loading the wait scene for dungeon select.
            state = LocalState.None;
            WaitingScene.ReserveIntersticial();
            GetMainGameData().ClearNewItemData();
            HSDLocalScene.PersistentSingleton.BgmComponent.BGMSource.Stop();
            JingleMaster.GetInstance().StopJingleWithUnloadAB();
            BGMComponent.currentClip = null;
            WaitingScene.LoadWaitSceneForDungeonSelect();
            break;

        case LocalState.StageClearedQuest:
            TouchProcess2DOrderedSingleTap("MainTouch", Camera.main);
            break;

        case LocalState.ManagerFlow:
            // In failure mode the failed sprite is shown and both failed windows get mouse input
            // every frame, alongside the manager tick.
            switch(CurrentMode)
            {
            case FlowMode.Failed:
                
                FailedSprite.gameObject.SetActive(true);
                failedProcess.Process();
                InputExt.MouseProcessIfDown(Camera.main, FailedWindowHogo.MouseProc);
                InputExt.MouseProcessIfDown(Camera.main, FailedWindowNotHogo.MouseProc);
                break;

            case FlowMode.Success:
                successProcess.Process();
                break;
            }
            break;
        }

        base.OnPlayerUpdate();
    }


    #region Callback From DungeonStateManagers

    public void SetTouchToExit()
    {
        // Jumps to the exit sequence, which runs on the next OnPlayerUpdate.
        state = LocalState.WaitForSkillExit;
    }

    /// <summary>
    /// Plays the skill effect first, and its finish opens the skill window with the given icon. The
    /// title and description are set only once the window has opened, and then the caller's
    /// callback runs. The finish handler is attached before Play.
    /// </summary>
    public void CallAwakeSkillEffect(string title, string desc, Texture icon, System.Action onWindowOpened)
    {
        EffectGetSkill.GetComponent<Renderer>().enabled = true;
        EffectGetSkill.gameObject.SetActive(true);

        EffectGetSkill.AnimationFinished = sss => {
            WindowsSkillDetail.SetVisible (true, icon);
            WindowsSkillDetail.Play ();
            WindowsSkillDetail.OnWindowOpened = () => {
                WindowsSkillDetail.TextSkillTitle.text = title;
                WindowsSkillDetail.TextSkillDesc.text = desc;
                onWindowOpened();
            };
        };

        EffectGetSkill.Play();
    }

    public void CallStatusComponent(System.Action onFinished)
    {
        // Runs the ability window on the growth results of this run; onFinished is passed on to
        // it.
        WindowResultAbility.SetActiveAndStart(
            GetMainGameData().GrowForResult,
            onFinished
        );
    }

    public void RequestTextureForCallLvExpComponent(System.Action onLoadFinished)
    {
        // onLoadFinished is called on both success and failure, so the flow goes on even when the
        // standing image bundle fails to load.
        RequestAssetBundle(CharaImages.GetCharaStandingImageAssetBundlePath(HSDLocalScene.doc.CurrentCharId), (r) => {
            onLoadFinished();
        }, (r) => {
            onLoadFinished();
        });
    }

    /// <summary>
    /// Puts the standing image on the level-up effect and plays only its opening frames, up to
    /// frame 6, as an intro. On a level-up the full animation is replayed at z -100 with the
    /// jingle. onFinished runs when the level and experience animation ends.
    /// </summary>
    public void CallLvExpComponent(System.Action onFinished)
    {
        EffectLvUp.SetNewTexture("ch", LoadDownloadedAssetAsTexture(CharaImages.GetCharaStandingImageAssetBundlePath(HSDLocalScene.doc.CurrentCharId)));

            LvExp.OnLevelUpCallback = () => {
                EffectLvUp.SetLocalPositionZ(-100.0f);
                EffectLvUp.GetComponent<Renderer> ().enabled = true;
                EffectLvUp.gameObject.SetActive(true);
                EffectLvUp.EndFrame = EffectLvUp.Animation.EndFrame;
                JingleMaster.GetInstance().PlayJ4(HSDLocalScene.PersistentSingleton);
                EffectLvUp.Play();
            };

            EffectLvUp.GetComponent<Renderer> ().enabled = true;
            EffectLvUp.SetLocalPositionZ(-240.0f);
            EffectLvUp.gameObject.SetActive(true);
            EffectLvUp.EndFrame = 6.0f;
            EffectLvUp.Play();

            LvExp.OnAnimationFinished = onFinished;
            EffectLvUp.SetLocalPositionZ(-100.0f);
            LvExp.SetActiveAndStart(
                GetMainGameData().GrowForResult
            );
    }

    /// <summary>
    /// Returns true when this frame's tap was used. The status base opens the equipment change with
    /// heavy dimming. The weapon, shield and accessory icons open equipment detail for slots 0, 1
    /// and 2 with light dimming. A non-wood treasure cell opens its detail and highlights the cell.
    /// Otherwise it returns false and state is left unchanged.
    /// </summary>
    public bool TreasureOpenedStateTouchProcess()
    {
        if (InputExt.MouseProcessIfDown (Camera.main, UIForClearStage.CheckForStatusBase))
        {
            state = LocalState.ChangingEquip;
            LssProc.SetGameObjectActive (WindowEquip.CloseButton, true);
            AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);

            WindowEquip.SetChangeEquipMode ();
            Fader.PushPlayHalfBlack (-450.0f);

            return true;
        } 
        else if (InputExt.MouseProcessIfDown (Camera.main, UIForClearStage.CheckPointForWeaponIcon))
        {
            state = LocalState.None;

            AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

            Fader.PushPlayHalfBlack (-100.0f);

            UIForClearStage.MoveEquipDetailObj(HSDLocalScene.doc, HSDLocalScene.doc.CurrentEquipItem(0));

            state = LocalState.EquipDetail;

            Debug.Log ("weapon tapped");

            return true;
        } 
        else if (InputExt.MouseProcessIfDown (Camera.main, UIForClearStage.CheckPointForShieldIcon))
        {
            state = LocalState.None;

            AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

            Fader.PushPlayHalfBlack (-100.0f);

            UIForClearStage.MoveEquipDetailObj(HSDLocalScene.doc, HSDLocalScene.doc.CurrentEquipItem(1));

            state = LocalState.EquipDetail;

            Debug.Log ("shield tapped");

            return true;
        }
        else if (InputExt.MouseProcessIfDown (Camera.main, UIForClearStage.CheckPointForAccessoryIcon))
        {
            state = LocalState.None;

            AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

            Fader.PushPlayHalfBlack (-100.0f);

            UIForClearStage.MoveEquipDetailObj(HSDLocalScene.doc, HSDLocalScene.doc.CurrentEquipItem(2));

            state = LocalState.EquipDetail;

            Debug.Log ("accesory tapped");

            return true;
        }
        else
        {
            int n = InputExt.MouseProcessIfDownMulti(Camera.main, UIForClearStage.CheckForItemCells);
            if (n >= 0)
            {
                if(n < NewItems.Count)
                {
                    var entry = NewItems [n];

                    if (!entry.IsWoodItem)
                    {
                        AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

                        WindwEquipItemDetail.gameObject.SetActive (true);
                        WindwEquipItemDetail.SetTreasureData (NewItems [n], NewItemsValues [n]);
                        UIForClearStage.SetSelectingIconForTreasureCell(n, true);
                        // Remembered so that OnTouched can remove this cell's highlight when the
                        // detail closes.
                        currentTappedTreasureCell = n;

                        state = LocalState.ShowSubWindowDetail;

                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Index of the treasure cell highlighted last; it starts at 0.
    /// </summary>
    private int currentTappedTreasureCell;

    #endregion

    #region Talk & Skit

    /// <summary>
    /// Acts only in ShowSubWindowDetail on a touch down. It closes the item detail, clears the
    /// highlight and gives control back to ManagerFlow.
    /// </summary>
    public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button)
    {
        switch(state)
        {
        case LocalState.ShowSubWindowDetail:
            if(tpe == TouchProcessEvent.Down)
            {
                WindwEquipItemDetail.gameObject.SetActive(false);
                UIForClearStage.SetSelectingIconForTreasureCell(currentTappedTreasureCell, false);

                state = LocalState.ManagerFlow;
            }
            break;
        }
    }

    /// <summary>
    /// Sets up the skit player with the balloon as its actor and then starts the scenario. When it
    /// ends, the msg006 image window opens. State is None while the window opens and
    /// PlayingImageWindow once it has started. Submit and cancel both call onSkitFinished, pop the
    /// dimming pushed below and return to ManagerFlow.
    /// </summary>
    public void SetStartPlaySkit(string skitId, System.Action onSkitFinished)
    {
        skitPlayer.ParentScene = this;
        skitPlayer.CameraForInput = Camera.main;
        Balloon.Init();

        skitPlayer.Actor1 = Balloon;
        Balloon.gameObject.SetActive(true);

        state = LocalState.PlayingSkit;
        skitPlayer.Reset();
        skitPlayer.TheScenario = SkitScenarioMaster.GetScenario(skitId);
        skitPlayer.OnScenePlayFinished = delegate {
            var wi = WindowMessageMaster.GetMessageEntry ("msg006");

            Window04.ParentScene = this;
            System.Action onSCFinished = () => {
                onSkitFinished();

                Fader.PopPlayHalfBlack ();
                state = LocalState.ManagerFlow;
            };
            Window04.OnSubmitted = onSCFinished;
            Window04.OnCanceled = onSCFinished;
            Window04.SetActiveAndStart(wi.Entries, () => {
                state = LocalState.PlayingImageWindow;
            });
            state = LocalState.None;
        };

        Fader.PushPlayHalfBlack(-450.0f);
        skitPlayer.CineIn();
    }

    #endregion

    #region Save Treasures

    public void StartConfirmSaveTreasures()
    {
    }

    #endregion

    #region Coroutine Flush

    public void ProcessOnStartRetire()
    {
        // None stops OnPlayerUpdate from acting on any state while the wait scene loads.
        state = LocalState.None;

        WaitingScene.LoadWaitSceneForDungeonSelect();
    }

    public void ProcessOnStartProtect()
    {
        // Does the same as ProcessOnStartRetire: it stops state handling and loads the dungeon
        // select wait scene.
        state = LocalState.None;

        WaitingScene.LoadWaitSceneForDungeonSelect();
    }

    #endregion

    #region Wait Coroutine

    /// <summary>
    /// Meant to be called each frame while this window waits. A back key goes to the window and
    /// skips mouse handling for that frame.
    /// </summary>
    public void FailedWindowHogoWait()
    {
        if (InputExt.IfBackKeyProcess())
        {
            FailedWindowHogo.BackKeyProcess();
            return;
        }

        InputExt.MouseProcessIfDown(Camera.main, FailedWindowHogo.MouseProc);
    }

    /// <summary>
    /// Works the same way as FailedWindowHogoWait, but for the window that has no protection.
    /// </summary>
    public void FailedWindowNotHogoWait()
    {
        if (InputExt.IfBackKeyProcess())
        {
            FailedWindowNotHogo.BackKeyProcess();
            return;
        }

        InputExt.MouseProcessIfDown(Camera.main, FailedWindowNotHogo.MouseProc);
    }

    #endregion

    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);
        // Sets the flag on every focus change, whether focus was gained or lost.
        HSDLocalScene.ForcusComesBack = true;
    }
}
