using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;
using Tab = EquipWindowState.TabName;

// The player's data: the document the game fills from the server's objects and the queries the scenes ask of it;
// what the game keeps on the device (paused session, entered dungeon, PlayerPrefs) across a restart.
public class DocumentsTests : EngineRun
{
    static readonly string DataDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../Data/Documents"));
    static string Data(string name) { return File.ReadAllText(Path.Combine(DataDir, name)); }

    // A new user's objects as the server's C001 answer lists them (root user, stock, equipment, three characters,
    // limited potions, an empty object and a dungeon reservation), read by the game's UserNameEntryScene.ParseInitialJson.
    static HSDLocalDocuments NewUser()
    {
        ItemsMaster.InitInstance(Data("equip_master.txt"));
        DungeonStage.InitInstance(Data("dungeon_stage_master.txt"));
        var doc = new HSDLocalDocuments();
        typeof(UserNameEntryScene).GetMethod("ParseInitialJson", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, new object[] { doc, JsonMapper.ToObject(Data("create_user.json")) });
        return doc;
    }

    [Fact]
    public void NewUsersObjectsAnswerTheScenesQueries()
    {
        var doc = NewUser();

        Assert.Equal("Hero", doc.UserName);
        Assert.Equal(new[] { 1, 2, 3 }, doc.GetCharaIds());
        Assert.Equal(2, doc.CurrentCharId);                          // last_char_id names the second character
        Assert.Equal(3, doc.CurrentLevel);
        Assert.Equal("10200_1700000000_6", doc.CurrentEquipItem(0).HoneyCombObjectId);
        Assert.Equal(14, doc.GetCurrentMainValue(Tab.Weapon));
        Assert.Equal(HSActiveAttrType.AttackFire, doc.GetEquipItemAttrs()[0][0].AttrType);
        Assert.Equal(15, doc.GetCurrentPassiveSkills(Tab.Shield)[0].PassiveSkillId);
        Assert.Null(doc.CurrentEquipItem(2));                        // "" is an empty slot
        Assert.Equal(new[] { 1, 1, -1 }, new[] { doc.CurrentEquipWeaponIndex, doc.CurrentEquipShieldIndex, doc.CurrentEquipAccessoryIndex });

        // the empty object and the dungeon reservation are passed over
        Assert.Equal(new[] { 4, 2, 1 }, new[] { doc.GetItemAmount(Tab.Weapon), doc.GetItemAmount(Tab.Shield), doc.GetItemAmount(Tab.Accessory) });
        Assert.Equal(7, doc.GetTotalItemAmount());
        Assert.Equal(2, doc.Consumables[0]);
        Assert.Equal(230, doc.Mahouseki);
        Assert.Equal(5000, doc.Gold);
        Assert.True(doc.CheckFlag("TutorialSkit"));
        Assert.False(doc.CheckFlag("TutorialGousei"));

        doc.SetCurrentCharId(1);                                     // the caravan's character select
        Assert.Equal("10100_1700000000_3", doc.CurrentEquipItem(0).HoneyCombObjectId);
        Assert.Equal(5, doc.CurrentLevel);
    }

    [Fact]
    public void RecoveryUsesTheLimitedPotionNearestItsEndAndStonesSpendFreeOnesFirst()
    {
        var doc = NewUser();

        // DungeonSelectScene: while a limited potion is left, the one whose end is nearest; an expired one never
        var used = new List<string>();
        while (doc.ExistKigenAriKaihuku())
        {
            var id = doc.GetKigenAriKaihukuId();
            used.Add(id);
            doc.UseKigenAriKaihuku(id);
        }
        Assert.Equal(new[] { "it_16", "it_13", "it_14" }, used);

        // 30 free and 200 paid stones
        doc.ConsumeMahouseki(20);
        Assert.Equal(new[] { 10, 200, 210 }, new[] { doc.FreeMahouseki, doc.MoneyMahouseki, doc.Mahouseki });
        doc.ConsumeMahouseki(100);
        Assert.Equal(new[] { 0, 110, 110 }, new[] { doc.FreeMahouseki, doc.MoneyMahouseki, doc.Mahouseki });
    }

    [Fact]
    public void AnAnswerWithoutAnObjectOrWithPartOfOneKeepsTheRest()
    {
        var doc = NewUser();
        var answer = JsonMapper.ToObject("{\"update_models\":[{\"obj_id\":\"ch_11\",\"table\":\"BcUserChara\",\"chara_id\":2,\"hp_percent\":100}],\"info\":{}}");

        // as the recovery callbacks read it: no stock in the answer, a character with only its HP
        doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(answer)));
        doc.ReadCharListInfo(BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(answer)));
        Assert.Equal(230, doc.Mahouseki);
        Assert.Equal(3, doc.GetCharaCounts());
        var c = doc.GetCurrentChara();
        Assert.Equal(2, c.CharaId);
        Assert.Equal(100.0, c.ServerHPPerCent);
        Assert.Equal(3, c.CappedLevel);
        Assert.Equal("10200_1700000000_6", doc.CurrentEquipItem(0).HoneyCombObjectId);

        doc.ReadUserStockInfo(JsonMapper.ToObject("{\"mahouseki\":0,\"gold\":4000}"));
        Assert.Equal(new[] { 0, 200, 4000, 2 }, new[] { doc.FreeMahouseki, doc.MoneyMahouseki, doc.Gold, doc.Consumables[0] });
    }

    [Fact]
    public void AStageSetClearedReadsClearedAndOpensWhatFollows()
    {
        var doc = NewUser();
        doc.CurrentTryingDungeonId = 1;
        doc.CurrentTryingStageId = 1;
        doc.CurrentStars = 2;
        Assert.False(doc.IsStageCleared(1));

        Assert.Equal(1, doc.SetStageCleared());                      // first clear: the result reveals the next stage
        Assert.True(doc.IsStageCleared(1));
        Assert.Equal(2, DungeonStage.GetDeepestClearedStageId(1, doc));
        Assert.Equal(DungeonStage.DungeonState.NotUnlockedWithoutPrompt, DungeonStage.GetDungeonState(doc, 2));

        doc.CurrentTryingStageId = 2;
        doc.CurrentStars = 1;
        Assert.Equal(2, doc.SetStageCleared());                      // the stage that opens dungeon 2
        Assert.Equal(DungeonStage.DungeonState.UnlockedWithoutPrompt, DungeonStage.GetDungeonState(doc, 2));

        doc.CurrentTryingStageId = 1;
        Assert.Equal(0, doc.SetStageCleared());                      // cleared before: nothing new, best stars kept
        Assert.Equal(2, doc.GetStarValueByStage(1));
    }

    [Fact]
    public void EquipmentWindowChangesTheCurrentCharactersEquipmentAndSellsOnlyWhatNobodyWears()
    {
        var doc = NewUser();
        var ws = new EquipWindowState { WindowMode = EquipWindowState.EquipWindowMode.ChangeEquip };
        ws.SetInitialCursorPos(doc);
        Assert.Equal(1, ws.CurrentCursorPos[Tab.Weapon]);
        ws.CurrentCursorPos[Tab.Weapon] = 3;
        ws.CurrentCursorPos[Tab.Accessory] = 0;
        doc.ModifyEquipState(ws, new[] { true, true, false });       // the accessory is one the character cannot wear
        Assert.Equal("[\"ch_11\",\"10200_1700000000_9\",\"20100_1700000000_7\",\"\"]", doc.CurrentChara.ToEquipString());

        // the sale window: weapons 0 (worn by character 1) and 3 (worn now) are refused, 1 (taken off) is sold
        var sell = new EquipWindowState { WindowMode = EquipWindowState.EquipWindowMode.Sell };
        sell.SetInitialCursorPos(doc);
        sell.MaxIcons = doc.GetItemAmount(Tab.Weapon);
        foreach (var n in new[] { 0, 3, 1 }) sell.SetTouch(n, doc, 6);
        var sold = doc.GetSelectedItem(sell).Select(e => e.HoneyCombObjectId);
        Assert.Equal(new[] { "10200_1700000000_6" }, sold);
        doc.RemoveEquips(sold.ToArray());
        sell.SetInitialCursorPos(doc);                               // as ItemBaikyakuScene does after the sale
        Assert.Equal(2, sell.CurrentCursorPos[Tab.Weapon]);
        Assert.Equal("10200_1700000000_9", doc.GetCurrentEquip(Tab.Weapon, 2).HoneyCombObjectId);
        Assert.Equal(6, doc.GetTotalItemAmount());
    }

    [Fact]
    public void EquipmentPagesFavouritesAndTheLimit()
    {
        var doc = NewUser();
        Assert.Equal(2, doc.GetPageForEquipWindow(Tab.Weapon, 3));
        Assert.Equal(1, doc.GetPageForEquipWindow(Tab.Accessory, 3));
        var page = doc.GetDrawEntries(Tab.Weapon, 1, 3);
        Assert.Equal("10200_1700000000_9", ((BCEquipEntry)page[0]).HoneyCombObjectId);
        Assert.Equal(new ItemIconEntry[] { null, null }, page.Skip(1));

        // favourites: the window sends only what changed, once; reopening drops what was not sent
        doc.InitFavoriteStates();
        Assert.True(doc.IsFavorite(Tab.Weapon, 2));
        doc.SwitchFavorite(Tab.Weapon, 0);
        doc.SwitchFavorite(Tab.Weapon, 2);
        doc.SwitchFavorite(Tab.Weapon, 1);
        doc.SwitchFavorite(Tab.Weapon, 1);
        var sent = doc.ApplyFavs();
        Assert.Equal(new[] { "10100_1700000000_3" }, sent.Item1);
        Assert.Equal(new[] { "10100_1700000000_8" }, sent.Item2);
        Assert.Empty(doc.ApplyFavs().Item1.Concat(doc.ApplyFavs().Item2));
        doc.SwitchFavorite(Tab.Weapon, 0);
        doc.InitFavoriteStates();
        Assert.True(doc.IsFavorite(Tab.Weapon, 0));

        // 7 equipments and room for 7: a drop read from the result answer takes the stock over the limit
        Assert.False(doc.GetIsEquipMax());
        doc.ReadEquipInfo(JsonMapper.ToObject("{\"obj_id\":\"20100_1700000500_21\",\"table\":\"BcUserEquip\",\"bc_user_equip\":20100,\"values\":[8,0],\"attrs\":[],\"pasvs\":[],\"box_type\":1}"));
        Assert.Equal(3, doc.GetItemAmount(Tab.Shield));
        Assert.True(doc.GetIsEquipMax());
    }

    [Fact]
    public void APausedSessionAndTheSettingsReadBackAfterARestart()
    {
        var doc = NewUser();
        doc.CurrentTryingDungeonId = 1;
        doc.CurrentTryingStageId = 1;
        doc.CurrentTryingFloorId = 1;
        doc.StoreDungeonInfo(JsonMapper.ToObject(Data("enter_dungeon.json")));
        var mgd = new MainGameData();
        mgd.AddTreasureData(doc.GetCurrentReservedDropItems()[0], 1.5f);
        mgd.AddBeatCountInSession(2);
        mgd.AddBeatCountInSession(2);
        mgd.AddTotalDamageAmountInSession(30);
        mgd.AddElapsedTime(600);
        mgd.AddReservedExp(40);
        mgd.StoreClearedFloodId(1);
        PauseData.SaveSessionData(mgd.CreateCurrentSessionData(doc, 55, -1));
        PlayerPrefs.SetString(BCPPKeys.RestPointArrived, "1700000100");
        BCPPKeys.SetAndSaveInt(BCPPKeys.BattleTutorial, 2);
        PlayerPrefs.SetFloat(BCPPKeys.BGMVolume, 0.5f);

        Frames.Reset();                                              // the app is closed and started again
        doc = new HSDLocalDocuments();
        mgd = new MainGameData();
        Assert.True(PauseData.CheckPausedData());
        // the first steps of DebugScene.restoreDungeonProc, which the title takes when a paused session is there
        doc.RestoreDungeonInfo();
        var ss = PauseData.LoadSessionData();
        mgd.Restore(ss);
        mgd.RestoreFromTreasureData(ss.SessionTreasures, doc.EnterData);

        Assert.Equal(new[] { 1, 1, 1, 55, -1 }, new[] { ss.Did, ss.Sid, ss.Fid, ss.LastLiveHP, ss.LastSavedTime });
        Assert.Equal(new[] { 2, 30, 600, 40 }, new[] { mgd.SessionBeatCount[2], mgd.SessionTotalDamage, mgd.SessionElapsedTime, mgd.SessionReservedExp });
        Assert.Equal(new[] { 1 }, mgd.SessionStoredClearedFloorId);
        var box = Assert.Single(mgd.EnumTempTreasures());
        Assert.Equal(new[] { 3, 10200 }, new[] { box.ServerItemIndex, box.AbstractItemId });
        Assert.Equal(1, mgd.GetTreasuresData().TreasuresRare);
        Assert.Equal(40, doc.GetTotalExp(1));
        Assert.Equal("1700000100", PlayerPrefs.GetString(BCPPKeys.RestPointArrived, "0"));
        Assert.True(BCPPKeys.CheckInt(BCPPKeys.BattleTutorial, 2));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(BCPPKeys.BGMVolume, 1f));

        PauseData.DeletePausedData();                                // the result was sent
        Assert.Null(PauseData.LoadSessionData());
    }
}
