using System;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shops, as a user runs them from the player. Each job test starts the player as a new user does (terms, name,
// the title: it reads the user's documents and loads every master), then starts the player at the shop scene the
// town's shop button leads to, and taps through it.
public class ShopsTests : EngineRun
{
    static string Text(string path) { return Player.FindPath(path).GetComponent<TextMesh>().text; }

    static void ToTitle()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 6000, 60, "InitialScene", () => Scene() == "Title" && Doc() != null && Doc().GetCharaIds().Length > 0);
        Assert.Equal("Title", Scene());
    }

    static void RunShop(string scene, int frames, Func<bool> until, params string[] steps)
    {
        Player.Run(Array.ConvertAll(steps, Player.ParseStep), frames, 60, scene, until);
    }

    // the server's starting objects (stubs/Server/start.json) with another amount of mana stones
    string StartWithStones(int stones)
    {
        return EditedStart(start => start["stock"]["mahouseki"] = stones);
    }

    // the character detail of the list's first cell (メリル, 500 stones), through her words, to the join dialog
    static readonly string[] ToJoinDialog =
    {
        "ShopChara +30 tap ListSet/Root/ScrollRoot/Source(Clone)/MainSprite",
        "ShopChara +40 tap ListSet/DetailRoot/ReturnButton",
        "ShopChara +30 tap ListSet/DetailRoot/BalloonWindow/MainWindowSprite",
        "ShopChara +5 tap ListSet/DetailRoot/BalloonWindow/MainWindowSprite",
        "ShopChara +5 tap ListSet/DetailRoot/BalloonWindow/MainWindowSprite",
        "ShopChara +5 tap ListSet/DetailRoot/BalloonWindow/MainWindowSprite",
        "ShopChara +20 tap ListSet/DetailRoot/CharaGetDialog/MainWindow#bt_buy_l",
    };

    [Fact]
    public void CharacterBoughtWithStonesJoinsAndTheStockFallsByHerPrice()
    {
        using (var server = new ServerRun("--start", StartWithStones(1000)))
        {
            ToTitle();
            RunShop("ShopChara", 900, () => Doc().GetCharaIds().Length == 3, ToJoinDialog);
            Assert.Equal(new[] { 1, 2, 3 }, Doc().GetCharaIds());
            Assert.Equal(500, Doc().Mahouseki);
            Assert.Contains("rule EXCHAR: \"ok\"", server.Log);
        }
    }

    [Fact]
    public void CharacterTheUserCannotAffordIsRefusedBeforeAnyServerCall()
    {
        using (var server = new ServerRun())
        {
            ToTitle();
            Assert.Equal(300, Doc().Mahouseki);
            RunShop("ShopChara", 900, () => Text("ListSet/DetailRoot/CanNotKanyu/WindowText") != "", ToJoinDialog);
            Assert.Equal("マナストーンが不足しています", Text("ListSet/DetailRoot/CanNotKanyu/WindowText"));
            Assert.DoesNotContain("EXCHAR", server.Log);
            Assert.Equal(new[] { 1, 2 }, Doc().GetCharaIds());
            Assert.Equal(300, Doc().Mahouseki);
        }
    }

    [Fact]
    public void ItemBoughtWithStonesAndRefusedByTheServerWhenTheStockIsShort()
    {
        using (var server = new ServerRun("--start", StartWithStones(150)))
        {
            ToTitle();
            var potions = Doc().Consumables[0];
            string[] buyPotion =
            {
                "ShopItem +30 tap ItemListAndWindow/Root/ScrollRoot/Source(Clone)/MainSprite",
                "ShopItem +40 tap ItemListAndWindow/DetailWindow/MainSprite#bt_buy",
            };
            RunShop("ShopItem", 900, () => Prompt() == "マナストーンが足りません", buyPotion[0], buyPotion[1],
                "ShopItem +60 tap PromptWindow/MainSprite#bt_ok", buyPotion[0], buyPotion[1]);
            Assert.Equal(50, Doc().Mahouseki);                      // the potion (100 stones) was bought once
            Assert.Equal(potions + 1, Doc().Consumables[0]);
            Assert.Equal("マナストーンが足りません", Prompt());           // then 50 stones were too few: the server refused
            Assert.Contains("rule EXITEM: \"ok\"", server.Log);
            Assert.Contains("rule EXITEM: \"payment_failed\"", server.Log);
        }
    }
    static string Prompt()
    {
        var t = Player.FindPath("PromptWindow/WindowText");
        return t != null && t.activeInHierarchy ? t.GetComponent<TextMesh>().text : null;
    }

    [Fact]
    public void MoneyShopPurchaseIsNotPaidAndEndsInTheGamesErrorPath()
    {
        using (var server = new ServerRun())
        {
            ToTitle();
            RunShop("ShopMain", 900, () => Scene() == "GlobalError",
                "ShopMain +120 tap ButtonMenu#bt_text_04",                    // the menu takes taps once the server has the currency code
                "ShopMoney +40 tap ConfirmAgeWindow/MainSprite#bt_20",
                "ShopMoney +40 tap ItemListAndWindow/Root/ScrollRoot/Source(Clone)/MainSprite",
                "ShopMoney +40 tap ItemListAndWindow/DetailWindow/MainSprite#bt_buy");
            Assert.Equal("GlobalError", Scene());
            Assert.EndsWith("_EC105", GlobalErrorScene.ErrorMessage);   // the store declined the payment
            Assert.DoesNotContain("receipt", server.Log);
            Assert.DoesNotContain("EXITEM", server.Log);
        }
    }

    // The unpaid purchase path: even a purchase the store reports paid (only a test may make one) is refused by the
    // server's receipt check, and the game adds no stones.
    [Fact]
    public void PaidPurchaseIsRefusedByTheReceiptCheckAndAddsNothing()
    {
        using (var server = new ServerRun())
        {
            ShopEntriesMaster.TheInstance = new ShopEntriesMaster();
            ShopEntriesMaster.TheInstance.ManaStoneEntries.Add(new ShopEntriesMaster.ShopEntry { ShopEntryId = "item_a_001" });
            HoneycombEnv.LoadCurrentAccessToken();
            var host = new GameObject("host").AddComponent<Host>();
            bool finished = false;
            string refused = null, other = null;
            UnityPurchasing.PayNextPurchaseForTestsOnly = true;
            try
            {
                BCUnityIAP.ProcessIAP(host, "item_a_001", (b, h) => finished = true, (p, r) => other = r.ToString(), e => refused = e, e => other = e);
                for (int i = 0; i < 600 && refused == null && !finished && other == null; i++) { Frames.Step(); System.Threading.Thread.Sleep(5); }
            }
            finally { UnityPurchasing.PayNextPurchaseForTestsOnly = false; }
            Assert.NotNull(refused);
            Assert.False(finished);
            Assert.Null(other);
            Assert.Contains("/v1/receipt/verify/iab.json -> 402", server.Log);
        }
    }
    class Host : MonoBehaviour { }

    // Price against stock for medals (the join dialog's other button): every medal the character asks for is counted.
    [Fact]
    public void MedalPriceIsMetOnlyWhenEveryMedalIsInStock()
    {
        var meryl = new CharaPersonalMaster.CharShopPriceEntry("メリル", 500, 10, 5, 0, 0, 3, 0, 0, 0, 0);
        var doc = new HSDLocalDocuments();
        doc.Specials = new System.Collections.Generic.List<int> { 10, 5, 0, 0, 3, 0, 0, 0, 0 };
        Assert.True(ComsumableItemMaster.CanUseSpecialsCost(meryl.SpecialInfo, doc));
        doc.Specials[4] = 2;
        Assert.False(ComsumableItemMaster.CanUseSpecialsCost(meryl.SpecialInfo, doc));
    }
}
