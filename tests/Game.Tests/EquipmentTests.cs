using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Tab = EquipWindowState.TabName;

// Equipment, synthesis, selling, possession and caravan tactics, as a user runs them from the town. Each test starts
// a new user of the server stand-in (Data/Equipment/start.json: past the town's tutorials, caravan level 5) the way
// the boot flow makes one (terms, name), enters the town from the title and taps as the user does; frames run
// unpaced and each step waits for the state the game shows. The rules under the jobs run on the game's classes with a
// user read from Data/Equipment/user.json.
public class EquipmentTests : EngineRun
{
    static readonly string DataDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../Data/Equipment"));
    static readonly string StartFile = Path.Combine(DataDir, "start.json");

    static string State(object o, string field = "state") { return o == null ? null : Get(o, field).ToString(); }
    static string TownState() { return Scene() == "Caravan" ? State(Root<CaravanScene>()) : null; }

    // Runs frames as fast as they go until the condition holds; the server's answers arrive meanwhile.
    static void Until(Func<bool> condition, int seconds = 30)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "waited in vain in " + Scene() + " (" + TownState() + ")");
            Frames.Step();
        }
    }
    static void Tap(string path) { Assert.True(Player.Do(Player.ParseStep("tap " + path)), path); Frames.Step(); }

    // A new user as the boot flow makes one (at a user's pace), at the title with the user's data.
    static void NewUserAtTitle()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 3000, 60, "InitialScene", () => Scene() != "UserNameEntryScene");
        Until(() =>
        {
            var title = Scene() == "Title" ? Root<TitleScene>() : null;
            var loads = title == null ? null : (IEnumerable<KeyValuePair<string, bool>>)Get(title, "serverDataLoadFlags");
            return State(title) == "Playing" && loads.Any() && loads.All(kv => kv.Value);
        });
    }

    // From the title into the town; its first visit of the day opens the login bonus, its note and the day's news.
    static void Town()
    {
        NewUserAtTitle();
        Tap("Field");
        Until(() => TownState() == "PlayingLogonBonus");
        Tap("LoginBonusWindow/MainSprite#bt_close");
        Until(() => TownState() == "PlayingWindow02");
        Tap("Win02/MainSprite#bt_ok");
        Until(() => TownState() == "PlayingOshiraseWebView");
        Tap("OshiraseWebView/CloseButton");
        Until(() => TownState() == "Playing");
    }

    // From the town through the global menu's preparation to one of its screens, ready for taps.
    static T Preparation<T>(string button) where T : HSDLocalScene
    {
        Town();
        Tap("SsGlobalMenu/ThisMainSprite#preparation");
        Until(() => Scene() == "EquipMenu" && State(Root<EquipMenuScene>()) == "Playing");
        Tap("MenuWindowRoot/ThisMainWindowSprite#" + button);
        Until(() => State(Root<T>()) == "Playing");
        return Root<T>();
    }

    // A skit's line, once it waits for a tap; a tap goes on.
    static void SkitLine(string line)
    {
        var town = Root<CaravanScene>();
        Until(() => TownState() == "PlayingSkit" && town.CaBR.MainText.text == line && !(bool)Get(Get(town, "skitPlayer"), "onProcess"));
        Tap("Anchors");
    }

    [Fact]
    public void EquippingAFireSwordShowsItsAttributeInTheCharactersStatus()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            Town();
            var window = Root<CaravanScene>().WindowEquip;
            Tap("StatusField/MainSprite#bt_equip");
            Until(() => TownState() == "SelectingEquip");
            Tap("WindowEquip/EquipWindowMain#icon_area02");
            Until(() => window.WindowState.CurrentCursorPos[Tab.Weapon] == 1);
            Tap("WindowEquip/SubmitButton#part 3");
            Until(() => server.Log.Contains("UPDATE_USER_STATE") && TownState() == "Playing");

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
            var scene = Preparation<NewItemGouseiScene>("text_bt02");
            var ws = scene.BaseWindowEquip.WindowState;
            Tap("BaseWindowEquip/EquipWindowMain#icon_area02");
            Until(() => ws.IsGouseiMoto(1));
            Tap("BaseWindowEquip/EquipWindowMain#icon_area04");
            Until(() => ws.IsGouseiSozai(3));
            Tap("ButtonExecute#text");
            Until(() => State(scene) == "ConfirmComp" && State(scene.CompoVerifyWindow, "lstate") == "Playing");
            Tap("CompoVerifyWindow/MainWindowSprite#bt_compo");
            Until(() => State(scene) == "ResultComp");

            Assert.Contains("rule S002", server.Log);
            var fire = Doc().GetCurrentEquip(Tab.Weapon, 1).ActiveAttrs[0];      // lv1 + a lv1 source's 10 exp: lv2
            Assert.Equal((HSActiveAttrType.AttackFire, 2, 0), (fire.AttrType, fire.AttrLevel, fire.AttrExp));
            Assert.Equal(3, Doc().GetItemAmount(Tab.Weapon));                 // of 4: the source is used up
            Assert.Equal(5000 - 10, Doc().Gold);
            Assert.Equal((1, 2), ((int)Get(scene.CompoAfterWindow, "beforeLv"), (int)Get(scene.CompoAfterWindow, "afterLv")));
        }
    }

    [Fact]
    public void SellingRefusesTheWornSwordAndPaysThePriceOfTheOthers()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            var scene = Preparation<ItemBaikyakuScene>("text_bt03");
            var ws = scene.BaseWindowEquip.WindowState;
            var worn = Doc().CurrentChara.Equips[0];
            foreach (var n in new[] { 0, 1, 3 })
            {
                Tap("BaseWindowEquip/EquipWindowMain#icon_area0" + (n + 1));
                Until(() => ws.LastSelectPos[Tab.Weapon] == n);
            }
            Assert.Equal(new[] { 1, 3 }, ws.GetCurrentSelectedIndexesForGousei());   // the worn one (0) is refused
            Tap("BaseWindowEquip/SubmitButton#part 3");
            Until(() => State(scene) == "ConfirmSale" && State(scene.SaleVerifyWindow, "lstate") == "Playing");
            Tap("SaleVerifyWindow/MainWindowSprite#bt_sell");
            Until(() => State(scene) == "ResultSale");

            // 10200 fire lv1: 200 + 100; 10100 fire lv1 with passive skill 0: 100 + 100 + 50
            Assert.Contains("550コインで売却しますか", scene.SaleVerifyWindow.WindowMessage.text.Replace("\n", ""));
            Assert.Equal("550コインで\n売却しました。", Get(scene, "saleResultMessage"));
            Assert.Equal(5550, Doc().Gold);                                 // the stock the server answered
            Assert.Equal(2, Doc().GetItemAmount(Tab.Weapon));               // left: the two worn ones
            Assert.Equal(worn, Doc().GetCurrentEquip(Tab.Weapon, 0).HoneyCombObjectId);
        }
    }

    [Fact]
    public void PossessionListOpensAnItemsDetail()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            var scene = Preparation<ItemShojiScene>("text_bt05");
            Tap("BaseWindowPossession/MainSprite#icon_base01");
            Until(() => State(scene) == "WindowOpen");
            Assert.Equal("回復薬", scene.ItemDetailWindowComponent.itemName.text);
            Assert.StartsWith("HPを全回復する薬\n（所持数 ", scene.ItemDetailWindowComponent.itemDescription.text);
            Tap("ItemDetailWindowComponent/itemSprite#bt_close");
            Until(() => State(scene) == "Playing");
        }
    }

    // The caravan's tactics: its attendant (ラカノフ) opens them after his skit line; a development waits on its cell.
    static TacticsCellInDevelopComponent DevelopmentCell(string line)
    {
        Tap("SDIconJuusha");
        SkitLine(line);
        var cell = Root<CaravanScene>().TacticeCellInDevelop;
        Until(() => TownState() == "TacticsGroupPlaying" && Listing(Root<CaravanScene>().TacticsGroupSet.Root)
            || TownState() == "TacticsPlaying" && State(cell, "lState") == "PushTutorial");
        return cell;
    }

    // A list shown with its cells in place (scrolled to its top), ready for a tap.
    static bool Listing(PrefabTableView list)
    {
        return list.gameObject.activeInHierarchy && Get(list, "topMost") != null
            && list.ScrollRoot.transform.localPosition.y == (float)Get(list, "initOffset");
    }

    [Fact]
    public void ATacticDevelopedForCoinsFinishesEarlyForAStoneAMinute()
    {
        using (var server = new ServerRun("--start", StartFile))
        {
            Town();
            var cell = DevelopmentCell("どの戦法を開発する？");
            var list = Root<CaravanScene>().TacticsSet;
            Tap("TacticsGroupSet/Root/ScrollRoot/Source(Clone)/MainSprite");         // the first group: basic training
            Until(() => TownState() == "TacticsPlaying" && State(list, "lState") == "Listing" && Listing(list.Root));
            Tap("TacticsSet/Root/ScrollRoot/Source(Clone)/MainSprite#bt_comp");     // its first tactic: 1000 coins, 60 minutes
            Until(() => State(list, "lState") == "Comfirm");
            Tap("TacticsSet/Win01/WindowSprite#bt_ok");
            Until(() => State(cell, "lState") == "PushTutorial");                  // asks whether to notify: yes
            Tap("TacticeCellInDevelop/Win01/WindowSprite#bt_ok");
            Until(() => State(cell, "lState") == "Displaying");
            Assert.Equal((4000, 300), (Doc().Gold, Doc().Mahouseki));
            Tap("TacticeCellInDevelop/MainSprite#bt_comp");
            Until(() => State(cell, "lState") == "Comfirm");
            Assert.Equal("60マナストーンを支払って\n開発をすぐに完了させますか？", cell.Win01.WindowText.text);
            Tap("TacticeCellInDevelop/Win01/WindowSprite#bt_ok");
            Until(() => Doc().TacticsStates.ContainsKey("bt_red_00_010"));

            Assert.Equal((4000, 240, -1), (Doc().Gold, Doc().Mahouseki, Doc().TacticsDevelopFinish));
            Assert.Contains("rule FinishTactics: \"ok\"", server.Log);
        }
    }

    [Fact]
    public void ATacticPastItsTimeFinishesFree()
    {
        var file = EditedStart(start =>
        {
            start["stock"]["tactics_develop_finish"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
            start["stock"]["in_develop_tactics_name"] = "bt_red_00_010";
        }, StartFile);
        using (var server = new ServerRun("--start", file))
        {
            Town();
            var cell = DevelopmentCell("開発が終わったぞ！");
            Tap("TacticeCellInDevelop/Win01/WindowSprite#bt_ok");
            Until(() => State(cell, "lState") == "Displaying");
            Tap("TacticeCellInDevelop/MainSprite#bt_comp");
            Until(() => State(cell, "lState") == "Comfirm");
            Assert.Equal("開発を完了させますか？", cell.Win01.WindowText.text);
            Tap("TacticeCellInDevelop/Win01/WindowSprite#bt_ok");
            Until(() => Doc().TacticsStates.ContainsKey("bt_red_00_010"));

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
