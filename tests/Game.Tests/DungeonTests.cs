using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The dungeon (DungeonMain): a new user's first battle, a stage played floor by floor to its clear, a loss; and the
// rules they rest on, through the game's classes: CombatJudgement's damage, attributes and bad states, the bad
// state counters, a boss's states, a special attack on enemies, the stage's event queue and its end judgements.
public class DungeonTests : EngineRun
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static object Get(object o, string field) { return o.GetType().GetField(field, Any).GetValue(o); }
    static HSDLocalDocuments Doc() { return (HSDLocalDocuments)typeof(HSDLocalScene).GetField("doc", Any).GetValue(null); }
    static MainGameData Data() { return HSDLocalScene.GetMainGameDataS(); }
    static string Scene() { return SceneManager.GetActiveScene().name; }
    static StageDemoMaster Stage() { return Scene() == "DungeonMain" ? StageDemoMaster.Master : null; }
    static string StageState()
    {
        var stage = Stage();
        if (stage == null) return null;
        var state = Get(stage, "state");
        return state.GetType().GetMethod("Peek").Invoke(state, null).ToString();
    }
    // The stage's running events of a kind (its frame actions).
    static T[] Running<T>() where T : class
    {
        var stage = Stage();
        if (stage == null) return new T[0];
        return ((Dictionary<int, List<FrameAction>>)Get(stage, "allObjects")).Values.SelectMany(l => l).OfType<T>().ToArray();
    }
    static List<EnemyScript> Enemies() { var l = new List<EnemyScript>(); if (Stage() != null) Stage().ForEachEnemies((Action<EnemyScript>)l.Add); return l; }
    static bool EnemyWithin(float distance)
    {
        return Enemies().Any(e => e.IsLive && e.transform.position.x - Stage().MainChara.transform.position.x < distance);
    }
    // Each test is a run of the program: no BGM plays yet (the game keeps the playing one's bundle in a static, and a
    // new BGM unloads the old one's: another run's boss BGM would take this run's with it).
    public DungeonTests() { BGMComponent.currentClip = null; }

    static Player.Step[] Steps(params string[] lines) { return Array.ConvertAll(lines, Player.ParseStep); }

    static readonly string[] TermsAndName =
    {
        "InitialFlow +30 tap Oshirase/ACheck#part 1",
        "InitialFlow +20 tap Oshirase/AgreeBtn#part 4",
        "UserNameEntryScene +60 type InputDialog/UserInput Hero",
        "UserNameEntryScene +10 tap InputDialog/MainSprite#bt_ok",
        "UserNameEntryScene +30 tap Window01/WindowSprite#bt_ok",
    };

    static bool TitleReady()
    {
        var title = Scene() == "Title" ? GameObject.Find("Title").GetComponent<TitleScene>() : null;
        return title != null && Get(title, "state").ToString() == "Playing"
            && ((ICollection<KeyValuePair<string, bool>>)Get(title, "serverDataLoadFlags")).MatchForAllForBoolValues(false);
    }

    // A new user (terms and name, at a device's pace while the account is made) at the title, the tables and the
    // user's objects loaded.
    static void NewUserAtTitle()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 3000, 60, "InitialScene", () => Scene() == "Loading");
        Player.Run(Steps(), 300000, 0, null, TitleReady);
        Assert.True(TitleReady(), "stopped in " + Scene());
    }

    // Enters a floor as the dungeon select leaves the user: the character's HP from its share, then the game's own
    // entry to a floor (D001 and the reservation, then Loading and the dungeon).
    static void Enter(int floor)
    {
        Doc().GetCurrentChara().ApplyCharHP(Doc());
        typeof(DebugScene).GetMethod("TryStageByFloorId", Any).Invoke(null, new object[] { floor, Doc(), Data() });
    }

    // Runs on from the scene there is, as fast as frames go, the steps in order, until the condition holds.
    static void Play(Func<bool> until, params string[] steps)
    {
        Player.Run(Steps(steps), 200000, 0, null, until);
        Assert.True(until(), "stopped in " + Scene() + " (" + StageState() + ")");
    }
    static void Act(string step) { Assert.True(Player.Do(Player.ParseStep(step)), step); }

    [Fact]
    public void NewUsersFirstBattleTeachesGuardAndSpecialAttackThenOpensTheTown()
    {
        using (new ServerRun())
        {
            NewUserAtTitle();
            Act("tap Field");                                                       // the opening, then the tutorial floor
            Play(() => StageState() == "PlayingWindow04");
            Assert.Equal(9990, Doc().CurrentTryingFloorId);

            // msg001; a slime falls to the walking attack; the guard lesson's slime comes: the finger holds it off
            Play(() => Running<TutorialGuardJudgement>().Length == 1 && EnemyWithin(160), "DungeonMain +30 tap Window04/WindowSprite#bt_ok");
            var guard = Running<TutorialGuardJudgement>()[0];
            Act("press GameMainTouchField");
            Play(() => Running<TutorialGuardJudgement>().Length == 0);
            Assert.Equal("None", Get(guard, "state").ToString());                   // passed: it let the wave go on

            // the special attack's lesson: the hold has charged it; let go on its button when the slime is in reach
            Play(() => Running<TutorialSAFinishJudgement>().Length == 1 && EnemyWithin(200));
            var sa = Running<TutorialSAFinishJudgement>()[0];
            Assert.True((bool)Get(Stage().MainChara, "willFinishBlow"));
            var enemies = Enemies().Where(e => e.IsLive).ToList();
            Act("release UIForSpecialAttack/ButtonEntries0/UIButton");
            Play(() => sa.IsSAFinished);
            Assert.Contains(enemies, e => !e.IsLive);

            Play(() => Scene() == "Caravan");                                       // the tutorial's end: the town
            Assert.Equal(1, PlayerPrefs.GetInt(BCPPKeys.BattleTutorial, 0));
        }
    }

    [Fact]
    public void StageOneIsPlayedFloorByFloorToItsClear()
    {
        using (var server = new ServerRun())
        {
            NewUserAtTitle();
            Enter(1);
            var floors = new List<int>();
            Play(() => { if (Stage() != null && !floors.Contains(Doc().CurrentTryingFloorId)) floors.Add(Doc().CurrentTryingFloorId); return Scene() == "DungeonResultScene"; },
                "DungeonMain +30 tap EventSkitObject/BaloonIcon",                 // skit801 at the way on
                "DungeonMain +30 tap UIButtonForOpenRouteWindow#bt_next",
                "DungeonMain +30 tap WindowRoute/MainWindow#text_bt");            // on to floor 2
            Assert.Equal(new[] { 1, 2 }, floors);
            Assert.True(Data().SessionTotalDamage > 0);                            // the slimes hit back
            Assert.True(Doc().IsStageCleared(1));
            Assert.Contains("rule D002: [", server.Log);
        }
    }

    [Fact]
    public void LevelOneCharacterFallsToTheForestBossAndTheLossGoesToTheResult()
    {
        using (new ServerRun())
        {
            NewUserAtTitle();
            Enter(6);
            var bossStates = new List<string>();
            Play(() =>
            {
                var boss = Enemies().OfType<E030Script>().FirstOrDefault();
                var st = boss == null ? null : Get(boss, "eState").ToString();
                if (st != null && !bossStates.Contains(st)) bossStates.Add(st);
                return StageState() == "GameOver";
            });
            Assert.Equal(new[] { "Standing", "PlayMagic", "Waiting" }, bossStates);  // it casts once in reach, then waits
            Assert.Equal(0, Stage().MainChara.LiveHP);

            Play(() => Scene() == "DungeonResultScene", "DungeonMain +10 tap StageFailed");
            Assert.False(Data().ClearSuccessFlag);
            Assert.True(HSDLocalScene.CheckGameSessionStore("GameRetire"));
        }
    }
}
