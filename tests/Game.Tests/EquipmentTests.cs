using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Tab = EquipWindowState.TabName;

// Equipment, synthesis, selling, possession and caravan tactics. Each job runs from the player: a new user of the
// server stand-in (Data/Equipment/start.json: past the town's tutorials, caravan level 5) is made by the boot flow and
// loaded by the title, then the player starts at the job's scene (the town, or the preparation menu's screen) and
// taps as a user does. The rules under them run on the game's classes with a user read from Data/Equipment/user.json.
public class EquipmentTests : EngineRun
{
    static readonly string DataDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../Data/Equipment"));
    static readonly string StartFile = Path.Combine(DataDir, "start.json");

    static HSDLocalDocuments Doc()
    {
        return (HSDLocalDocuments)typeof(HSDLocalScene).GetField("doc", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }
    static string Scene() { return SceneManager.GetActiveScene().name; }
    static T Root<T>() where T : Component { var go = GameObject.Find(Scene()); return go == null ? null : go.GetComponent<T>(); }
    static object Field(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }
    static string State(Component scene) { return scene == null ? null : Field(scene, "state").ToString(); }

    // A new user made by the boot flow (terms, name), as BootTests runs it.
    static readonly string[] NewUser =
    {
        "InitialFlow +30 tap Oshirase/ACheck#part 1",
        "InitialFlow +20 tap Oshirase/AgreeBtn#part 4",
        "UserNameEntryScene +60 type InputDialog/UserInput Hero",
        "UserNameEntryScene +10 tap InputDialog/MainSprite#bt_ok",
        "UserNameEntryScene +30 tap Window01/WindowSprite#bt_ok",
    };

    // The new user's data loaded by the title; then the player starts at the job's scene and takes its steps.
    static void FromTitle(string scene, int frames, Func<bool> until, params string[] steps)
    {
        Player.RegisterScenes();
        Player.Run(NewUser.Select(Player.ParseStep), 3000, 60, "InitialScene", () =>
        {
            var title = Root<TitleScene>();
            var loads = title == null ? null : (IEnumerable<KeyValuePair<string, bool>>)Field(title, "serverDataLoadFlags");
            return State(title) == "Playing" && loads.Any() && loads.All(kv => kv.Value);
        });
        Assert.Equal("Title", Scene());
        Player.Run(steps.Select(Player.ParseStep), frames, 60, scene, until);
    }

    // The new user goes from the title to the town as a user does; on the first start of the day the town opens with
    // the login bonus, its note and the day's news. Then the job's steps.
    static void InTown(int frames, Func<bool> until, params string[] steps)
    {
        Player.RegisterScenes();
        Player.Run(NewUser.Concat(new[] {
            "Title +180 tap Field",
            "Caravan +100 tap LoginBonusWindow/MainSprite#bt_close",
            "Caravan +45 tap Win02/MainSprite#bt_ok",
            "Caravan +45 tap OshiraseWebView/CloseButton",
        }).Concat(steps).Select(Player.ParseStep), frames, 60, "InitialScene", until);
    }

    [Fact]
    public void EquippingAFireSwordShowsItsAttributeInTheCharactersStatus()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            InTown(2000, () => server.Log.Contains("UPDATE_USER_STATE") && State(Root<CaravanScene>()) == "Playing",
                "Caravan +45 tap StatusField/MainSprite#bt_equip",
                "Caravan +45 tap WindowEquip/EquipWindowMain#icon_area02",
                "Caravan +30 tap WindowEquip/SubmitButton#part 3");

            Assert.Equal(Doc().GetCurrentEquip(Tab.Weapon, 1).HoneyCombObjectId, Doc().CurrentChara.Equips[0]);
            Assert.Equal(new[] { HSActiveAttrType.AttackFire, HSActiveAttrType.None, HSActiveAttrType.None }, Doc().GetEquipItemAttrs()[0].Select(a => a.AttrType));
            var weaponCell = Root<CaravanScene>().StatusField.EffectLayer.Cells[0].SsStatsPart;
            Assert.True(weaponCell.IsPartActive("item_stats_icon03"));    // the first attribute's mark
            Assert.False(weaponCell.IsPartActive("item_stats_icon02"));
        }
    }

    [Fact]
    public void SynthesisFeedsOneFireSwordToAnotherForItsGrowthAndGold()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            FromTitle("NewItemGousei", 600, () => State(Root<NewItemGouseiScene>()) == "ResultComp",
                "NewItemGousei +60 tap BaseWindowEquip/EquipWindowMain#icon_area02",
                "NewItemGousei +30 tap BaseWindowEquip/EquipWindowMain#icon_area04",
                "NewItemGousei +30 tap ButtonExecute#text",
                "NewItemGousei +40 tap CompoVerifyWindow/MainWindowSprite#bt_compo");

            Assert.Contains("rule S002", server.Log);
            var fire = Doc().GetCurrentEquip(Tab.Weapon, 1).ActiveAttrs[0];      // lv1 + a lv1 source's 10 exp: lv2
            Assert.Equal((HSActiveAttrType.AttackFire, 2, 0), (fire.AttrType, fire.AttrLevel, fire.AttrExp));
            Assert.Equal(3, Doc().GetItemAmount(Tab.Weapon));                 // of 4: the source is used up
            Assert.Equal(5000 - 10, Doc().Gold);
            var after = Root<NewItemGouseiScene>().CompoAfterWindow;
            Assert.Equal((1, 2), ((int)Field(after, "beforeLv"), (int)Field(after, "afterLv")));
        }
    }

    [Fact]
    public void SellingRefusesTheWornSwordAndPaysThePriceOfTheOthers()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            FromTitle("ItemBaikyaku", 600, () => State(Root<ItemBaikyakuScene>()) == "ResultSale",
                "ItemBaikyaku +60 tap BaseWindowEquip/EquipWindowMain#icon_area01",
                "ItemBaikyaku +30 tap BaseWindowEquip/EquipWindowMain#icon_area02",
                "ItemBaikyaku +30 tap BaseWindowEquip/EquipWindowMain#icon_area04",
                "ItemBaikyaku +30 tap BaseWindowEquip/SubmitButton#part 3",
                "ItemBaikyaku +40 tap SaleVerifyWindow/MainWindowSprite#bt_sell");

            // 10200 fire lv1: 200 + 100; 10100 fire lv1 with passive skill 0: 100 + 100 + 50
            var scene = Root<ItemBaikyakuScene>();
            Assert.Contains("550コインで売却しますか", scene.SaleVerifyWindow.WindowMessage.text.Replace("\n", ""));
            Assert.Equal("550コインで\n売却しました。", Field(scene, "saleResultMessage"));
            Assert.Equal(5550, Doc().Gold);                                 // the stock the server answered
            Assert.Equal(2, Doc().GetItemAmount(Tab.Weapon));               // left: the two worn ones
            Assert.Equal(Doc().CurrentChara.Equips[0], Doc().GetCurrentEquip(Tab.Weapon, 0).HoneyCombObjectId);
            Assert.StartsWith("10300_", Doc().GetCurrentEquip(Tab.Weapon, 1).HoneyCombObjectId);
        }
    }

    [Fact]
    public void PossessionListOpensAnItemsDetail()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            FromTitle("ItemShoji", 400, () => State(Root<ItemShojiScene>()) == "Playing" && !Root<ItemShojiScene>().ItemDetailWindowObject.activeSelf,
                "ItemShoji +60 tap BaseWindowPossession/MainSprite#icon_base01",
                "ItemShoji +60 tap ItemDetailWindowComponent/itemSprite#bt_close");

            var detail = Root<ItemShojiScene>().ItemDetailWindowComponent;
            Assert.Equal("回復薬", detail.itemName.text);
            Assert.StartsWith("HPを全回復する薬\n（所持数 ", detail.itemDescription.text);
        }
    }

    [Fact]
    public void ATacticDevelopedForCoinsFinishesEarlyForAStoneAMinute()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            InTown(2500, () => Doc().TacticsStates.ContainsKey("bt_red_00_010"),
                "Caravan +45 tap SDIconJuusha",
                "Caravan +45 tap Kanban",                                        // the skit's line
                "Caravan +45 tap TacticsGroupSet/Root/ScrollRoot/Source(Clone)/MainSprite",
                "Caravan +40 tap TacticsSet/Root/ScrollRoot/Source(Clone)/MainSprite#bt_comp",
                "Caravan +40 tap TacticsSet/Win01/WindowSprite#bt_ok",
                "Caravan +60 tap TacticeCellInDevelop/Win01/WindowSprite#bt_ok",  // the completion notice: yes
                "Caravan +40 tap TacticeCellInDevelop/MainSprite#bt_comp",
                "Caravan +40 tap TacticeCellInDevelop/Win01/WindowSprite#bt_ok");

            var cell = Root<CaravanScene>().TacticeCellInDevelop;
            Assert.Equal("60マナストーンを支払って\n開発をすぐに完了させますか？", cell.Win01.WindowText.text);
            Assert.Equal((4000, 240, -1), (Doc().Gold, Doc().Mahouseki, Doc().TacticsDevelopFinish));
            Assert.Contains("rule FinishTactics: \"ok\"", server.Log);
        }
    }

    [Fact]
    public void ATacticPastItsTimeFinishesFree()
    {
        var start = JsonNode.Parse(File.ReadAllText(StartFile));
        start["stock"]["tactics_develop_finish"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
        start["stock"]["in_develop_tactics_name"] = "bt_red_00_010";
        Directory.CreateDirectory(SaveDir);
        var file = Path.Combine(SaveDir, "start.json");
        File.WriteAllText(file, start.ToJsonString());
        using (var server = new ServerRun("--start", file))
        {
            InTown(2500, () => Doc().TacticsStates.ContainsKey("bt_red_00_010"),
                "Caravan +45 tap SDIconJuusha",
                "Caravan +45 tap Kanban",
                "Caravan +60 tap TacticeCellInDevelop/Win01/WindowSprite#bt_ok",
                "Caravan +40 tap TacticeCellInDevelop/MainSprite#bt_comp",
                "Caravan +40 tap TacticeCellInDevelop/Win01/WindowSprite#bt_ok");

            Assert.Equal("開発を完了させますか？", Root<CaravanScene>().TacticeCellInDevelop.Win01.WindowText.text);
            Assert.Equal((5000, 300, -1), (Doc().Gold, Doc().Mahouseki, Doc().TacticsDevelopFinish));
        }
    }

    // ---- the rules, on the game's classes ----

    // Data/Equipment/user.json read as the boot flow reads the server's C001 answer.
    static HSDLocalDocuments User()
    {
        ItemsMaster.InitInstance(File.ReadAllText(Path.Combine(DataDir, "equip_master.txt")));
        var doc = new HSDLocalDocuments();
        typeof(UserNameEntryScene).GetMethod("ParseInitialJson", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, new object[] { doc, JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "user.json"))) });
        return doc;
    }

    [Fact]
    public void AWeaponNeedsTheCharactersLevelToBeEquipped()
    {
        var doc = User();
        typeof(HSDLocalScene).GetField("doc", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, doc);
        var go = new GameObject("town");
        go.SetActive(false);                                              // the scene's parts, not woken
        var window = go.AddComponent<WindowEquipComponent>();
        window.ParentScene = go.AddComponent<CaravanScene>();
        window.ExplicitInitialize();
        window.SetChangeEquipMode();

        Assert.True(window.CanTapByEquipable(1));                         // equip level 1
        Assert.False(window.CanTapByEquipable(2));                        // equip level 5, character 1 is level 1
        doc.SetCurrentCharId(2);                                          // character 2 is level 5
        Assert.True(window.CanTapByEquipable(2));
    }

    [Fact]
    public void SynthesisTakesSourcesSharingTheBasesAttributeAndGrowsItByTheirLevels()
    {
        var doc = User();
        var ws = new EquipWindowState { WindowMode = EquipWindowState.EquipWindowMode.Compo };
        ws.SetInitialCursorPos(doc);
        ws.MaxIcons = doc.GetItemAmount(Tab.Weapon);
        foreach (var n in new[] { 1, 3, 4, 0, 2, 5 }) ws.SetTouch(n, doc, 15);
        // 1 is the base (fire lv1, exp 5); 3 (water only) does not share fire; 4 and 0 are worn
        Assert.Equal(new[] { 1, 2, 5 }, ws.GetCurrentSelectedIndexesForGousei());

        var estimate = doc.Gousei(ws, 0, true);                           // lv3 gives 30 exp for 21, lv1 10 for 10
        Assert.Equal((1, 5, 3, 0, 31), (estimate.BeforeLv1, estimate.BeforeExp1, estimate.AfterLv1, estimate.AfterExp1, estimate.TotalRequiredGold));
        Assert.Equal(6, doc.GetItemAmount(Tab.Weapon));                   // an estimate changes nothing

        var done = doc.Gousei(ws, 1, false);                              // a great success: exp x1.5
        Assert.Equal((3, 20), (done.AfterLv1, done.AfterExp1));           // 5 + 60 - 10 (to lv2) - 35 (to lv3)
        var fire = doc.GetCurrentEquip(Tab.Weapon, 1).ActiveAttrs[0];
        Assert.Equal((3, 20), (fire.AttrLevel, fire.AttrExp));
        Assert.Equal(4, doc.GetItemAmount(Tab.Weapon));                   // the sources are used up
    }
}
