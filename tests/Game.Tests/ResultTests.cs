using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// A run of stage 1 (dungeon 1, floors 1 and 2) as the dungeon leaves the documents and the session for the
/// result scene, through the game's own calls in the dungeon's order: entering (DungeonSelectScene), each floor
/// (StageDemoMaster: the floor's reserved exp, kills, treasures picked up; NextFloorProcess), and the end
/// (EndStageProcess on a clear with its D002, the game-over touch on a loss). The reservation is made the way D001's
/// answer holds it (reserved_info of the floors), sent as the client's own creation call X1, since the server
/// stand-in's D001 reserves no floors.
public static class DungeonRunForResult
{
    public const int Slime = 1, FloorExp = 30, FloorGold = 10, BoxItem = 10200;

    static void Call(object o, string method, params object[] args)
    {
        typeof(HSDLocalScene).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
    }

    static void Wait(Func<bool> done, string what)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException(what);
            System.Threading.Thread.Sleep(5);
            Frames.Step();
        }
    }

    static string Box(int bindex, int boxType, int item)
    {
        return "{\"box_type\":" + boxType + ",\"bindex\":" + bindex + ",\"item_id\":" + item + ",\"gold\":5,\"box_seq\":0," +
               "\"normal_flag\":true,\"boost_flag\":false,\"attr\":[{\"attr_id\":1,\"lv\":2}],\"skill\":[]}";
    }

    /// Enters stage 1 with the current character; each floor holds one box.
    public static void Enter()
    {
        var doc = EngineRun.Doc();
        var mgd = HSDLocalScene.GetMainGameDataS();
        doc.CurrentTryingDungeonId = 1;
        doc.CurrentTryingStageId = 1;
        doc.CurrentTryingFloorId = 1;
        mgd.ResetCurrentSessionMemory();
        doc.StoreQuestStateBeforeEnter();
        doc.CurrentTryingStageTargetSec = DungeonStage.GetStageTargetTimeInSec(doc.CurrentTryingStageId);
        string floor(int f, int bindex, int type) =>
            "\"" + f + "\":{\"fixed\":[" + Box(bindex, type, BoxItem) + "],\"floor\":{\"exp\":" + FloorExp + ",\"gold\":" + FloorGold + "},\"routeData\":[" + (f + 1) + "]}";
        var json = "{\"rule_id\":\"X1\",\"creates\":[{\"table\":\"BcUserDungeon\",\"sid\":1,\"cid\":\"" + doc.HCCurrentSelectedCharObjId +
                   "\",\"items\":[],\"reserved_info\":{" + floor(1, 1, 0) + "," + floor(2, 2, 1) + "}}]}";
        bool done = false;
        // the dungeon scene downloads the jingles and hands them to JingleMaster (the result plays the level-up one)
        var scene = HSDLocalScene.CurrentScene;
        var jingles = Enumerable.Range(1, 4).Select(AudioSourceMaster.GetJingle).ToArray();
        Call(scene, "InitReserveLoading");
        foreach (var j in jingles) Call(scene, "AddReserveLoadingUnmanagedAssetBundle", j);
        Call(scene, "StartReservedDownload", (Action)(() => { Call(scene, "LoadJingleAsset", (object)jingles); done = true; }));
        Wait(() => done, "jingles");
        done = false;
        new HCObjectsExchange().CallObjectsExchange(HSDLocalScene.CurrentScene, json, "X1", (dat, hed) => { doc.StoreDungeonInfo(dat); done = true; },
            e => throw new Exception("reservation: " + e));
        Wait(() => done, "reservation");
        doc.SetLatesetTryingInfo();
    }

    /// Floors 1 and 2 (lost on floor 2 unless cleared): the floor's exp, `kills` slimes and 5 damage on each, the
    /// reserved boxes picked up (or left), `seconds` on each floor.
    public static void PlayFloors(int kills, int seconds, bool pickUp = true)
    {
        var doc = EngineRun.Doc();
        var mgd = HSDLocalScene.GetMainGameDataS();
        foreach (var f in new[] { 1, 2 })
        {
            doc.CurrentTryingFloorId = f;
            mgd.AddReservedExp(doc.GetTotalExp(f));
            for (int i = 0; i < kills; i++) mgd.AddBeatCountInSession(Slime);
            if (pickUp) foreach (var box in doc.GetCurrentReservedDropItems()) mgd.AddTreasureData(box, 0f);
            mgd.AddTotalDamageAmountInSession(5);
            mgd.AddElapsedTime(seconds * 60);
            if (f == 1) mgd.StoreClearedFloodId(f);
        }
    }

    /// EndStageProcess: the last floor cleared, the result sent (D002) and read back, as the clear animation's end does.
    public static void Clear(double hpPerCent)
    {
        var doc = EngineRun.Doc();
        var mgd = HSDLocalScene.GetMainGameDataS();
        mgd.StoreClearedFloodId(doc.CurrentTryingFloorId);
        mgd.StoreClearResult();
        mgd.ChuukeiKikanFlag = false;
        HSDCharaEntry cur = doc.GetCurrentChara();
        cur.LiveHPPerCent = hpPerCent;
        cur.SetCurrentRatio(doc, mgd);
        var beatResult = new PlayGrowExpResult();
        doc.ApplyBeatCountInSession(mgd.SessionBeatCount);
        doc.ApplyCurrentTotalScore(beatResult, mgd);
        doc.SetScoreInStage(doc.CurrentTryingStageId, beatResult.ScoreForTotal);
        doc.CurrentStars = beatResult.ScoreStars;
        bool[] results = QuestMaster.CheckQuestState(doc.CurrentTryingDungeonId, doc, new int[3]);
        int aCleared = doc.SetStageCleared();
        if (aCleared == 2) mgd.SetsRevealDungeon = true;
        else if (aCleared == 1) mgd.SetsRevealStage = true;
        mgd.SetModifyStarsAnimation(doc);
        bool done = false;
        new HCObjectsExchange().ApplyDungeonResult(HSDLocalScene.CurrentScene, mgd.SessionStoredClearedFloorId, mgd.ServerIds,
            doc.CurrentTryingStageId, cur.LiveHPPerCent, 0, 1, beatResult.ScoreForTotal, results, mgd.SessionBeatCount, (dat, hed) =>
            {
                PauseData.DeletePausedData();
                var es = dat["create_models"];
                var ids = dat["info"]["ri"].GetIntArray();
                for (int i = 0; i < es.Count; i++)
                {
                    var equip = doc.ReadEquipInfo(es[i]);
                    mgd.ApplyTempInfo(equip, ids[i]);
                    var item = mgd.NewItemsValues.Find(e => e.ServerItemIndex == ids[i]);
                    if (item == null) continue;
                    item.SetSkills(equip.ActiveAttrs, equip.PassiveSkills);
                    item.SetValues(equip.MainValue, equip.SubValue);
                }
                BCGameLogic.ProcessNewGetFlag(mgd, doc);
                int goldBeforeStore = doc.Gold;
                doc.ReadUserStockInfo(dat.GetUpdateModels().GetBCUserStockEntry());
                mgd.GrowForResult = doc.ApplyPlayCoinExpScoreResult(mgd, goldBeforeStore);
                dat.GetUpdateModels().GetBCUserCharEntries().ForEach(e => doc.ReadCharInfo(e));
                doc.ApplyWorkValues();
                doc.CalclateAvailableEntries();
                mgd.GrowForResult.afterAwakeLevel = doc.workCurrentAwakeLevel;
                done = true;
            }, e => throw new Exception("D002: " + e));
        Wait(() => done, "D002");
    }

    /// StageDemoMaster's game-over touch: the run is lost with what it picked up.
    public static void Lose(double hpPerCent)
    {
        var doc = EngineRun.Doc();
        var mgd = HSDLocalScene.GetMainGameDataS();
        HSDCharaEntry ce = doc.CurrentChara;
        ce.LiveHPPerCent = hpPerCent;
        ce.SetCurrentRatio(doc, mgd);
        mgd.ClearSuccessFlag = false;
        HSDLocalScene.SetGameSessionStore("GameRetire", true);
        mgd.StoreFailedResult();
    }
}

/// The dungeon result (DungeonResultScene): both flows from the player after a run of stage 1, and the rules they rest on.
public class ResultTests : EngineRun
{

    /// A new user at the title, as the boot flow leaves them (terms, name, loading).
    static void Boot()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 3000, 60, "InitialScene",
            () => Scene() == "Title" && Doc() != null && Doc().GetCharaIds().Length > 0);
        Assert.Equal("Title", Scene());
    }

    /// The player at the result scene (where the dungeon sends it) with the steps, until the dungeon select.
    static DungeonResultScene Result(int frames, params string[] steps)
    {
        DungeonResultScene scene = null;
        Action<Scene, LoadSceneMode> loaded = (s, m) => { if (s.name == "DungeonResultScene") scene = (DungeonResultScene)HSDLocalScene.CurrentScene; };
        SceneManager.sceneLoaded += loaded;
        Player.Run(Steps(steps), frames, 60, "DungeonResultScene", () => Scene() == "DungeonSelect");
        SceneManager.sceneLoaded -= loaded;
        Assert.Equal("DungeonSelect", Scene());
        return scene;
    }

    /// The number a sprite shows in digit parts cut from a strip (left + size * digit); hidden parts are leading zeros.
    static int Shown(SsSprite s, int left, int size, params string[] parts)
    {
        return parts.Aggregate(0, (n, p) => n * 10 + (s.GetPart(p).IsVisible ? ((int)s.GetPart(p).PictArea.x - left) / size : 0));
    }
    static string[] Places(string prefix, int digits)
    {
        return Enumerable.Range(0, digits).Select(i => prefix + (int)Math.Pow(10, digits - 1 - i)).ToArray();
    }

    [Fact]
    public void ClearedRunShowsCoinsScoreStarsClearsTheQuestLevelsUpOpensTreasuresAndGoesOn()
    {
        using (new ServerRun())
        {
            Boot();
            DungeonRunForResult.Enter();
            DungeonRunForResult.PlayFloors(kills: 3, seconds: 400);
            DungeonRunForResult.Clear(80);
            var scene = Result(1500,
                "DungeonResultScene +300 tap TopBanner",                          // after coins, score and stars: the quests
                "DungeonResultScene +60 tap TopBanner",                           // the quest met: its reward
                "DungeonResultScene +60 tap RewardDetail/MainWindowSprite#bt_ok",
                "DungeonResultScene +60 tap TopBanner",                           // the experience
                "DungeonResultScene +120 tap TopBanner",
                "DungeonResultScene +120 tap TopBanner",                          // after the status: the treasures
                "DungeonResultScene +120 tap TopBanner",                          // the new item's window
                "DungeonResultScene +90 tap TopBanner",                           // the first result's tutorial skit
                "DungeonResultScene +60 tap Window04/WindowSprite#bt_ok",
                "DungeonResultScene +60 tap TsugiheButton#text");
            var doc = Doc();

            // coins 5000 + 30 (two floors' 10 and two boxes' 5); the score, the stage's best, is worth 2 stars
            var value = scene.WindowResultValue.MainWindowSprite;
            Assert.Equal(5000, Shown(value, 856, 16, Places("num_co_", 6)));
            Assert.Equal(30, Shown(value, 632, 16, Places("num_co_p_", 5)));
            Assert.Equal(5030, doc.Gold);
            Assert.Equal((int)doc.Progress["scores"]["1"], Shown(value, 616, 32, Places("num_total_", 6)));
            Assert.Equal(new[] { true, true, false }, new[] { "star01", "star02", "star03" }.Select(p => value.GetPart(p).IsVisible));
            Assert.Equal(2, doc.GetStarValueByStage(1));

            // quest 1 (5 slimes) met by the run's 6 kills: checked, and its reward (a potion) shown and given
            Assert.Equal(new[] { true, false, false }, scene.NewQuestCleared);
            Assert.Equal("回復薬", scene.RewardDetail.ItemName.text);
            Assert.Equal(3, doc.Consumables[0]);

            // 60 exp passes level 1's 50: level 2 is shown, with the level-up jingle
            Assert.Equal(2, Shown(scene.LvExp.LvSprite, 0, 40, "num_10", "num_1"));
            var jingles = JingleMaster.GetInstance();                           // (unloaded since, on leaving)
            Assert.NotNull((object)jingles.JingleSource.clip);
            Assert.Same(jingles.jingle04, jingles.JingleSource.clip);
            Assert.Equal((2, 60), (doc.CurrentLevel, doc.CurrentChara.TotalExp));

            // both boxes opened and kept; the other cells stay empty
            var cells = scene.UIForClearStage.TreasureCells;
            Assert.True(cells[0].AnimeFinishedFlag && cells[1].AnimeFinishedFlag);
            Assert.All(cells.Skip(2), c => Assert.Equal(TreasureCell.CellDisplay.Invisible, c.CellType));
            Assert.Equal(9, doc.BCEquipCache.Count);
        }
    }

    [Fact]
    public void LostRunsTreasuresAreProtectedOnRequestAndShownKept()
    {
        using (new ServerRun())
        {
            Boot();
            DungeonRunForResult.Enter();
            DungeonRunForResult.PlayFloors(kills: 3, seconds: 60);
            DungeonRunForResult.Lose(0);
            var scene = Result(1000,
                "DungeonResultScene +120 tap TopBanner",                          // the treasures: protect them?
                "DungeonResultScene +90 tap FailedWindowHogo/WindowSprite#text_bt01",
                "DungeonResultScene +120 tap TopBanner",                          // the kept treasures open
                "DungeonResultScene +60 tap TsugiheButton#text");
            var doc = Doc();

            Assert.Contains("あと3回", scene.FailedWindowHogo.WindowText.text);
            Assert.Equal(2, doc.FreeReserveRemain);
            Assert.Equal(9, doc.BCEquipCache.Count);
            var cells = scene.UIForClearStage.TreasureCells;
            Assert.True(cells[0].AnimeFinishedFlag && cells[1].AnimeFinishedFlag);
            Assert.Equal(TreasureCell.CellDisplay.Invisible, cells[2].CellType);
        }
    }

    [Fact]
    public void LostRunsTreasuresAreLostWhenProtectionIsDeclinedUsedUpOrThereIsNothing()
    {
        using (new ServerRun())
        {
            Boot();
            // declined: nothing kept, no protection used
            DungeonRunForResult.Enter();
            DungeonRunForResult.PlayFloors(kills: 0, seconds: 60);
            DungeonRunForResult.Lose(0);
            Result(600, "DungeonResultScene +120 tap TopBanner", "DungeonResultScene +90 tap FailedWindowHogo/WindowSprite#bt_close");
            Assert.Equal((7, 3), (Doc().BCEquipCache.Count, Doc().FreeReserveRemain));

            // none left today: told so, OK, nothing kept
            DungeonRunForResult.Enter();
            DungeonRunForResult.PlayFloors(kills: 0, seconds: 60);
            DungeonRunForResult.Lose(0);
            Doc().FreeReserveRemain = 0;
            var scene = Result(600, "DungeonResultScene +120 tap TopBanner", "DungeonResultScene +90 tap FailedWindowNotHogo/MainSprite#bt_ok");
            Assert.Equal("アイテム保護回数が\n残っていません。", scene.FailedWindowNotHogo.WindowText.text);
            Assert.Equal("", scene.FailedWindowHogo.WindowText.text);                  // the protect dialog is not offered
            Assert.Equal(7, Doc().BCEquipCache.Count);

            // no box picked up: nothing to protect
            DungeonRunForResult.Enter();
            DungeonRunForResult.PlayFloors(kills: 0, seconds: 60, pickUp: false);
            DungeonRunForResult.Lose(0);
            Doc().FreeReserveRemain = 3;
            scene = Result(600, "DungeonResultScene +120 tap TopBanner", "DungeonResultScene +90 tap FailedWindowNotHogo/MainSprite#bt_ok");
            Assert.Equal("獲得できる戦利品は\nありません。", scene.FailedWindowNotHogo.WindowText.text);
            Assert.Equal((7, 3), (Doc().BCEquipCache.Count, Doc().FreeReserveRemain));
        }
    }

    static readonly string Tables = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../data/tables/assets/exportitemroot/tables"));
    static string Table(string name) { return File.ReadAllText(Path.Combine(Tables, name + ".mobile", name)); }

    [Fact]
    public void RunsExperienceRaisesTheLevelAtTheTablesThresholdsNeverLowerAndAtMost40()
    {
        CharactorMaster.InitInstance(Table("char_tables.txt"));            // level 1 needs 50, level 2 100 more
        CharaPersonalMaster.InitInstance(Table("char_master.txt"));
        AwakeSkillMaster.InitInstance(Table("awake_skill_master.txt"));
        foreach (var (level, exp, gained, after) in new[] { (1, 0, 49, 1), (1, 0, 50, 2), (1, 20, 130, 3), (5, 0, 10, 5), (38, 37050, 1950, 40), (40, 400000, 5000, 40) })
        {
            var doc = new HSDLocalDocuments();
            doc.ReadCharInfo(JsonMapper.ToObject("{\"obj_id\":\"ch_1\",\"chara_id\":1,\"level\":" + level + ",\"total_exp\":" + exp + "}"));
            var mgd = new MainGameData();
            mgd.AddReservedExp(gained);
            var r = doc.ApplyPlayCoinExpScoreResult(mgd, 0);
            Assert.Equal((level, exp, after, exp + gained), (r.BeforeLv, r.BeforExp, r.AfterLv, r.AfterExp));
        }
    }

    [Fact]
    public void QuestsAreMetByTheDungeonsKillsOverRunsAndByEveryStagesStars()
    {
        QuestMaster.InitInstance(Table("quest_master.txt"));                // 1: 5 slimes, 2: 3 goblins, 3: all stages at 3 stars
        DungeonStage.InitInstance(Table("dungeon_stage_master.txt"));
        var doc = new HSDLocalDocuments { CurrentTryingDungeonId = 1, CurrentTryingStageId = 1 };
        Func<bool[]> check = () => QuestMaster.CheckQuestState(1, doc, new int[3]);
        doc.StoreQuestStateBeforeEnter();
        Assert.Equal(new bool[3], doc.QuestClearStateForResult);

        doc.ApplyBeatCountInSession(new Dictionary<int, int> { { 1, 4 }, { 2, 3 } });
        Assert.Equal(new[] { false, true, false }, check());
        doc.CurrentTryingDungeonId = 999;                                   // another dungeon's slime does not count
        doc.ApplyBeatCountInSession(new Dictionary<int, int> { { 1, 1 } });
        Assert.Equal(new[] { false, true, false }, check());
        doc.CurrentTryingDungeonId = 1;                                     // the next run here does
        doc.ApplyBeatCountInSession(new Dictionary<int, int> { { 1, 1 } });
        Assert.Equal(new[] { true, true, false }, check());

        foreach (var (sid, stars) in new[] { (1, 3), (2, 3), (3, 2) })
        {
            doc.CurrentTryingStageId = sid;
            doc.CurrentStars = stars;
            doc.SetStageCleared();
        }
        Assert.Equal(new[] { true, true, false }, check());
        doc.CurrentStars = 3;                                               // stage 3 again, at 3 stars
        doc.SetStageCleared();
        Assert.Equal(new[] { true, true, true }, check());

        doc.StoreQuestStateBeforeEnter();                                   // met before a run: not new at its result
        Assert.Equal(new[] { true, true, true }, doc.QuestClearStateForResult);
    }
}
