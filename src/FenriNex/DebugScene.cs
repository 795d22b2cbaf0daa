/*
 * Debug menu scene. On awake it either hands off to a waiting scene or silences BGM and jingles,
 * disables its buttons, downloads table and image asset bundles, and runs the first server access,
 * re-enabling the buttons once the shared load flags first satisfy their check. Its buttons then
 * jump straight to a floor, restore a saved dungeon session, open tutorial, sandbox or test flows,
 * request debug currency maxima, or run a test in-app purchase with receipt verification. Floor
 * entry and session restore both fill HSDLocalDocuments and MainGameData, queue downloads on
 * WaitingScene and load the loading scene. HPCalcByServerTime recomputes the current character's
 * HP from elapsed seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UniRx;

public class DebugScene : HSDLocalScene
{
    /// <summary>
    /// Filled by TitleScene.ProcessServerAccessFirst; OnAwake watches its replacements to decide
    /// when the buttons come back.
    /// </summary>
    private ReactiveDictionary<string, bool> serverDataLoadFlags;
    /// <summary>
    /// 1-based page number, while Pages is indexed from 0.
    /// </summary>
    public int currentPage = 1;

    public GameObject[] Pages;
    public InputField FloorId;
    public InputField CharaId;
    public InputField CharaLv;
    public InputField[] WeaponSkills;
    public InputField[] ShieldSkills;
    public InputField[] AccessorySkills;

    public Button BPaging;
    public Button BFloorGo;
    public Button BTitle;
    public Button BSandbox;

    public Button BDebugMaxStone;
    public Button BDebugMaxKey;
    public Button BDebugMaxTicket;
    public Button BDebugMaxGold;
    public InputField Log;//デバッグ用

    public void OnPagingButtonPushed()
    {
        this.currentPage++;
        // Wraps past the last page: with 3 pages, 3 goes to 4 and is reset to 1.
        if (this.currentPage > this.Pages.Length)
        {
            this.currentPage = 1;
        }
        this.SetPage();
    }

    public void SetPage()
    {
        for(int i = 0;i<this.Pages.Length;i++)
        {
            // Exactly the page at index currentPage - 1 is shown and all others are hidden.
            this.Pages[i].SetActive((currentPage - 1) == i);
        }
    }


    /// <summary>
    /// All eight buttons are dereferenced, so each must be assigned or this throws.
    /// </summary>
    protected void SetAllButtonsInteractive(bool i)
    {
        BFloorGo.interactable = i;
        BTitle.interactable = i;
        BSandbox.interactable = i;
        BDebugMaxStone.interactable = i;
        BPaging.interactable = i;
        BDebugMaxKey.interactable = i;
        BDebugMaxTicket.interactable = i;
        BDebugMaxGold.interactable = i;

    }

    public void OnBFloorGO()
    {
        // The floor id comes from the text field, with 1 passed as the fallback value.
        TryStageByFloorId(FloorId.text.ToInt32Or(1), HSDLocalScene.doc, this.GetMainGameData());
    }

    public void OnBTitle()
    {
        WaitingScene.LoadWaitSceneForTitleWithInitMode();
    }

    public void OnDebugMaxStone()
    {
        HCObjectsExchange hce = new HCObjectsExchange();
        // Both callbacks are empty, so neither success nor error shows anything in this menu; the
        // same holds for the ticket, key and gold handlers below.
        hce.DebugMaxStone(this,
            (pm, he)=>{

            },(er)=>{
                
            }
        );
    }
    public void OnDebugMaxTicket()
    {
        HCObjectsExchange hce = new HCObjectsExchange();
        hce.DebugMaxTicket(this,
            (pm, he) => {

            }, (er) => {

            }
        );
    }
    public void OnDebugMaxKey()
    {
        HCObjectsExchange hce = new HCObjectsExchange();
        hce.DebugMaxKey(this,
            (pm, he) => {

            }, (er) => {

            }
        );
    }
    public void OnDebugMaxGold()
    {
        HCObjectsExchange hce = new HCObjectsExchange();
        hce.DebugMaxGold(this,
            (pm, he) => {

            }, (er) => {

            }
        );
    }

    /// <summary>
    /// no1to5 is 1-based: 1 selects ConsumableIds[0].
    /// </summary>
    public void OnIAPTest(int no1to5)
    {
        BCIAP.Purchaser vm = BCIAP.Purchaser.GetInstance();
        // The completion handler is installed before BuyConsumable is called, so it is in place
        // when the purchase finishes.
        vm.OnPurchaseCompleted = (product) => {

            // The receipt is nested JSON: its "Payload" field is itself a JSON string whose "json"
            // and "signature" fields are logged and sent for verification.
            JsonData k1 = JsonMapper.ToObject(product.receipt);

            string receiptData = k1.GetString("Payload");
            IAPBridge.WriteNativeLog(receiptData);

            JsonData k2 = JsonMapper.ToObject(receiptData);
            string json = k2.GetString("json");
            string signature = k2.GetString("signature");
            IAPBridge.WriteNativeLog(json);
            IAPBridge.WriteNativeLog(signature);

            HCReceiptVerifyIab hcrvi = new HCReceiptVerifyIab();
            hcrvi.CallReceiptVerifyIab(
                this,
                HoneycombEnv.CurrentAccessToken,
                "YOUR_CLIENT_ID",
                HoneycombEnv.UserAgent,
                HoneycombEnv.AlterMode,
                json,
                signature,
                (bo,he)=>{
                    IAPBridge.WriteNativeLog("OK(Android)");
                },(error)=>{
                    IAPBridge.WriteNativeLog(error);
                }
            );
        };

        // The stored UUID (empty if absent) is hashed before it is used as the purchase user id.
        string userId = PlayerPrefs.GetString(BCPPKeys.UUID,string.Empty).GetSHA256Hash();

        vm.BuyConsumable(BCIAP.Purchaser.ConsumableIds[no1to5 - 1],userId);
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // Returns early when the wait scene takes over, so none of the setup below runs in that
        // case.
        if(WaitingScene.TryLoadWaitSceneForDebugMenu())return;
        SetPage();

        PersistentSingleton.BgmComponent.StopBGMWithUnloadAB();
        JingleMaster.GetInstance().StopJingleWithUnloadAB();

        // Buttons stay disabled until the load-flag subscription below fires.
        SetAllButtonsInteractive(false);

        HoneycombEnv.LoadCurrentAccessToken();

        serverDataLoadFlags = new ReactiveDictionary<string, bool>();

        // Only replacements of existing keys are observed, and First makes the handler run once,
        // on the first replacement for which the check returns true. The subscription is made
        // before the server access starts, so no replacement is missed.
        serverDataLoadFlags.ObserveReplace()
            .Select((_) => {
                return serverDataLoadFlags.MatchForAllForBoolValues(false);
            }).Where((x)=>x).First().Subscribe((_) => {
                SetAllButtonsInteractive(true);
                Debug.Log("DONE");
            });

        this.InitReserveLoading();
        this.AddReserveLoadingAllTablesAssetBundles();
        this.AddReservedLoadingAllImagesAssetBundles();

        // Tables are instantiated only after the reserved bundles have downloaded, and the server
        // access waits for them.
        StartReservedDownload(() =>
            {
                InitInstanceAllTable();

                //アクセストークンを使ったサーバーとの対話は１回のみとする
                TitleScene.ProcessServerAccessFirst(
                    doc,this,
                    serverDataLoadFlags
                    );
            }
        );
    }

    private static void TryStageByFloorId(int fid, HSDLocalDocuments doc,MainGameData mgd)
    {
        // Resolves floor, then its parent stage, then that stage's parent dungeon, and records all
        // three ids.
        StageFloor.FloorEntry fe = StageFloor.GetFloorEntry(fid);
        int sid = fe.parentStageId;

        DungeonStage.StageEntry se = DungeonStage.GetStageEntry(sid);
        int did = se.parentDid;



        doc.CurrentTryingDungeonId = did;
        doc.CurrentTryingStageId = sid;
        doc.CurrentTryingFloorId = fid;

        mgd.ResetCurrentSessionMemory();

        doc.StoreQuestStateBeforeEnter();

        // Set after the stage id is stored, since the target time is looked up from it.
        doc.CurrentTryingStageTargetSec = DungeonStage.GetStageTargetTimeInSec(doc.CurrentTryingStageId);

        HCObjectsExchange hce = new HCObjectsExchange();

        hce.EnterDungeon(
            PersistentSingleton,
            doc.CurrentTryingStageId,
            doc.HCCurrentSelectedCharObjId,
            null,
            (bo, he) => {
            {

                string ri = bo.GetString("info", "ri");

                // The "ri" field carries either this refusal marker or the server time as a
                // number.
                if(ri == "can_not_enter_dungeon")
                {
                    GlobalErrorScene.LoadErrorScene(SceneNameCode.NoScene,"EC200");
                    return;
                }

                // -1 is passed as the fallback, and any negative value is treated as an error
                // (EC100).
                long serverUnixEpochTime = ri.ToLongOr(-1);
                if(serverUnixEpochTime < 0L)
                {
                    GlobalErrorScene.LoadErrorScene(SceneNameCode.NoScene, "EC100");
                    return;
                }

                doc.ReadCharListInfo(bo.GetUpdateModels().GetBCUserCharEntries());

                mgd.ServerUnixEpochTime = serverUnixEpochTime;
                int _correctionSec = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow,(int)serverUnixEpochTime);
                // Clock differences of 30 seconds or less are zeroed: a 45 second difference is
                // kept, a 20 second one becomes 0.
                _correctionSec = Mathf.Abs(_correctionSec) > 30 ? _correctionSec : 0;
                mgd.CorrectionSec = _correctionSec;


                doc.StoreDungeonInfo(bo);

                doc.SetLatesetTryingInfo();

                WaitingScene.NextSceneName = ScenesDefinition.SceneDungeonName;
                WaitingScene.InitNextDownload();
                WaitingScene.AddAllTablesNextDownloadEntry();//テーブルデータはキャッシュしてしまう
                WaitingScene.AddNextDownloadEntry(StageFloor.GetBGIDPath(doc.CurrentTryingFloorId));

                // Dungeon ids below 100 also queue the stage-name asset bundle.
                if( doc.CurrentTryingDungeonId < 100)
                {
                    WaitingScene.AddNextDownloadEntry(
                        StageDemoMaster.StageNameAssetBundlePath(doc.CurrentTryingDungeonId)
                    );

                }

                // The loading scene is loaded after the download list is built.
                LocalScene.LoadLevel(ScenesDefinition.SceneLoadingName);

            }
        },(er) => {

            GlobalErrorScene.LoadErrorScene(
                SceneNameCode.NoScene,
                er
            );

        });
    }

    public void RestoreDungeon()
    {
        DebugScene.restoreDungeonProc(this.GetMainGameData(), HSDLocalScene.doc);
    }
    /// <summary>
    /// Recomputes HP first and only then adds addtime to the restore time; addtime has no effect on
    /// the HP set here.
    /// </summary>
    public static void HPCalcByServerTimeWithAddRestTime(MainGameData mgd, int liveHP, long restTime,long addtime)
    {
        HPCalcByServerTime(mgd,liveHP,restTime);
        mgd.AddRestoreTime(addtime);
    }
    public static void HPCalcByServerTime(MainGameData mgd, int liveHP, long restTime)
    {
        CharactorMaster.CharStatusEntry cse = CharactorMaster.GetActiveStatus(
            HSDLocalScene.doc,
            HSDLocalScene.doc.CurrentCharId,
            HSDLocalScene.doc.CurrentLevel
        );

        // TotalMaxHP / 100 is integer division. With a max of 1250 the numerator is 12; with a
        // divisor of 6 that is 2 HP per second, so 100 seconds adds 200.
        double recoverPerSec = (cse.TotalMaxHP/100) /
            HSDLocalScene.doc.GetCurrentChara().GetRecoverSecondsPercent(HSDLocalScene.doc);
        double k = recoverPerSec * restTime;

        // The fraction is truncated, the result is capped at TotalMaxHP, and it is written to the
        // current character; mgd is not modified.
        int newHP = liveHP + (int)k;
        if (newHP > (cse.TotalMaxHP))
        {
            newHP = cse.TotalMaxHP;
        }

        HSDLocalScene.doc.GetCurrentChara().CurrentHP = newHP;
    }

    /// <summary>
    /// Rebuilds a dungeon attempt from the paused session data instead of the server, then takes
    /// the same download-and-load path as TryStageByFloorId.
    /// </summary>
    public static void restoreDungeonProc(MainGameData mgd, HSDLocalDocuments doc)
    {
        doc.RestoreDungeonInfo();

        SessionState ss = PauseData.LoadSessionData();

        mgd.Restore(ss);
        mgd.RestoreFromTreasureData(ss.SessionTreasures, doc.EnterData);

        doc.CurrentTryingDungeonId = ss.Did;
        doc.CurrentTryingStageId = ss.Sid;
        doc.CurrentTryingFloorId = ss.Fid;

        DungeonStage.DungeonEntry de = DungeonStage.GetDungeonEntry(doc.CurrentTryingDungeonId);
        if (de != null)
        {
            // Event dungeons are found by the entry's type label; the Shuren check runs after it
            // and wins when both apply, and otherwise the dungeon type keeps its previous value.
            if (de.DungeonType == "イベント")
            {
                doc.CurrentDungeonType = DungeonStage.DungeonType.EventDungeon;
            }
        }

        if(DungeonStage.IsShurenDungeon(ss.Did))
        {
            doc.CurrentDungeonType = DungeonStage.DungeonType.Shuren;
        }

        long pauseTime = ss.LastSavedTime;

        // The saved HP is set first and may be overwritten by HPCalcByServerTime below.
        doc.GetCurrentChara().CurrentHP = ss.LastLiveHP;

        mgd.MoveFromTitleToChukeiHP = ss.LastLiveHP;
        mgd.SessionRestoreTime = ss.SessionTotalRestoreTime;

        // A negative save time selects resume-at-start; otherwise the session resumes at the end
        // and HP regenerates for the elapsed time.
        if (pauseTime < 0L)
        {
            //セーブした時にスタートした直後だった
            HSDLocalScene.SetGameSessionStore(StageDemoMaster.SessionKeyResumeAtStart);
        }
        else
        {
            mgd.MoveFromTitleToChukei = true;
            HSDLocalScene.SetGameSessionStore(StageDemoMaster.SessionKeyResumeAtEnd);

            // Elapsed seconds are mgd.ServerUnixEpochTime minus the stored rest-point arrival
            // time, using "0" when that preference is missing, so mgd must already hold a server
            // time.
            long diffTime = mgd.ServerUnixEpochTime -
                PlayerPrefs.GetString(BCPPKeys.RestPointArrived, "0").ToLong();

            HPCalcByServerTime(mgd, ss.LastLiveHP, diffTime);
        }

        doc.StoreQuestStateBeforeEnter();

        doc.CurrentTryingStageTargetSec = DungeonStage.GetStageTargetTimeInSec(doc.CurrentTryingStageId);

        doc.SetLatesetTryingInfo();

        WaitingScene.NextSceneName = ScenesDefinition.SceneDungeonName;
        WaitingScene.InitNextDownload();
        WaitingScene.AddAllTablesNextDownloadEntry();//テーブルデータはキャッシュしてしまう
        WaitingScene.AddNextDownloadEntry(StageFloor.GetBGIDPath(doc.CurrentTryingFloorId));

        if (doc.CurrentTryingDungeonId < 100)
        {
            WaitingScene.AddNextDownloadEntry(
                StageDemoMaster.StageNameAssetBundlePath(doc.CurrentTryingDungeonId)
            );

        }

        LocalScene.LoadLevel(ScenesDefinition.SceneLoadingName);

    }

    protected void LoadData()
    {
    }

    public void ExitDebugMenu()
    {
    }

    public void GoTutorial()
    {
        TitleScene.GoOpeningAndTutorialProc(this);
    }
    public void GoShortestStage()
    {
        TitleScene.GoFavoriteFloor(doc, GetMainGameData(),999,9991,9001);
    }

    /// <summary>
    /// The level and the passive skills for equip slots 0, 1 and 2 (weapon, shield, accessory) are
    /// applied from the input fields before the test scene is started with the chosen character id.
    /// </summary>
    public void GoSandbox()
    {
        HSDLocalScene.doc.CurrentChara.SetLevel(CharaLv.text.ToInt32Or(1));
        HSDLocalScene.doc.CurrentEquipItem(0).SetWeaponPassiveSkills(this.WeaponSkills.Map((e)=>e.text));
        HSDLocalScene.doc.CurrentEquipItem(1).SetShieldPassiveSkills(this.ShieldSkills.Map((e) => e.text));
        HSDLocalScene.doc.CurrentEquipItem(2).SetAccessoryPassiveSkills(this.AccessorySkills.Map((e) => e.text));

        TitleScene.OnToTestSceneButtonClickedProc(HSDLocalScene.doc,CharaId.text.ToInt32Or(1));
    }

}
