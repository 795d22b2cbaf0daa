using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The dungeon (DungeonMain): a new user's first battle, a stage played floor by floor to its clear, a loss; and the
// rules they rest on, through the game's classes: CombatJudgement's damage, attributes and bad states, the bad
// state counters, a boss's states, a special attack on enemies, the stage's event queue and its end judgements.
public class DungeonTests : EngineRun
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static MainGameData Data() { return HSDLocalScene.GetMainGameDataS(); }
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

    // A new user (terms and name, at a device's pace while the account is made) at the title, the tables and the
    // user's objects loaded (at 1000 frames a second: the Loading shows its notice for five seconds of real time).
    static void NewUserAtTitle()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 3000, 60, "InitialScene", () => Scene() == "Loading");
        Player.Run(Steps(), 300000, 1000, null, TitleReady);
        Assert.True(TitleReady(), "stopped in " + Scene());
    }

    // Enters a floor as the dungeon select leaves the user: the character's HP from its share, then the game's own
    // entry to a floor (D001 and the reservation, then Loading and the dungeon).
    static void Enter(int floor)
    {
        Doc().GetCurrentChara().ApplyCharHP(Doc());
        typeof(DebugScene).GetMethod("TryStageByFloorId", Any).Invoke(null, new object[] { floor, Doc(), Data() });
    }

    // The town in the state (Skit: a skit line shown in full; ShowDetail: its equipment window's skill detail).
    static bool TownReady(string state)
    {
        var town = Scene() == "Caravan" ? GameObject.Find("Caravan").GetComponent<CaravanScene>() : null;
        if (town == null) return false;
        if (state == "ShowDetail") return Get(town.WindowEquip, "lstate").ToString() == state;
        if (state != "Skit") return Get(town, "state").ToString() == state;
        return Get(town, "state").ToString() == "PlayingSkit" && town.CaBR.MainText.text != "" && !(bool)Get(Get(town, "skitPlayer"), "onProcess");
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
            Play(() => Scene() == "Op" && Get(Root<OpSceneScript>(), "state").ToString() == "WaitForInputText2Sec");
            var op = Root<OpSceneScript>();                                         // after a text, two seconds before the next
            Assert.True(Player.Run(Steps(), 1000, 0, null, () => Get(op, "state").ToString() != "WaitForInputText2Sec") > 2 * 60);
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

            // the town's first visit (skit005, the login bonus, the notices), then its equipment lesson: the second
            // sword, the detail of its passive skill, equip it; the dungeon button is shown
            foreach (var step in new[] { "Skit Anchors", "Skit Anchors", "PlayingLogonBonus LoginBonusWindow/MainSprite#bt_close",
                "PlayingWindow02 Win02/MainSprite#bt_ok", "PlayingOshiraseWebView OshiraseWebView/CloseButton",
                "TutorialToEquipButton StatusField/MainSprite#bt_equip", "Skit Anchors", "SelectingEquipTutorial WindowEquip/EquipWindowMain#icon_area02",
                "Skit Anchors", "SelectingEquipTutorial WindowEquip/DetailSprite#icon_skl_psv01", "ShowDetail Anchors", "Skit Anchors",
                "SelectingEquipTutorial WindowEquip/SubmitButton#part 3" })
            {
                var state = step.Split(' ')[0];
                Play(() => TownReady(state));
                Act("tap " + step.Substring(state.Length + 1));
                Play(() => true, "+10 wait");                                       // the tap taken
            }
            Play(() => TownReady("AfterEquipTutorial"));
            Assert.Equal(Doc().GetCurrentEquip(EquipWindowState.TabName.Weapon, 1).HoneyCombObjectId, Doc().CurrentChara.Equips[0]);
            Assert.True(BCConnectFlow.CheckServerFlag(Doc(), "Tutorial"));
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
            var jingles = JingleMaster.GetInstance();                                // the clear's first jingle, of 10 ms here
            var shortJingle = (AudioClip)Activator.CreateInstance(typeof(AudioClip), Any, null, new object[] { "jingle01", 0.01f }, null);
            Play(() => { if (Stage() != null) { jingles.jingle01 = shortJingle; if (!floors.Contains(Doc().CurrentTryingFloorId)) floors.Add(Doc().CurrentTryingFloorId); } return Scene() == "DungeonResultScene"; },
                "DungeonMain +30 tap EventSkitObject/BaloonIcon",                 // skit801 at the way on
                "DungeonMain +30 tap UIButtonForOpenRouteWindow#bt_next",
                "DungeonMain +30 tap WindowRoute/MainWindow#text_bt");            // on to floor 2
            Assert.Equal(new[] { 1, 2 }, floors);
            Assert.True(Data().SessionTotalDamage > 0);                            // the slimes hit back
            Assert.True(Doc().IsStageCleared(1));
            Assert.Contains("rule D002: [", server.Log);
            Assert.True(jingles.BGMSourceDiversion.isPlaying);                     // the second plays on as the BGM: its routine is over
            Assert.True((bool)Get(Get(jingles, "jingleCoroutine"), "done"));
        }
    }

    [Fact]
    public void SecondCharactersSecondSpecialAttackHurtsTheEnemyItHits()
    {
        // character 2's 疾風突き (SA02) opens at level 5
        using (new ServerRun("--start", EditedStart(start => start["charas"][1]["level"] = 5)))
        {
            NewUserAtTitle();
            Doc().SetCurrentCharId(2);
            Enter(1);
            // the hold charges both special attacks; a slime in reach, the second's button takes the focus (as the stage
            // gives it to a finger over the button: the stand-in's buttons have no touch area) and the finger lets go
            Play(() => StageState() == "Playing");
            Act("press GameMainTouchField");
            Play(() => (bool)Get(Stage().MainChara, "completeAllFinishBlow") && EnemyWithin(200));
            Assert.IsType<SA02>(Stage().MainChara.SAMotions[1].SAProcess);
            var enemies = Enemies();
            Act("release");
            Stage().MainChara.UIFeedbackUIFocus(1);
            Play(() => enemies.Any(e => e.HitBySpecialAttack));
            Assert.Contains(enemies, e => e.HitBySpecialAttack && e.EnemyCurrentHP < e.MaxHP);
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

    // ---- the rules, through the game's classes ----

    static readonly string TableDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../data/tables/assets/exportitemroot/tables"));
    static string Table(string name) { return File.ReadAllText(Path.Combine(TableDir, name + ".mobile", name)); }
    static readonly string DataDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../Data/Dungeon"));

    // Enemies (monster_impl_data, then monster_master): 1 a slime, 2 a slime weak to fire (resistance -100%), 3 a slime
    // behind a 50% guard, 4 one whose blows poison, 5 one whose blows stun, 6 the forest's boss.
    static readonly string Impl = "enemy_id,,name,lv,hp,attack,damage_ratio,exp,gold,crystal,reg_fire,reg_water,reg_plant,reg_light,reg_dark,special_params,etc_params\n" +
        "1,1,スライム,1,30,4,100,5,10,0,0,0,0,0,0,,\n" +
        "2,1,スライム,1,30,4,100,5,10,0,-100,0,0,0,0,,\n" +
        "3,1,スライム,1,30,4,100,5,10,0,0,0,0,0,0,," + new string(',', 28) + ",,,ガード:50%,\n" +
        "4,1,スライム,1,30,4,100,5,10,0,0,0,0,0,0,," + new string(',', 28) + ",,毒:100%:5,,\n" +
        "5,1,スライム,1,30,4,100,5,10,0,0,0,0,0,0,," + new string(',', 28) + ",,気絶:100%,,\n" +
        "6,2,森の主,5,300,30,80,60,100,3,0,0,0,0,0,,\n";
    static readonly string MonsterMaster = ",ssax,size,name,weight,,,,,,,,,,,,,,,,,,,dragon,magic,undead,flying,nature,demon,hard,small,large,reg_poison,reg_stun,reg_seal,reg_freeze,reg_attr,move_speed,attack_info,other_info,special_info\n" +
        "1,e001,S,スライム,1,,,,,,,,,,,,,,,,,,,0,0,0,0,1,0,0,1,0,0,0,0,0,0,1.0,,,\n" +
        "2,e030,L,森の主,2,,,,,,,,,,,,,,,,,,,0,1,0,0,1,0,1,0,1,0,0,0,0,0,0.75,,,\n";

    // A blow's sides: a level 1 fighter (character 1: strength 11, defence 6) with a sword of 10 carrying fire level 10
    // (+20% on the weak) and a shield of 4, on a stage (its buffs at 1; the particles and sound a bad state starts).
    class Fight
    {
        public HSDLocalDocuments Doc;
        public StageDemoMaster Stage;
        public MovingChara Chara;

        public Fight()
        {
            CharactorMaster.InitInstance(Table("char_tables.txt"));
            ItemsMaster.InitInstance(Table("equip_master.txt"));
            ActiveAttrs.InitInstance(Table("active_attrs.txt"));
            AwakeSkillMaster.InitInstance(Table("awake_skill_master.txt"));
            CharaPersonalMaster.InitInstance(Table("char_master.txt"));
            Monsters.InitInstance(Impl, MonsterMaster);
            Doc = new HSDLocalDocuments();
            typeof(UserNameEntryScene).GetMethod("ParseInitialJson", Any).Invoke(null, new object[] { Doc, JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "fighter.json"))) });

            Stage = Sleeping<StageDemoMaster>("stage");
            Stage.BuffAtkRatio = Stage.BuffDefRatio = 1;
            Stage.ParticleSources = Sleeping<ParticleMaster>("particles");
            Stage.ParticleSources.Poision = new GameObject("poison").AddComponent<ParticleSystem>();
            Stage.ParticleSources.Stun = new GameObject("stun").AddComponent<ParticleSystem>();
            var persistent = Sleeping<PersistentComponent>("persistent");
            persistent.AudioMasterObject = Sleeping<AudioMaster>("audio");
            persistent.AudioMasterObject.Groups = Enumerable.Range(0, 4).Select(i => new AudioGroup()).ToArray();
            HSDLocalScene.PersistentSingleton = persistent;
            Chara = new GameObject("chara").AddComponent<MovingChara>();
            Chara.SetParentStage(Stage);
            Chara.CurrentFrenzyBonusRatio = 1;                                  // as its OnStart sets it
        }

        // A component whose object sleeps (no Awake): the pieces of a scene the rule needs, set by hand.
        static T Sleeping<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        public EnemyScript Enemy(int eid)
        {
            var e = Sleeping<EnemyScript>("enemy");
            e.RefData = Monsters.GetImplementedMonsterDataByEID(eid);
            e.AttackPower = e.RefData.Attack;
            typeof(EnemyScript).GetField("defaultBadStatusParams", Any).SetValue(e, e.RefData.WorkBadStatus);   // as OnStart sets it
            e.SetParentStage(Stage);
            return e;
        }

        // A blow with the random draws of seed 1: (damage to the enemy, to the character, the workspace)
        public Tuple<float, float, CombatJudgement.CombatWorkspace> Blow(Func<CombatJudgement.CombatWorkspace> judge)
        {
            UnityEngine.Random.InitState(1);
            var ws = judge();
            return Tuple.Create(ws.ResultDamageToEnemy, ws.ResultDamageToChara, ws);
        }
    }

    [Fact]
    public void BlowsTradeTheAttackByTheEnemysRatioAgainstItsAttackLessTheDefence()
    {
        var f = new Fight();
        var slime = f.Enemy(1);
        var boss = f.Enemy(6);

        // sword 21 (11 + 10) by the ratio, ±10%; the slime's 4 is under the defence 10 (6 + shield 4): the least, 1
        var onSlime = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, slime, f.Stage));
        Assert.InRange(onSlime.Item1, 21 * 0.9f, 21 * 1.1f);
        Assert.InRange(onSlime.Item2, 1f, 1.1f);
        // the boss takes 80%; its 30 comes through as 30 - 10 + 30 / (10 / 2 + 1) = 25, ±10%
        var onBoss = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, boss, f.Stage));
        Assert.InRange(onBoss.Item1, 21 * 0.8f * 0.9f, 21 * 0.8f * 1.1f);
        Assert.InRange(onBoss.Item2, 25 * 0.9f, 25 * 1.1f);

        // guarding (a push): nothing to the boss, half its blow (rounded down) to the character
        var push = f.Blow(() => CombatJudgement.ProcessPushAttack(f.Doc, f.Chara, boss, f.Stage));
        Assert.Equal(0, push.Item1);
        Assert.InRange(push.Item2, Mathf.Floor(25 * 0.9f / 2), Mathf.Floor(25 * 1.1f / 2));
        Assert.Equal(Mathf.Floor(push.Item2), push.Item2);

        // a special attack: the attack by the SA's ratio (150%), nothing back to the character
        var ppw = new PreProcessWorkspace { SADamageRatio = 1.5f };
        var sa = f.Blow(() => CombatJudgement.ProcessSpecialAttack(f.Doc, f.Chara, boss, f.Stage, ppw));
        Assert.Equal(onBoss.Item1 * 1.5f, sa.Item1, 3);
        Assert.Equal(0, sa.Item2);
    }

    [Fact]
    public void FinishedTrainingsJoinTheAttackTheDefenceAndTheEquipmentLimit()
    {
        var f = new Fight();
        var boss = f.Enemy(6);
        var before = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, boss, f.Stage));
        int limit = f.Doc.MaxEquips;

        // attack and defence training (3 each) and the storage tactic (5 places) finished, as the stock reads them
        f.Doc.ReadUserStockInfo(JsonMapper.ToObject(@"{""tactics_states"": {""bt_red_00_010"": 1, ""bt_red_00_020"": 1, ""bt_red_01_060"": 1}}"));
        var after = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, boss, f.Stage));
        Assert.Equal(before.Item1 * 24 / 21, after.Item1, 3);
        // the boss's 30 against the defence 13: 30 - 13 + 30 / (13 / 2 + 1) = 21 in place of 25
        Assert.Equal(before.Item2 * 21 / 25, after.Item2, 3);
        Assert.Equal(limit + 5, f.Doc.MaxEquips);
    }

    [Fact]
    public void AttributesAndGuardShapeTheDamage()
    {
        var f = new Fight();
        var plain = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(1), f.Stage)).Item1;

        // the sword's fire (level 10: 20%) on a slime weak to fire: +20%, shown as a weak hit of fire
        var weak = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(2), f.Stage));
        Assert.Equal(plain * 1.2f, weak.Item1, 3);
        Assert.True(weak.Item3.ResultIsWeakAttrKiller);
        Assert.Equal(HSActiveAttrType.AttackFire, weak.Item3.AttrForEffect);
        Assert.Equal(20, weak.Item3.WeakEffectPercent);
        // no weakness, no bonus
        Assert.False(f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(1), f.Stage)).Item3.ResultIsWeakAttrKiller);

        // an enemy's guard of 50% halves what lands
        Assert.Equal(plain * 0.5f, f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(3), f.Stage)).Item1, 3);

        // the sword's human killer (skill 80) of 10% on the forest's boss, of that race (魔): +10%, shown as a killer hit
        var onBoss = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(6), f.Stage)).Item1;
        f.Doc.ReadEquipInfo(JsonMapper.ToObject(@"{""obj_id"": ""10100_1700000000_3"", ""bc_user_equip"": 10100, ""pasvs"": [[80, [10]]]}"));
        var killer = f.Blow(() => CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(6), f.Stage));
        Assert.Equal(onBoss * 1.1f, killer.Item1, 3);
        Assert.Equal(10, killer.Item3.WeakEffectPercent);
    }

    [Fact]
    public void AnEnemysPoisonAndStunTakeTheWalkingCharacterButNotTheGuardingOne()
    {
        var f = new Fight();
        var state = typeof(MovingChara).GetField("state", Any);
        state.SetValue(f.Chara, Enum.Parse(state.FieldType, "Pushing"));
        CombatJudgement.ProcessPushAttack(f.Doc, f.Chara, f.Enemy(4), f.Stage);
        CombatJudgement.ProcessPushAttack(f.Doc, f.Chara, f.Enemy(5), f.Stage);
        Assert.False(f.Chara.IsPoison());
        Assert.False((bool)Get(f.Chara, "willStunFlag"));

        state.SetValue(f.Chara, Enum.Parse(state.FieldType, "Walking"));
        CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(4), f.Stage);
        Assert.True(f.Chara.IsPoison());
        var poison = Get(f.Chara, "poisonCounter");
        Assert.Equal((60, 3600f), ((int)Get(poison, "PoisonFreq"), (float)Get(poison, "PoisonTotalTime")));   // a tick a second for a minute
        CombatJudgement.ProcessNormalAttack(f.Doc, f.Chara, f.Enemy(5), f.Stage);
        Assert.True((bool)Get(f.Chara, "willStunFlag"));                           // stunned once the knock back ends
        Assert.True(f.Chara.knockbackFlag);
    }

    [Fact]
    public void BadStateCountersTickAndWearOff()
    {
        // poison: its damage every PoisonFreq frames while its time lasts
        var poison = new PoisonCounter { IsPoisoned = true, PoisonFreq = 60, PoisonTotalTime = 180, PoisonDamage = 5, ParticleController = new PoisonParticleController() };
        int ticks = 0;
        poison.PoisonDamageCallback = p => ticks++;
        int frames = 0;
        while (poison.IsPoisoned) { poison.OnProcess(); frames++; }
        Assert.Equal((3, 181), (ticks, frames));

        // stun: over after StunCount frames, which it tells
        var stun = new StunCounter { IsStunning = true, StunCount = 16, ParticleController = new StunParticleController() };
        bool woke = false;
        stun.StunEndedCallback = s => woke = true;
        for (int i = 0; i < 15; i++) stun.OnProcess();
        Assert.True(stun.IsStunning);
        stun.OnProcess();
        Assert.True(woke && !stun.IsStunning);

        // acid: a second; seal: SealedCount frames, told
        var acid = new AcidCounter { IsAcid = true };
        for (int i = 0; i < 59; i++) acid.OnProcess();
        Assert.True(acid.IsAcid);
        acid.OnProcess();
        Assert.False(acid.IsAcid);
        var seal = new SealedCounter { IsSealed = true, SealedCount = 30 };
        bool unsealed = false;
        seal.SealedEndedCallback = s => unsealed = true;
        for (int i = 0; i < 30; i++) seal.OnProcess();
        Assert.True(unsealed && !seal.IsSealed);
    }

    // A floor's waves as floor_wave_1 lists them: rows of (event, spawn point, type, enemy id, black drop).
    static List<FloorWaves.WaveEventData> Waves(params string[][] rows)
    {
        var floor = new FloorWaves.FloorData();
        var waves = new List<FloorWaves.WaveEventData>();
        foreach (var r in rows)
        {
            if (r[0] != "") waves.Add(new FloorWaves.WaveEventData { EventId = r[0], ParentFloorData = floor });
            waves.Last().AddEntry(new List<string> { r[0], "100", "10", "", "", "", "", r[1], r[2], "", r[3], "0", "1", "1", "", r[4] });
        }
        return waves;
    }

    // What the queue hands the stage when the character is at x (and the flags raised, when given).
    static List<string> Handed(StageEventQueue q, float x, params string[] flags)
    {
        foreach (var f in flags) q.SetFlag(f);
        if (q.HasAnyQueuedFlags) q.refreshFlagQueue(x);
        q.OnFrame(x, 320);
        var got = new List<string>();
        q.ForEachProcessEvents(e => { got.Add(e.IsTypeJudgement ? e.JudgementType + ":" + e.getArg(4) : e.instType + ":" + e.origEnt.SpawnPoint); return true; });
        return got;
    }

    [Fact]
    public void EventQueueHandsTheWavesInOrderAndEndsTheFloorOrTheStage()
    {
        Monsters.InitInstance(Impl, MonsterMaster);
        DungeonStage.InitInstance(Table("dungeon_stage_master.txt"));
        var floor = new[]
        {
            new[] { "event_start_1", "0", "モンスター", "1", "" },
            new[] { "", "240", "モンスター", "6", "" },
            new[] { "event_start_2", "0", "モンスター", "1", "10300:512" },
        };

        // a floor with a way on (floor 2): the first wave comes as the character nears each spawn point (440 ahead
        // of it, seen 320 before); its clear judgement at its last spawn point; the next wave on its flag
        var q = new StageEventQueue(Waves(floor), new[] { 2 }, new List<ItemBaseInterface>(), false, 1);
        Assert.Equal(new[] { HSDEnemyType.e001, HSDEnemyType.e030 }, q.GetAllEnemyTypes().OrderBy(t => t));
        Assert.Empty(Handed(q, 120));
        Assert.Equal(new[] { "CreateEnemy:0" }, Handed(q, 121));
        Assert.Equal(new[] { "CreateEnemy:240" }, Handed(q, 361));
        Assert.Equal(new[] { "ClearEnemy:event_start_2" }, Handed(q, 681));
        Assert.Empty(Handed(q, 5000));                                     // the second wave waits for its flag
        Assert.Empty(Handed(q, 5000, "event_start_2"));                    // from where it is raised
        Assert.Equal(new[] { "CreateEnemy:0" }, Handed(q, 5121));
        Assert.Equal(new[] { "EndFloor:2" }, Handed(q, 5441));

        // the stage's last floor: the last wave with enemies opens with the boss warning and ends the stage
        q = new StageEventQueue(Waves(floor), new[] { 0 }, new List<ItemBaseInterface>(), false, 1);
        Assert.Equal(new[] { "CreateEnemy:0" }, Handed(q, 121));
        Assert.Equal(new[] { "CreateEnemy:240" }, Handed(q, 361));
        Assert.Equal(new[] { "ClearEnemy:event_start_2" }, Handed(q, 681));
        Assert.Equal(new[] { "ShowBossWarning:0" }, Handed(q, 5000, "event_start_2"));
        Assert.Equal(new[] { "CreateEnemy:0", "EndStage:" }, Handed(q, 5441));

        // the floor's reserved boxes ride on its enemies: the black box on the enemy whose wave names a black drop
        var black = BCEquipEntry.CreateFromReserved(new BCEDFixedEntry { BoxType = 3, BoxIndex = 7, ItemId = 10300, BoxSeq = 0 }, 6);
        var wood = BCEquipEntry.CreateFromReserved(new BCEDFixedEntry { BoxType = 1, BoxIndex = 8, ItemId = 10100 }, 6);
        q = new StageEventQueue(Waves(floor), new[] { 0 }, new List<ItemBaseInterface> { black, wood }, false, 1);
        var entries = ((List<StageEventEntry>)Get(q, "all")).Concat((List<StageEventEntry>)Get(q, "current")).ToList();
        Assert.Same(black, entries.Single(e => e.origEnt != null && e.origEnt.WorkBlackDrop != null).TreasureItem);
        Assert.Single(entries, e => e.TreasureItem == wood);
    }

    [Fact]
    public void ClearJudgementWaitsForTheWavesEnemiesAndTheStagesEventsThenRaisesTheNextWave()
    {
        var go = new GameObject("stage");
        go.SetActive(false);
        var stage = go.AddComponent<StageDemoMaster>();
        foreach (var list in new[] { "cache", "cacheForDelete" }) typeof(StageDemoMaster).GetField(list, Any).SetValue(stage, new List<FrameAction>());
        typeof(StageDemoMaster).GetField("cacheForPauseSprite", Any).SetValue(stage, new List<WithSsSprites>());
        stage.endStopFlags = new SimpleLock();
        var q = new StageEventQueue(new List<FloorWaves.WaveEventData>(), new int[0], new List<ItemBaseInterface>(), false, 1);
        stage.CreateClearEnemyJudge(q, "event_start_2");
        var judge = ((List<FrameAction>)Get(stage, "cache")).OfType<ClearEnemyJudgement>().Single();

        stage.IncrLiveEnemyCount();                                    // an enemy of the wave stands
        judge.OnFrame();
        int skit = stage.endStopFlags.SetLock();                       // it falls while a skit holds the stage
        stage.DecrLiveEnemyCount();
        judge.OnFrame();
        Assert.False(q.HasAnyQueuedFlags);
        stage.endStopFlags.ReleaseLock(skit);
        judge.OnFrame();
        Assert.True(q.HasAnyQueuedFlags);                              // the next wave's flag
        Assert.Contains(judge, (List<FrameAction>)Get(stage, "cacheForDelete"));

        // a tutorial lesson passed lets the wave go on at once (its enemy may still stand)
        stage.CreateClearEnemyJudge(q, "event_start_3");
        judge = ((List<FrameAction>)Get(stage, "cache")).OfType<ClearEnemyJudgement>().Last();
        stage.IncrLiveEnemyCount();
        HSDLocalScene.SetGameSessionStore(ClearEnemyJudgement.SKIP_SESSION_KEY, true);
        judge.OnFrame();
        Assert.False(HSDLocalScene.CheckGameSessionStore(ClearEnemyJudgement.SKIP_SESSION_KEY));
        Assert.Equal(2, ((System.Collections.ICollection)Get(q, "flags")).Count);
    }
}

