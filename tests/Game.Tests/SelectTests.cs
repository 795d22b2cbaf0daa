using System.IO;
using System.Text.Json.Nodes;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Choosing a character and a dungeon: the dungeon select scene as a user runs it, and the rules it rests on.
// Each scene test makes a user through the boot flow (terms, name, title: the title loads the user's objects from the
// server stand-in) and then starts the player at DungeonSelect, the scene the town's dungeon menu leads to
// (WaitingScene.LoadWaitSceneForDungeonSelect: its Loading scene only fetches the dungeon icons, which the select
// asks for itself). "Played" users have the select's own tutorial behind them: their server objects start with its
// flags (TutorialSkit, TutorialImage, TutorialGlobalMenuDungeon), as the first visit leaves them.
public class SelectTests : EngineRun
{
    static readonly string[] TutorialDone = { "TutorialSkit", "TutorialImage", "TutorialGlobalMenuDungeon" };

    static DungeonSelectScene Select() { return GameObject.Find("DungeonSelect").GetComponent<DungeonSelectScene>(); }

    /// The server stand-in, its new users starting with these flags on their root user (and their first character
    /// at this share of its HP).
    ServerRun Server(params string[] flags) { return Server(100, flags); }
    ServerRun Server(int hpPercent, params string[] flags)
    {
        return new ServerRun("--start", EditedStart(start =>
        {
            foreach (var f in flags) ((JsonArray)start["user"]["flags"]).Add(f);
            start["charas"][0]["hp_percent"] = hpPercent;
        }));
    }

    /// A new user made by the boot flow up to the title, then the dungeon select run with these steps.
    static void RunSelect(int frames, System.Func<bool> until, params string[] steps)
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 3000, 60, "InitialScene", () => Scene() == "Title" && Doc() != null && Doc().GetCharaIds().Length > 0);
        Assert.Equal("Title", Scene());
        Player.Run(Steps(steps), frames, 60, "DungeonSelect", until);
    }

    [Fact]
    public void FirstOpenPlaysTheSelectTutorialAndDepartsForTheFirstStage()
    {
        using (var server = Server())
        {
            RunSelect(1500, () => Scene() == "DungeonMain",
                "DungeonSelect +60 tap CaBR",                                   // skit912, one line
                "DungeonSelect +90 tap ImageDialog/WindowSprite#bt_ok",          // msg004
                "DungeonSelect +30 tap SSDSBC/Main#bt_agree",
                "DungeonSelect +60 tap CharaVerify/SSWindowsChVerifyIn#bt_depart");
            Assert.Equal("DungeonMain", Scene());
            foreach (var f in TutorialDone) Assert.True(Doc().CheckFlag(f), f);
            Assert.Equal(1, Doc().CurrentTryingDungeonId);
            Assert.Equal(1, Doc().CurrentTryingStageId);
            Assert.Contains("rule D001", server.Log);
        }
    }

    [Fact]
    public void TypeButtonsCycleNormalEventTrainingBothWays()
    {
        using (var server = Server(TutorialDone))
        {
            // R: event, R: training (first time: skit805 and its note), R: normal, L: training, L: event
            RunSelect(1500, () => Doc().CurrentDungeonType == DungeonStage.DungeonType.EventDungeon && Select().SSDSBC.DisplayDungeonName.text == "精霊の祭壇",
                "DungeonSelect +60 tap StageSwitchButtonR",
                "DungeonSelect +30 tap StageSwitchButtonR",
                "DungeonSelect +60 tap CaBR",
                "DungeonSelect +60 tap MessageBoxOKOnly/MainSprite#bt_ok",
                "DungeonSelect +60 tap StageSwitchButtonR",
                "DungeonSelect +30 tap StageSwitchButtonL",
                "DungeonSelect +30 tap StageSwitchButtonL");
            Assert.Equal(DungeonStage.DungeonType.EventDungeon, Doc().CurrentDungeonType);
            Assert.Equal(new[] { 10 }, Doc().LoadedCurrentDungeons.ConvertAll(e => e.did).ToArray());
            Assert.True(Doc().CheckFlag("TutorialShurenjo"));
        }
    }

    [Fact]
    public void ChosenEventDungeonAndStageAreEntered()
    {
        using (var server = Server(TutorialDone))
        {
            RunSelect(1500, () => Scene() == "DungeonMain",
                "DungeonSelect +60 tap StageSwitchButtonR",
                "DungeonSelect +30 tap SSDSBC/Main#dg_icon01",
                "DungeonSelect +20 tap SSDSBC/Main#bt_stage01",
                "DungeonSelect +20 tap SSDSBC/Main#bt_agree",
                "DungeonSelect +60 tap CharaVerify/SSWindowsChVerifyIn#bt_depart");
            Assert.Equal("DungeonMain", Scene());
            Assert.Equal(10, Doc().CurrentTryingDungeonId);
            Assert.Equal(6, Doc().CurrentTryingStageId);
            Assert.Equal(9, Doc().CurrentTryingFloorId);
            Assert.Contains("rule D001", server.Log);
        }
    }

    [Fact]
    public void LockedDungeonAndClosedStageIgnoreTaps()
    {
        using (var server = Server(TutorialDone))
        {
            int after = 0;
            RunSelect(1200, () => ++after > 30,
                "DungeonSelect +60 tap SSDSBC/Main#dg_icon02",                  // 深き洞窟: stage 3 not cleared
                "DungeonSelect +30 tap SSDSBC/Main#bt_stage02");                 // stage 2: stage 1 not cleared
            var ui = Select().SSDSBC;
            Assert.Equal("？？？？", ui.DungeonName2.text);
            Assert.Equal("はじまりの森", ui.DisplayDungeonName.text);
            Assert.Equal(1, Doc().CurrentTryingDungeonId);
            Assert.Equal(1, Doc().CurrentTryingStageId);
        }
    }

    [Fact]
    public void SwitchedCharacterIsStillCurrentAtTheNextStart()
    {
        using (var server = Server(TutorialDone))
        {
            // the second cell is ラカノフ (2): the first tap moves the cursor, the second switches
            RunSelect(1500, () => Doc().CurrentCharId == 2 && server.Log.Contains("rule UPDATE_USER_STATE"),
                "DungeonSelect +60 tap SSDSBC/Main#bt_agree",
                "DungeonSelect +60 tap CharaVerify/SSWindowsChVerifyIn#bt_ch_change",
                "DungeonSelect +60 tap ScrollCharaSelect/ScrollRoot/Source(Clone)[1]/StatusCellBase#ch_face",
                "DungeonSelect +30 tap ScrollCharaSelect/ScrollRoot/Source(Clone)[1]/StatusCellBase#ch_face");
            Assert.Equal(2, Doc().CurrentCharId);

            StartAgain(() => Scene() == "Title" && Doc().GetCharaIds().Length > 0);    // the program starts again with the same save
            Assert.Equal(2, Doc().CurrentCharId);
        }
    }

    [Fact]
    public void QuestWindowClosesAndAChosenBoostIsSpentOnDeparture()
    {
        using (var server = Server(TutorialDone))
        {
            // the quest window opens and closes; the departure window's empty first boost slot opens the boost
            // window, whose first item (1: consumables[1], one in stock) is chosen
            RunSelect(1500, () => Scene() == "DungeonMain",
                "DungeonSelect +60 tap SSDSBC/Main#bt_quest",
                "DungeonSelect +60 tap QuestWindow/MainWindow#bt_close",
                "DungeonSelect +60 tap SSDSBC/Main#bt_agree",
                "DungeonSelect +60 tap CharaVerify/SSWindowsChVerifyIn#icon_boost_xp",
                "DungeonSelect +60 tap CharaVerify/SSWindowBoostItem#icon_base01",
                "DungeonSelect +60 tap CharaVerify/SSWindowsChVerifyIn#bt_depart");
            Assert.Equal("DungeonMain", Scene());

            StartAgain(() => Scene() == "Title" && Doc().GetCharaIds().Length > 0);    // the program starts again: the server's stock
            Assert.Equal(new[] { 2, 0, 1, 0 }, Doc().Consumables);
            Assert.True(Doc().BoostItemTime[1] > 0);
        }
    }

    [Fact]
    public void RecoverButtonHealsTheCharacterWithAFreePotion()
    {
        using (var server = Server(50, TutorialDone))
        {
            RunSelect(600, () => Get(Select(), "state").ToString() == "Playing");
            Frames.SendApplicationEvent("OnApplicationFocus", true);   // back to the game: the select reads the HP again
            Assert.False(Select().HPGauge.RecoverButtonSprite.gameObject.activeInHierarchy);   // the departure window's, not open
            int max = CharactorMaster.GetActiveStatus(Doc(), Doc().CurrentCharId, Doc().CurrentLevel).TotalMaxHP;
            Player.Run(Steps(
                "DungeonSelect +60 tap SSDSBC/Main#bt_agree",
                "DungeonSelect +60 tap HPGauge/RecoverButtonSprite",
                "DungeonSelect +60 tap HealWindow/WindowSprite#bt_potion",
                "DungeonSelect +60 tap Window01/WindowSprite#bt_ok"), 1500, 60, null, () => Doc().FreePotionRemain == 2);
            Assert.Equal(max, Doc().GetCurrentChara().CurrentHP);
            Assert.Contains("rule USE_FREE: \"ok\"", server.Log);
        }
    }

    // ---- the rules: which dungeons and stages are open ----

    static string Table(string name)
    {
        var root = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../.."));
        return File.ReadAllText(Path.Combine(root, "data/tables/assets/exportitemroot/tables", name + ".txt.mobile", name + ".txt"));
    }

    static HSDLocalDocuments User(string root, string stock, DungeonStage.DungeonType type)
    {
        var doc = new HSDLocalDocuments();
        doc.Init();
        doc.ReadBasicInfo(JsonMapper.ToObject(root));
        doc.ReadUserStockInfo(JsonMapper.ToObject(stock));
        doc.CurrentDungeonType = type;
        return doc;
    }

    [Fact]
    public void NormalDungeonOpensWhenItsStageIsClearedAndStagesOpenInTurn()
    {
        DungeonStage.InitInstance(Table("dungeon_stage_master"));
        var fresh = User("{\"user_name\":\"a\",\"progress\":{\"stages\":{},\"scores\":{}}}", "{\"mahouseki\":0}", DungeonStage.DungeonType.Normal);
        Assert.Equal(DungeonStage.DungeonState.UnlockedWithoutPrompt, DungeonStage.GetDungeonState(fresh, 1));
        Assert.Equal(DungeonStage.DungeonState.NotUnlockedWithoutPrompt, DungeonStage.GetDungeonState(fresh, 2));
        var stages = DungeonStage.GetStagesInDungeon(1);
        Assert.True(stages[0].CheckIsStageOpened(fresh));
        Assert.False(stages[1].CheckIsStageOpened(fresh));

        var cleared = User("{\"user_name\":\"a\",\"progress\":{\"stages\":{\"1\":{\"stars\":1},\"2\":{\"stars\":1},\"3\":{\"stars\":1}},\"scores\":{}}}", "{\"mahouseki\":0}", DungeonStage.DungeonType.Normal);
        Assert.Equal(DungeonStage.DungeonState.UnlockedWithoutPrompt, DungeonStage.GetDungeonState(cleared, 2));
        Assert.True(stages[1].CheckIsStageOpened(cleared));
        cleared.LoadCurrentDungeonEntries();
        Assert.Equal(2, cleared.GetLatestOpenedDungeonId());                // the select starts at the deepest open one
    }

    [Fact]
    public void TrainingGroundsFollowTheStockStatesAndTheirKeys()
    {
        DungeonStage.InitInstance(Table("dungeon_stage_master"));
        var doc = User("{\"user_name\":\"a\"}", "{\"mahouseki\":0,\"shuren_dungeon_states\":{\"11\":0,\"12\":1}}", DungeonStage.DungeonType.Shuren);
        Assert.Equal(DungeonStage.DungeonState.ShurenNotUnlockedWithPrompt, DungeonStage.GetDungeonState(doc, 11));
        Assert.Equal(DungeonStage.DungeonState.UnlockedWithoutPrompt, DungeonStage.GetDungeonState(doc, 12));
        doc.ReadUserStockInfo(JsonMapper.ToObject("{\"mahouseki\":0,\"shuren_dungeon_states\":{\"11\":2,\"12\":1}}"));
        Assert.Equal(DungeonStage.DungeonState.ShurenTemporarilyNotUnlockedWithPrompt, DungeonStage.GetDungeonState(doc, 11));
        Assert.Equal(0, DungeonStage.GetRequiredShurenKeys(11));
        Assert.Equal(1, DungeonStage.GetRequiredShurenKeys(12));
        Assert.Equal(11, DungeonStage.GetFirstShurenDid());
    }

    [Fact]
    public void ListsHoldTheirTypeLessHiddenAndPastEventDungeons()
    {
        DungeonStage.InitInstance(
            "1,森,initial,t,clear,300,1,s1,h,通常,bgm02,1,,,,\n" +
            "999,チュートリアル,initial,t,clear,600,9000,s,h,通常,bgm01,-1,,,,\n" +
            "10,祭壇,initial,t,clear,300,6,s6,h,イベント,bgm04,2,,,,\n" +
            "20,過去の祭り,initial,t,clear,300,20,s20,h,イベント,bgm04,1,20000101,20000131,,\n" +
            "11,修練場,initial,t,clear,300,7,s7,h,修練場,bgm05,1,,,,key:0\n");
        Assert.Equal(new[] { 1 }, DungeonStage.GetCurrentAvailableDungeonList(DungeonStage.DungeonType.Normal).ConvertAll(e => e.did).ToArray());
        Assert.Equal(new[] { 10 }, DungeonStage.GetCurrentAvailableDungeonList(DungeonStage.DungeonType.EventDungeon).ConvertAll(e => e.did).ToArray());
        Assert.Equal(new[] { 11 }, DungeonStage.GetCurrentAvailableDungeonList(DungeonStage.DungeonType.Shuren).ConvertAll(e => e.did).ToArray());
    }

    // ---- the selector's loop numbers: five icon slots 192 apart, re-used as the row scrolls ----

    [Fact]
    public void LoopNumbersWrapSlotsAroundTheCentre()
    {
        var n = new DungeonSelectLoopNumbers();
        Assert.Equal(new[] { -384f, -192f, 0f, 192f, 384f }, System.Array.ConvertAll(n.entries, e => e.Value));

        // the first dungeon at the centre (DugeonSelectBaseController.SetInitialPosition(0, ..): offset 384): the
        // two slots past the right edge move to the left, before the first dungeon
        n.allOffset = 384;
        n.ProcessOverflow(false);
        Assert.Equal(new[] { 0f, 192f, 384f, -384f, -192f }, new[] { n.GetNumber(0), n.GetNumber(1), n.GetNumber(2), n.GetNumber(3), n.GetNumber(4) });
        Assert.Equal(new[] { 0, 1, 2, -2, -1 }, System.Array.ConvertAll(n.entries, e => e.Index));
        Assert.Equal(1, n.SearchGOIndexFromId(2));                   // list index 1 (+1) is in slot 1 (dg_icon02)

        // scrolled left by three cells: slots come back on the right with the next list indexes
        var changed = new System.Collections.Generic.List<int>();
        n.OnCellChanged = le => changed.Add(le.Index);
        n.allOffset = 384 - 3 * 192;
        n.ProcessOverflow(true);
        Assert.Equal(new[] { 3, 4, 5 }, changed.ToArray());
        Assert.Equal(new[] { -384f, -192f, 0f, 192f, 384f }, new[] { n.GetNumber(1), n.GetNumber(2), n.GetNumber(3), n.GetNumber(4), n.GetNumber(0) });
        Assert.Equal(new[] { 5, 1, 2, 3, 4 }, System.Array.ConvertAll(n.entries, e => e.Index));
    }
}
