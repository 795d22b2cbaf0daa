using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;

/// The master tables, each in its own format, read by the game's parsers into the entries the game then reads;
/// and the server's JSON read into the player's entries.
public class DataTests : EngineRun
{
    // The game's scene base, downloading its SOTable bundles as it downloads the tables before a scene.
    class TableScene : HSDLocalScene
    {
        public bool Loaded;
        public void Download(string masterList, string[] relPaths)
        {
            masterListManager.Parse(masterList);
            InitReserveLoading();
            AddReserveLoadingAssetBundles(relPaths);
            StartReservedDownload(() => Loaded = true);
        }
    }

    // Puts each SOTable (built in code from its rows) in a bundle in a folder, lists them in a master list whose base
    // is that folder, and lets a scene download them.
    HSDLocalScene DownloadSOTables(params (string path, string[][] rows)[] tables)
    {
        var dir = Path.Combine(SaveDir, "bundles");
        var list = new Dictionary<string, object>();
        foreach (var (path, rows) in tables)
        {
            var table = (SOTable)ScriptableObject.CreateInstance(typeof(SOTable));
            table.Read(rows.Select(r => r.ToList()).ToList());
            var json = JsonSerializer.Serialize(new Dictionary<string, object> {
                ["$type"] = "SOTable", ["SourceLines"] = table.SourceLines.Select(l => new { l.SourceCells }) });
            var file = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry(Path.GetFileNameWithoutExtension(path) + ".json").Open()))
                w.Write(json);
            list[path] = new { version = 1 };
        }
        var before = MasterListManager.MasterListURL;
        MasterListManager.MasterListURL = new Uri(Path.Combine(dir, "masterlist.json")).AbsoluteUri;
        try
        {
            var scene = new GameObject("scene").AddComponent<TableScene>();
            scene.Download(JsonSerializer.Serialize(list), tables.Select(t => t.path).ToArray());
            for (int i = 0; i < 200 && !scene.Loaded; i++) { Frames.Step(); Thread.Sleep(2); }
            Assert.True(scene.Loaded);
            return scene;
        }
        finally { MasterListManager.MasterListURL = before; }
    }

    [Fact]
    public void EquipTablesCreateWeaponsShieldsAndAccessories()
    {
        ItemsMaster.InitInstance(
            "equip_master,item_id,icon,class,name,equip_lv,item_lv,drop_group,chest_type,rarity,skill_groups,max_value,max_sub_value,skill1,skill1_name,skill1_prob,skill2,skill2_name,skill2_prob,skill3,skill3_name,skill3_prob,skill4,skill4_name,skill4_prob,skill5,skill5_name,skill5_prob,fixed_attrs,price\n" +
            "weapons\n" +
            ",1001,item_sword000,sword,ウッドソード,1,1,,0,1,,5,1,998,,0,998,,0,998,,0,998,,0,998,,0,,50\n" +
            ",10200,item_sword002,sword,フレイムソード,1,2,2,0,2,,14,4,998,,0,998,,0,998,,0,998,,0,998,,0,\"1:1,6:2\",200\n" +
            ",10300,item_lance001,lance,アイアンスピア,1,3,2,1,2,,16.5,5,0,会心強化,1024,999,,512,998,,0,998,,0,998,,0,,300\n" +
            ",未定,item_sword009,sword,試作の剣,1,1,2,0,1,,1,1,998,,0,998,,0,998,,0,998,,0,998,,0,,10\n" +
            "shields\n" +
            ",20200,item_shield002,shield,アイアンシールド,1,2,2,0,1,,10,0,15,,1024,998,,0,998,,0,998,,0,998,,0,,200\n" +
            "accessories\n" +
            ",30100,item_ring001,ring,ちからの指輪,1,1,1,0,1,,4,0,0,,1024,998,,0,998,,0,998,,0,998,,0,,100\n");
        WeaponSkillMaster.InitInstance(
            "type,skill_type_id,skill_id,name,sword,spear,short_sword,axe,a,b,c,d,e,f,rarity,group,params,description,price\n" +
            "weapon,1,0,会心強化,1,1,1,1,0,0,0,0,0,0,10,1,10,クリティカルダメージ+{0}%,50\n" +
            "weapon,2,30,未実装,-,-,-,-,0,0,0,0,0,0,10,1,5,使えない,50\n" +
            "shield,3,15,小ダメージ無効,1,1,1,1,0,0,0,0,0,0,10,1,3,{0}以下のダメージを受けない,80\n");
        ActiveAttrs.InitInstance(
            "weapon,1,火属性攻撃,火に弱い敵へのダメージ+{0}%,2,4,6\n" +
            "shield,1,火属性防御,火の攻撃のダメージ-{0}%,1,2,3\n" +
            ",2,未定,,9,9,9\n");

        var weapon = Assert.IsType<HSDWeaponEntry>(ItemsMaster.GetEntry(10200).Create(1, 3));
        Assert.Equal((10200, 14f, 4f), (weapon.WeaponId, weapon.Attack, weapon.Critical));
        Assert.Equal((HSActiveAttrType.AttackFire, 3), (weapon.ActiveAttrs[0].AttrType, weapon.ActiveAttrs[0].AttrLevel));
        Assert.Equal(new[] { 1, 6 }, ItemsMaster.GetEntry(10200).GetFixedAttrs());
        var shield = Assert.IsType<HSDShieldEntry>(ItemsMaster.GetEntry(20200).Create(1, 2));
        Assert.Equal((20200, 10f, (HSActiveAttrType)1001), (shield.ShieldId, shield.Defence, shield.ActiveAttrs[0].AttrType));
        var ring = Assert.IsType<HSDAccessoryEntry>(ItemsMaster.GetEntry(30100).CreatePlain());
        Assert.Equal((30100, 4f), (ring.AccessoryId, ring.Defence));

        // passive skills: a sure one (1024) by its id, a drawn one as 999, none (998) left out
        var lance = ItemsMaster.GetEntry(10300);
        Assert.Equal((16.5f, 300), (lance.MaxValue, lance.BasePrice));
        Assert.Equal(new[] { 0, 999 }, lance.GetFixedPassiveSkills());
        Assert.Equal("会心強化", WeaponSkillMaster.GetSkillEntry(lance.ItemType, 0).SkillName);
        Assert.Equal(80, WeaponSkillMaster.GetSkillEntry("shield", 15).Price);
        Assert.Null(WeaponSkillMaster.GetSkillEntry("weapon", 30));

        // drop groups (no group: -1) and chest colours; the row whose id is no number is left out, and an unknown
        // id reads as the wooden sword 1001
        Assert.Equal(new[] { 10200, 10300, 20200 }, ItemsMaster.GetRandomItemByGroup(2).Select(e => e.ItemId));
        Assert.Equal(-1, ItemsMaster.GetEntry(1001).DropGroup);
        Assert.Equal(10300, ItemsMaster.GetRandomItemByGroupWithColor(new[] { 2 }, 2).ItemId);
        Assert.Equal(1001, ItemsMaster.GetEntry(99999).ItemId);

        // an attribute's value by level, and what the next level asks of a synthesis
        Assert.Equal(4, ActiveAttrs.GetActiveAttrEntryByAttr(HSActiveAttrType.AttackFire).GetTableValue(2));
        Assert.Equal(3, ActiveAttrs.GetActiveAttrEntryByAttr((HSActiveAttrType)1001).GetTableValue(3));
        AttrGrowMaster.InitInstance(DownloadSOTables((AttrGrowMaster.AssetBundlePath, new[] {
            new[] { "1", "0", "10", "10" }, new[] { "2", "10", "20", "14" }, new[] { "3", "35", "30", "21" } })));
        var grow = AttrGrowMaster.TheInstance.Entries[3];
        Assert.Equal((35, 30, 21), (grow.ExpRequired, grow.ExpForMaterial, grow.CostForMaterial));
    }

    [Fact]
    public void CharacterTablesGiveLevelsPeopleAndAwakeSkills()
    {
        CharactorMaster.InitInstance(
            "1,1,102,11,6,50,1,0,0\n" +
            "1,2,114,13,7,100,2,0,0\n" +
            "1,3,126,15,8,150,3,1,0\n" +
            ",4,999,99,99,999,0,0,0\n" +
            "2,1,90,12,5,60,1,0,0\n");
        var lv2 = CharactorMaster.GetEntry(1, 2);
        Assert.Equal((114, 13, 7, 150), (lv2.MaxHP, lv2.BaseStrength, lv2.BaseDefence, lv2.TotalExpWork));
        Assert.Equal(300, CharactorMaster.GetEntry(1, 3).TotalExpWork);
        Assert.Equal(12f, CharactorMaster.GetAttack(2, 1));
        Assert.Equal(0f, CharactorMaster.GetAttack(1, 4));

        // ten people (the game gives the first ten their special attacks); a dummy is left out
        CharaPersonalMaster.InitInstance("11,ダミー,,,,,,0,0\n" + string.Join("\n", Enumerable.Range(1, 10).Select(i =>
            $"{i},仲間{i},説明{i},剣士,sword,\"1,2,6\",\"1,2,6\",{(i < 7 ? "0" : "\"1,2\"")},0")));
        Assert.Equal(10, CharaPersonalMaster.GetAllChara().Count);
        var third = CharaPersonalMaster.GetEntryById(3);
        Assert.Equal(("仲間3", "剣士"), (third.CharaName, third.CharaJobName));
        Assert.Equal(new[] { 1, 2, 6 }, third.AwakeSkillIds);
        Assert.Equal("1,2", CharaPersonalMaster.GetEntryById(7).AvailableConditionString);

        // a skill's name line, then its levels
        AwakeSkillMaster.InitInstance(
            "awake_id/level,name/description,skill_code,params,cond1,cond2,cond3\n" +
            "1,烈光剣,,,,,\n" +
            "1,烈光剣 Lv1,sa,\"150,120,10\",C_LV_1,,\n" +
            "2,烈光剣 Lv2,sa,\"180,130,15\",C_LV_20,,\n" +
            "2,天翔撃,,,,,\n" +
            "1,天翔撃 Lv1,sa,\"150,120,10\",C_LV_5,,\n");
        Assert.Equal("烈光剣", AwakeSkillMaster.GetSkillEntry(1).AwakeSkillName);
        Assert.Equal("C_LV_5", AwakeSkillMaster.GetSkillEntry(2).Entries[1].Cond1);
        var sa = Assert.Single(AwakeSkillMaster.GetAvailableSAIDs(1, new Dictionary<int, int> { [1] = 2, [2] = 0 }));
        Assert.Equal((1, 3), (sa.AwakeID, sa.SAID));
        Assert.Equal(new[] { 180f, 130f, 15f }, sa.Parameters);
        Assert.Equal(0.8f, sa.ParametersMinus100Ratio[0], 4);
    }

    [Fact]
    public void QuestTableGivesRewardsAndJudgesQuestsFromTheUsersCounts()
    {
        QuestMaster.InitInstance(
            "did,no,description,code,reward_icon,reward_message,reward_item,reward_description,amount,message_id,reward_code\n" +
            "1,1,スライムを5体倒す,\"BeatCount:1,5\",expen_item_icon_000,\"クエスト達成\n回復薬\n回復薬を1個手に入れました。\",回復薬,HPを全回復する薬,1,quest_001_1,item_000\n" +
            "1,2,ゴブリンを3体倒す,\"BeatCount:2,3\",expen_item_icon_001,\"クエスト達成\n経験値ブースト\n経験値ブーストを1個手に入れました。\",経験値ブースト,経験値が増える,,quest_001_2,item_001\n" +
            "1,3,全ステージをランク3以上でクリア,ClearRankAll:3,expen_item_icon_002,\"クエスト達成\nコインブースト\nコインブーストを1個手に入れました。\",コインブースト,ゴールドが増える,2,quest_001_3,item_002\n");
        DungeonStage.InitInstance(
            "1,はじまりの森,initial,森の入口を抜けろ,clear,300,1,森の入口,ヒント,通常,bgm02,1,,,,\n" +
            "1,はじまりの森,clearstage:1,森の奥を目指せ,clear,300,2,森の奥,ヒント,通常,bgm02,1,,,,\n");

        Assert.Equal(new[] { "回復薬", "経験値ブースト", "コインブースト" }, QuestMaster.GetQuestRewards(1));
        var quests = QuestMaster.GetQuestEntries(1);
        Assert.Equal(("item_000", 1, "quest_001_1"), (quests[1].RewardCode, quests[1].RewardItemAmount, quests[1].MessageId));
        Assert.Equal(-1, quests[2].RewardItemAmount);
        Assert.Equal(new[] { "", "", "" }, QuestMaster.GetQuestRewards(9));
        Assert.Equal(-1, QuestMaster.GetQuestEntries(9)[1].QuestNo);

        var doc = new HSDLocalDocuments();
        doc.ReadBasicInfo(JsonMapper.ToObject(
            "{\"user_name\":\"u\",\"last_char_id\":\"\",\"progress\":{\"stages\":{\"1\":{\"stars\":3},\"2\":{\"stars\":2}},\"scores\":{}}," +
            "\"quest_beat_counts\":[[1,1,4],[1,2,3]]}"));
        Assert.Equal(new[] { false, true, false }, QuestMaster.CheckQuestState(1, doc, new[] { 0, 0, 0 }));
        Assert.Equal(new[] { true, true, false }, QuestMaster.CheckQuestState(1, doc, new[] { 1, 0, 0 }));
    }

    [Fact]
    public void DungeonTablesGiveStagesFloorsAndWaves()
    {
        DungeonStage.InitInstance(
            "1,はじまりの森,initial,森の入口を抜けろ,clear,300,1,森の入口,敵をタップして攻撃しよう,通常,bgm02,1,,,,\n" +
            "1,はじまりの森,clearstage:1,森の主を倒せ,boss,400,2,森の奥,必殺技で一気に攻めよう,通常,bgm02,1,,,,scenario_end\n" +
            "1,はじまりの森,clearstage:2,,,,,,,通常,bgm02,1,,,,\n" +
            "2,深い洞窟,clearstage:2,洞窟を抜けろ,clear,500,3,洞窟の入口,,通常,bgm03,2,,,,\n" +
            "999,チュートリアル,initial,敵を倒せ,clear,600,9000,はじめての戦い,画面をタップ,通常,bgm01,-1,,,,\n");
        StageFloor.InitInstance(
            "1,1,はじまりの森,1,森の入口,森の入口 1F,1,1,\"10100,20100\",,2,,,,,1024:0:0,,,,,1,森の入口,30,10,2,0,1,0,0,0\n" +
            "2,1,はじまりの森,1,森の入口,森の入口 2F,1,1,,,0,,,,,1024:0:0,,,,,1,森の入口の奥,30,10,2,0,1,0,0,0\n" +
            "3,1,はじまりの森,2,森の奥,森の奥 1F,2,2,\"10200,20200\",,4,,,,,0:512:512,,,,,2,森の奥,80,30,0,0,1,0,0,0\n" +
            "4,1,はじまりの森,2,森の奥,森の主の間,2,2,10300B,,0,,,,,1024:0:0,,,,,3,森の主が待つ,120,50,0,0,1,0,0,0\n");
        var scene = DownloadSOTables((FloorWaves.AssetBundlePath, new[] {
            new[] { "floor/event", "weight", "exp", "", "", "", "", "spawn", "type", "", "enemy_id", "width", "amount", "param3", "flag", "black_drop" },
            new[] { "FloorID:003" },
            new[] { "event_start_1", "100", "10", "", "", "", "", "0", "モンスター", "", "1", "2", "2", "1", "", "" },
            new[] { "", "", "", "", "", "", "", "240", "モンスター", "", "2", "0", "1", "1", "", "20200:1024" },
            new[] { "event_start_2", "70", "13", "", "", "", "", "0", "モンスター", "", "1", "1", "1", "1", "", "" },
            new[] { "event_start_2", "30", "16", "", "", "", "", "0", "CallSkit", "", "0", "0", "0", "skit001", "", "" },
            new[] { "", "", "", "", "", "", "", "あとで", "モンスター", "", "2", "0", "1", "1", "", "" },
            new[] { "FloorID:004" },
            new[] { "event_start_1", "100", "60", "", "", "", "", "0", "モンスター", "", "4", "1", "1", "1", "", "10300:1024,10200:512" },
        }));
        FloorWaves.InitInstance(scene);

        // stages of a dungeon (the row without a target left out), the list without the hidden tutorial
        Assert.Equal(new[] { (1, true), (2, false) }, DungeonStage.GetStagesInDungeon(1).Select(s => (s.sid, s.IsHeader)));
        Assert.True(DungeonStage.IsFinalStageOnMainScenario(2));
        Assert.Equal(new[] { 1, 2 }, DungeonStage.GetCurrentAvailableDungeonList(DungeonStage.DungeonType.Normal).Select(d => d.did));
        Assert.Equal(2, DungeonStage.CheckAnyDungeonUnlocked(2));
        Assert.Equal(3, DungeonStage.GetDungeonEntry(2).FieldBGMId);

        // a stage's floors, its drops and the boss's drop
        Assert.Equal(3, DungeonStage.GetFirstFloorIdAtStage(1, 1));
        Assert.Equal(new[] { 3, 4 }, StageFloor.GetRelatedFloorIds(2));
        Assert.Equal(2, StageFloor.GetDeepLevel(2));
        Assert.Equal(new[] { 10200, 20200, 10300 }, StageFloor.GetDropItems(2));
        Assert.Equal((2, -1), (StageFloor.GetBossPosition(2), StageFloor.GetBossPosition(1)));
        Assert.Equal((30f, 80f), (StageFloor.GetFloorEntry(3).Gold.MinValue, StageFloor.GetFloorEntry(3).Gold.MaxValue));

        // a floor's waves: the first pattern of each event, or the one chosen; the line without a spawn point left out
        var waves = FloorWaves.GetFloorEventEntries(3, new List<int>());
        Assert.Equal(new[] { (0, 1), (240, 2) }, waves[0].Entries.Select(e => (e.SpawnPoint, e.EventId)));
        Assert.Equal(20200, waves[0].Entries[1].WorkBlackDrop.Entries[0].ItemId);
        var skit = FloorWaves.GetFloorEventEntries(3, new List<int> { 0, 1 })[1];
        Assert.True(skit.IsSafetyWave);
        Assert.Equal("skit001", Assert.Single(skit.Entries).ExtParam3);
        var boss = FloorWaves.GetFloorEventEntries(4, new List<int>())[0].DropEntries[0];
        Assert.Equal(0, boss.BlackSeqInFloor);
        Assert.Equal(new[] { (10300, 1024), (10200, 512) }, boss.Entries.Select(e => (e.ItemId, e.Numerator)));
    }

    [Fact]
    public void MonsterTablesGiveStatsRacesAndSpecials()
    {
        Monsters.InitInstance(
            "enemy_id,,name,lv,hp,attack,damage_ratio,exp,gold,crystal,reg_fire,reg_water,reg_plant,reg_light,reg_dark,special_params,etc_params\n" +
            "1,1,スライム,1,30,4,1.0,5,10,0,0,0,0,0,0,,\n" +
            "2,2,ゴブリン,3,70,9.5,0.8,12,20,1,-50,0,0,0,0,,\n" +
            "3,,未定,1,1,1,1,1,1,1,0,0,0,0,0,,\n" +
            "4,3,森の主,5,300,15,0.8,60,100,3,0,20,0,0,0,," + new string(',', 28) + ",ボス,毒:30%:5,ガード:40%,10%:20%\n",
            ",ssax,size,name,weight,,,,,,,,,,,,,,,,,,,dragon,magic,undead,flying,nature,demon,hard,small,large,reg_poison,reg_stun,reg_seal,reg_freeze,reg_attr,move_speed,attack_info,other_info,special_info\n" +
            "1,e010,S,スライム,1,,,,,,,,,,,,,,,,,,,0,0,0,0,1,0,0,1,0,0,0,0,0,0,1.0,,,\n" +
            "2,e015,M,ゴブリン,1,,,,,,,,,,,,,,,,,,,0,0,0,0,0,1,0,0,0,0,0,0,0,0,1.25,,,\n" +
            "3,e030,L,森の主,2,,,,,,,,,,,,,,,,,,,1,0,0,1,0,0,1,0,1,30,0,0,0,0,0.75,,,\n");

        var goblin = Monsters.GetImplementedMonsterDataByEID(2);
        Assert.Equal((3, 70, 9.5f, 0.8f, 12, 20), (goblin.Lv, goblin.HP, goblin.Attack, goblin.DamageRatio, goblin.ExP, goblin.Gold));
        Assert.Equal(0.5f, goblin.WorkRegFireRatio);
        Assert.True(goblin.GetIsWeakAttr(0));
        Assert.Equal(HSDEnemyType.e010, Monsters.GetImplementedMonsterDataByEID(1).GetEnemyType());
        Assert.False(Monsters.GetInstance().MonstersList.ContainsKey(3));
        Assert.Equal(2, Monsters.GetMonsterIdBySSAXName("e015"));

        // the boss's race flags, resistances and the special columns of a long row
        var boss = Monsters.GetImplementedMonsterDataByEID(4);
        var master = boss.GetMasterData();
        Assert.Equal((true, true, 30f, 0.75f), (master.CheckRaceFlag(0), master.CheckRaceFlag(3), master.RegPoison, master.BasicMoveSpeed));
        Assert.Equal((30, 5, 40, 10, 20), (boss.WorkBadStatus.Poison, boss.WorkBadStatus.PoisonDamage, boss.WorkGuard, boss.WorkBuff.Item1, boss.WorkBuff.Item2));
    }

    [Fact]
    public void ShopAndConsumableTablesGivePricesAndMedalCosts()
    {
        var scene = DownloadSOTables(
            (ShopEntriesMaster.AssetBundlePath, new[] {
                new[] { "item_a_001", "マナストーン 10個", "120", "マナストーンを10個購入します", "有償10個", "10", "0" },
                new[] { "item_a_002", "マナストーン 5個", "60", "マナストーンを5個購入します", "有償5個" },
                new[] { "item_b_001", "回復薬", "100", "HPを全回復する薬", "回復薬を1個購入します" },
                new[] { "item_d_001", "広告削除", "360", "広告を消します", "広告を消します" },
                new[] { "item_e_001", "修練場の鍵", "1", "鍵", "鍵を1個購入します" },
                new[] { "chara_003", "メリル", "500", "10", "5", "0", "0", "3", "0", "0", "0", "0" },
                new[] { "recover_hp", "HP回復", "50", "HPを全回復します" },
                new[] { "medals", "item_100", "item_101", "item_104" },
            }),
            (ComsumableItemMaster.AssetBundlePath, new[] {
                new[] { "item_000", "expen_item_icon_000", "回復薬", "HPを全回復する薬" },
                new[] { "item_100", "expen_item_icon_100", "赤のメダル", "仲間を迎えるときに使うメダル" },
                new[] { "item_101", "expen_item_icon_101", "青のメダル", "仲間を迎えるときに使うメダル" },
                new[] { "item_104", "expen_item_icon_104", "紫のメダル", "仲間を迎えるときに使うメダル" },
            }));
        ShopEntriesMaster.InitInstance(scene);
        ComsumableItemMaster.InitInstance(scene);

        var shop = ShopEntriesMaster.TheInstance;
        Assert.Equal(new[] { ("item_d_001", 0, 360), ("item_a_001", 10, 0), ("item_a_002", 0, 0) },
            shop.ManaStoneEntries.Select(e => (e.ShopEntryId, e.YuuryouStones, e.MuryouStones)));
        Assert.Equal(new[] { ("item_b_001", ShopEntriesMaster.ShopCostType.ManaStone), ("item_e_001", ShopEntriesMaster.ShopCostType.TicketBill) },
            shop.NormalEntries.Select(e => (e.ShopEntryId, e.CostType)));
        Assert.Equal(50, shop.RecoverEntry.Cost);
        Assert.Equal(new[] { "item_100", "item_101", "item_104" }, shop.MedalDefinitions);

        // a character's price in stones and medals, named from the consumables table
        var merill = ShopEntriesMaster.CreateEntry(3);
        Assert.Equal(500, merill.StonePrice);
        Assert.Equal("赤のメダル×10\n青のメダル×5\n紫のメダル×3\n", ComsumableItemMaster.CreateSpecialsCostDescription(merill.SpecialInfo).Replace("\r\n", "\n"));
        Assert.Null(ShopEntriesMaster.CreateEntry(4));
        Assert.Equal("回復薬", ComsumableItemMaster.GetItemByIcon("expen_item_icon_000").ItemName);
    }

    [Fact]
    public void LoginBonusTableGivesEachEventsPeriodAndDays()
    {
        LoginBonusMaster.InitInstance(DownloadSOTables((LoginBonusMaster.AssetBundlePath, new[] {
            new[] { "event", "day", "icon", "message", "amount", "message_id", "rule", "", "text" },
            new[] { "LB:001", "1", "expen_item_icon_000", "回復薬を1個", "1", "lb_001_1", "LOGIN_BONUS", "", "" },
            new[] { "2020/01/01", "2", "expen_item_icon_001", "経験値ブーストを1個", "1", "lb_001_2", "LOGIN_BONUS", "", "毎日ログインしよう！" },
            new[] { "2099/12/31", "3", "expen_item_icon_002", "コインブースト", "", "lb_001_3", "LOGIN_BONUS", "", "" },
            new[] { "", "4", "expen_item_icon_000", "", "2", "lb_001_4", "LOGIN_BONUS", "", "" },
            new[] { "", "5", "expen_item_icon_000", "回復薬を2個", "2", "lb_001_5", "LOGIN_BONUS", "", "" },
            new[] { "LB:002", "1", "expen_item_icon_003", "クリスタルブーストを1個", "1", "lb_002_1", "LOGIN_BONUS", "", "" },
            new[] { "2021/01/01", "2", "expen_item_icon_003", "クリスタルブーストを2個", "2", "lb_002_2", "LOGIN_BONUS", "", "週末限定" },
        })));

        var first = LoginBonusMaster.GetEntry("001");
        Assert.Equal(("2020/01/01", "2099/12/31", "毎日ログインしよう！"), (first.LBStart, first.LBEnd, first.Message));
        Assert.Equal(new[] { (1, 1), (2, 1), (3, -1), (5, 2) }, first.Entries.Select(e => (e.id, e.Amount)));
        Assert.Equal(("expen_item_icon_001", "lb_001_2", "LOGIN_BONUS"), (first.Entries[1].IconName, first.Entries[1].MessageId, first.Entries[1].RuleId));
        Assert.Equal(("週末限定", 2), (LoginBonusMaster.GetEntry("002").Message, LoginBonusMaster.GetEntry("002").Entries.Count));
        Assert.Null(LoginBonusMaster.GetEntry("003"));
    }

    [Fact]
    public void CaravanDevelopmentTableGivesTacticsByGroup()
    {
        var scene = DownloadSOTables((TacticsEntriesMaster.AssetBundlePath, new[] {
            new[] { "基礎訓練", "bt_red_00_010", "攻撃訓練", "通常攻撃の威力が3上がる", "1000", "1", "60", "", "", "", "", "", "" },
            new[] { "", "bt_red_00_020", "防御訓練", "防御力が3上がる", "1000", "1", "60", "", "", "", "", "", "" },
            new[] { "", "開発中", "", "", "", "", "", "", "", "", "", "", "" },
            new[] { "剣の戦法", "bt_red_01_010", "剣の心得", "通常攻撃の威力が3上がる", "2000", "2", "120", "item_000", "expen_item_icon_000", "開発報酬\n回復薬×1", "回復薬", "回復薬", "1" },
            new[] { "守りの戦法", "bt_blue_01_010", "守りの心得", "防御力が3上がる", "2000", "2", "120", "", "", "", "", "", "" },
        }));
        scene.InitDocument();
        scene.GetLocalDocuments().ReadUserStockInfo(JsonMapper.ToObject("{\"mahouseki\":0,\"tactics_states\":{\"bt_red_00_020\":1}}"));
        TacticsEntriesMaster.InitInstance(scene);

        var master = TacticsEntriesMaster.TheInstance;
        Assert.Equal(new[] { ("bt_red_00_010", "基礎訓練", false), ("bt_red_00_020", "基礎訓練", true) },
            master.TacticsEntries[TacticsEntriesMaster.TacticsGroup.Red00].Select(e => (e.TacticsEntryId, e.GroupName, e.IsDeveloped)));
        var sword = master.SearchTacticsEntry("bt_red_01_010");
        Assert.Equal((2000, 2, 120, "開発報酬\n回復薬×1", 1), (sword.CostCoin, sword.CaravanLevel, sword.Minutes, sword.RewardText, sword.RewardAmounts));
        Assert.Equal(0, master.GetTacticsEntryIndex(TacticsEntriesMaster.TacticsGroup.Blue01, "bt_blue_01_010"));
        Assert.Empty(master.TacticsEntries[TacticsEntriesMaster.TacticsGroup.Yellow01]);
    }

    [Fact]
    public void TextTablesGiveSkitsWindowMessagesAndBattleLines()
    {
        SkitScenarioMaster.InitInstance(
            "skit005,1,ユーリ,ここが僕たちのキャラバンだ。\n" +
            ",2,ラカノフ,まずは装備を整えておけよ。\n" +
            ",2,ラカノフ,\n" +
            "skit10021,2,ラカノフ,\"よろしくな。\n頼りにしてるぜ。\"\n");
        // a scenario runs until the next id; the line without text is left out
        Assert.Equal(new[] { ("1", "ユーリ"), ("2", "ラカノフ") }, SkitScenarioMaster.GetScenario("skit005").Flow.Select(e => (e.CharaId, e.SerifName)));
        Assert.Equal("よろしくな。\n頼りにしてるぜ。", SkitScenarioMaster.GetScenarioForChara(2, SkitScenarioMaster.CharaScenarioType.OnInvited).Flow[0].Serif);

        WindowMessageMaster.InitInstance(
            "msg001,window_img01,\"画面をタップすると攻撃します。\n敵を全部倒すと次へ進めます。\"\n" +
            "msg001,window_img02,ガードでダメージを防げます。\n" +
            "msg004,window_img04,ダンジョンを選んで出発しましょう。\n");
        Assert.Equal(new[] { "window_img01", "window_img02" }, WindowMessageMaster.GetMessageEntry("msg001").Entries.Select(e => e.ImageId));
        Assert.Null(WindowMessageMaster.GetMessageEntry("msg009"));

        // the first row weighs the lines: here only the second is ever said
        InBattleSkitMaster.InitInstance(DownloadSOTables((InBattleSkitMaster.AssetBundlePath, new[] {
            new[] { "chara_id", "chara_name", "situation_id", "situation", "0", "100", "0" },
            new[] { "1", "ユーリ", "1", "バトル開始", "行くぞ！", "油断するな！", "さあ、始めよう。" },
            new[] { "2", "ラカノフ", "3", "ボス撃破", "俺たちの勝ちだ！", "ふう、やったな。", "見たか！" },
        })));
        Assert.Equal("ふう、やったな。", InBattleSkitMaster.ChooseOne(2, 3));
        Assert.Equal("", InBattleSkitMaster.ChooseOne(2, 1));
    }

    [Fact]
    public void ServerModelsReadIntoCharactersEquipmentAndStock()
    {
        ItemsMaster.InitInstance(
            "weapons\n" +
            ",1001,item_sword000,sword,ウッドソード,1,1,,0,1,,5,1,998,,0,998,,0,998,,0,998,,0,998,,0,,50\n" +
            ",10200,item_sword002,sword,フレイムソード,1,2,2,0,2,,14,4,998,,0,998,,0,998,,0,998,,0,998,,0,1:1,200\n");
        WeaponSkillMaster.InitInstance("weapon,1,0,会心強化,1,1,1,1,0,0,0,0,0,0,10,1,10,クリティカルダメージ+{0}%,50\n");
        var doc = new HSDLocalDocuments();

        // a dungeon result's answer: its new equipment, and the stock and characters it updates
        var answer = JsonMapper.ToObject(@"{
            ""rule_id"": ""D002"",
            ""create_models"": [
                {""obj_id"": ""10200_1700000000_1"", ""table"": ""BcUserEquip"", ""created_at"": 1700000000, ""bc_user_equip"": 10200,
                 ""values"": [14.5, 4], ""attrs"": [[1, 2, 30]], ""pasvs"": [[0, [10.0, ""3.0""]]], ""box_type"": 2, ""fav"": false}
            ],
            ""update_models"": [
                {""obj_id"": ""s1"", ""table"": ""BcUserStock"", ""created_at"": 1700000000, ""mahouseki"": 280, ""money_mahouseki"": 20,
                 ""gold"": 5200, ""consumables"": [2, 1, 1, 0], ""crystals"": [3, 1, 0], ""tactics_states"": {""bt_red_00_010"": 1}},
                {""obj_id"": ""c1"", ""table"": ""BcUserChara"", ""created_at"": 1700000000, ""chara_id"": 1, ""level"": 41,
                 ""total_exp"": 5120, ""hp_percent"": 62.5, ""last_update"": 1700000100, ""equips"": [""10200_1700000000_1"", """"],
                 ""beat_counts"": [[1, 7]]}
            ],
            ""delete_models"": [],
            ""info"": {""ri"": [4]}
        }");
        Assert.Equal(new[] { 4 }, answer["info"]["ri"].GetIntArray());
        var stock = answer.GetUpdateModels()[0].AsDictionary();            // its strings as strings, the rest as read
        Assert.Equal(("s1", 280), ((string)stock["obj_id"], ((JsonData)stock["mahouseki"]).GetInt()));
        var equip = doc.ReadEquipInfo(Assert.Single(answer.GetCreateModels()));
        doc.ReadUserStockInfo(answer.GetUpdateModels().GetBCUserStockEntry());
        answer.GetUpdateModels().GetBCUserCharEntries().ForEach(e => doc.ReadCharInfo(e));

        Assert.Equal((10200, 14.5f, 4f, 2), (equip.AbstractItemId, equip.MainValue, equip.SubValue, equip.BoxGrade));
        Assert.Equal((HSActiveAttrType.AttackFire, 2, 30), (equip.ActiveAttrs[0].AttrType, equip.ActiveAttrs[0].AttrLevel, equip.ActiveAttrs[0].AttrExp));
        var pasv = equip.PassiveSkills[0];
        Assert.Equal((0, 10f, 3f), (pasv.PassiveSkillId, pasv.ParameterF1, pasv.ParameterF2));
        Assert.Equal(200 + 2 * 100 + 50, equip.MoneyForSell);
        Assert.Equal(1700000000L, equip.CreatedAt);

        var chara = doc.GetChara(1);
        Assert.Equal(("c1", 40, 5120, 62.5, 1700000100), (chara.CharObjId, chara.CappedLevel, chara.TotalExp, chara.ServerHPPerCent, chara.ServerLastUpdate));
        Assert.Equal(new[] { "10200_1700000000_1", "", "" }, chara.Equips);
        Assert.Equal((280, 20, 5200), (doc.FreeMahouseki, doc.MoneyMahouseki, doc.Gold));
        Assert.Equal(new[] { 3, 1, 0 }, doc.Crystals);
        Assert.Equal(1, doc.TacticsStates["bt_red_00_010"].GetInt());

        // the same object again updates the entry in place
        Assert.Same(equip, doc.ReadEquipInfo(JsonMapper.ToObject(@"{""obj_id"": ""10200_1700000000_1"", ""bc_user_equip"": 10200, ""fav"": true}")));
        Assert.True(equip.IsFavoriteLock);
    }
}
