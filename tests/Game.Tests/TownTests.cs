using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The town (Caravan) and the menus reached from it, as a user runs them from the title: the user's characters, the
// login bonus, the message box and its presents, the other menu's sound and push settings and links, a town skit.
// Each test starts a new user the way the boot flow makes one (terms, name) and marks it past the first tutorial
// the way the game does at the end of its equipment tutorial (the server flag "Tutorial", which the title reads),
// then taps as the user does; frames run unpaced and each step waits for the state the game shows.
public class TownTests : EngineRun
{
    static string State(object o) { return o == null ? null : Get(o, "state").ToString(); }
    static string TownState() { return Scene() == "Caravan" ? State(Root<CaravanScene>()) : null; }
    static string OthersState() { return Scene() == "Others" ? State(Root<OthersMenuScene>()) : null; }

    // Runs frames as fast as they go until the condition holds; the server's answers arrive meanwhile.
    static void Until(Func<bool> condition, int seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "waited in vain in " + Scene() + " (" + TownState() + ")");
            Frames.Step();
        }
    }
    static void Tap(string path) { Assert.True(Player.Do(Player.ParseStep("tap " + path)), path); Frames.Step(); }

    // A new user as the boot flow makes one (at a user's pace: the device signs up while the user reads the terms),
    // at the title with the user's data.
    static void NewUserAtTitle()
    {
        Player.RegisterScenes();
        Player.Run(TermsAndName.Select(Player.ParseStep), 3000, 60, "InitialScene", () => Scene() != "UserNameEntryScene");
        Until(TitleReady);
    }

    // A new user past the first tutorial enters the town from the title: the day's login bonus opens.
    static void EnterTown()
    {
        NewUserAtTitle();
        string answer = null;
        BCConnectFlow.AddServerFlag(Root<TitleScene>(), Doc(), "Tutorial", (b, h) => answer = "ok", e => answer = e);
        Until(() => answer != null);
        Assert.Equal("ok", answer);
        Tap("Field");
        Until(() => TownState() == "PlayingLogonBonus");
    }

    // The current skit line, once the skit waits for a tap; a tap goes on.
    static void SkitLine(string line)
    {
        var town = Root<CaravanScene>();
        Until(() => TownState() == "PlayingSkit" && town.CaBR.MainText.text == line && !(bool)Get(Get(town, "skitPlayer"), "onProcess"));
        Tap("Anchors");
    }

    // The first visit of the day for a user with two characters: the login bonus and its note, the notice, and the
    // skit that teaches changing characters, which waits for a tap on the face; the character list opens.
    static void FirstVisit()
    {
        Tap("LoginBonusWindow/MainSprite#bt_close");
        Until(() => TownState() == "PlayingWindow02");
        Tap("Win02/MainSprite#bt_ok");
        Until(() => TownState() == "PlayingOshiraseWebView");
        Tap("OshiraseWebView/CloseButton");
        SkitLine("キャラクターを交代できるぞ。");
        Until(() => TownState() == "TutorialToChangeChar");
        Tap("StatusField/MainSprite#ch_face");
        SkitLine("交代するキャラクターを選んでくれ。");
        Until(() => TownState() == "SelectingCharactor");
    }

    static void ToTown()
    {
        EnterTown();
        FirstVisit();
        Tap("CharSel/CloseButton");
        Until(() => TownState() == "Playing");
    }

    // Back to the title (the back key) and into the town again.
    static void BackToTownAgain(List<string> states)
    {
        Player.Do(Player.ParseStep("key Escape"));
        Until(TitleReady);
        Tap("Field");
        Until(() => { var s = TownState(); if (s != null && !states.Contains(s)) states.Add(s); return s == "Playing"; });
    }

    static MessageWindowSetComponent OpenMessages()
    {
        Tap("SDIconYuubinya");
        var box = Root<CaravanScene>().MessageSet;
        Until(() => TownState() == "PlayingMessages" && Get(box, "lState").ToString() == "Listing" || TownState() == "PlayingSkit");
        if (TownState() == "PlayingSkit") SkitLine("郵便屋さんからメッセージが届いているよ。");   // the first time
        Until(() => TownState() == "PlayingMessages" && Get(box, "lState").ToString() == "Listing");
        return box;
    }

    static void ReceiveAll(MessageWindowSetComponent box)
    {
        Tap("MessageSet/ButtonIkkatsu");
        Until(() => Get(box, "lState").ToString() == "ComfirmIkkatsu");
        Tap("MessageSet/Win01/WindowSprite#bt_ok");
        Until(() => TownState() == "PlayingMessages" && box.LineMessage.text == "0/100件");
    }

    [Fact]
    public void TownOpensWithTheUsersCharacters()
    {
        using (new ServerRun())
        {
            EnterTown();
            FirstVisit();
            var town = Root<CaravanScene>();
            var cells = town.CharSel.GetComponentsInChildren<CharaSelScrollCell>();
            Assert.Equal(Doc().GetCharaCounts(), cells.Length);
            Assert.Equal(2, cells.Length);
            var current = cells.Single(c => c.Cursor.gameObject.activeSelf);
            Assert.Equal(Doc().CurrentCharId, Doc().GetCharaDataByOrderedIndex(current.ElementIndex).CharaId);
            Tap("CharSel/CloseButton");
            Until(() => TownState() == "Playing");
            Assert.False(town.CharSel.gameObject.activeSelf);
        }
    }

    [Fact]
    public void CharacterChosenInTheListIsStillCurrentAtTheNextStart()
    {
        using (var server = new ServerRun())
        {
            EnterTown();
            FirstVisit();
            var second = Doc().GetCharaDataByOrderedIndex(1).CharaId;
            Assert.NotEqual(second, Doc().CurrentCharId);
            var cell = Root<CaravanScene>().CharSel.GetComponentsInChildren<CharaSelScrollCell>()[1];
            Tap("CharSel/ScrollRoot/Source(Clone)[1]/StatusCellBase#ch_face");      // the cursor moves to her
            Until(() => cell.Cursor.gameObject.activeSelf);
            Tap("CharSel/ScrollRoot/Source(Clone)[1]/StatusCellBase#ch_face");      // she takes over
            Until(() => TownState() == "Playing" && server.Log.Contains("rule UPDATE_USER_STATE"));
            Assert.Equal(second, Doc().CurrentCharId);

            StartAgain(TitleReady);                                        // the program starts again with the same save
            Assert.Equal(second, Doc().CurrentCharId);
        }
    }

    [Fact]
    public void LoginBonusIsShownOnTheFirstVisitOfTheDayOnly()
    {
        using (var server = new ServerRun())
        {
            EnterTown();
            Assert.Equal(1, Doc().LBResult.Single().Count);
            FirstVisit();
            Tap("CharSel/CloseButton");
            Until(() => TownState() == "Playing");

            var states = new List<string>();
            BackToTownAgain(states);
            Assert.Contains("FirstLoginBonusCheck", states);
            Assert.DoesNotContain("PlayingLogonBonus", states);
            Assert.Empty(Doc().LBResult);
            Assert.Equal(2, server.Log.Split('\n').Count(l => l.Contains("rule LOGIN_BONUS")));
        }
    }

    [Fact]
    public void PresentsAreReceivedOneThenAllAndTheStockGrows()
    {
        using (new ServerRun())
        {
            ToTown();
            var doc = Doc();
            int stones = doc.Mahouseki, potions = doc.Consumables[0];
            var box = OpenMessages();
            Assert.Equal("2/100件", box.LineMessage.text);               // the welcome gift (50 stones), the day's bonus (a potion)

            Frames.Step(30);                                              // the list lays itself out as the user looks at it
            Tap("MessageSet/Root/ScrollRoot/Source(Clone)/MainSprite");
            Until(() => Get(box, "lState").ToString() == "Detail");
            Tap("MessageSet/DetailWindow/MainSprite#bt_buy");
            Until(() => TownState() == "PlayingMessages" && box.LineMessage.text == "1/100件");
            Assert.True(doc.Mahouseki == stones + 50 && doc.Consumables[0] == potions
                || doc.Mahouseki == stones && doc.Consumables[0] == potions + 1);

            ReceiveAll(box);
            Assert.Equal(stones + 50, doc.Mahouseki);
            Assert.Equal(potions + 1, doc.Consumables[0]);
        }
    }

    [Fact]
    public void EmptyMessageBoxIsShownEmpty()
    {
        using (new ServerRun())
        {
            ToTown();
            ReceiveAll(OpenMessages());
            Tap("MessageSet/CloseButon");
            Until(() => TownState() == "Playing");

            BackToTownAgain(new List<string>());                          // the server's list, now empty
            var town = Root<CaravanScene>();
            Assert.False(town.BaloonYuubinya.gameObject.activeSelf);
            var box = OpenMessages();
            Assert.Equal("0/100件", box.LineMessage.text);
            Assert.False(box.ButtonIkkatsu.gameObject.activeSelf);
            Assert.DoesNotContain(box.Root.GetComponentsInChildren<WindowMessageCellDisplayRootComponent>(), c => c.gameObject.activeSelf);
        }
    }

    static void ToOthers()
    {
        ToTown();
        Tap("SsGlobalMenu/ThisMainSprite#others");
        Until(() => OthersState() == "Playing");
    }

    [Fact]
    public void SoundTurnedOffIsStillOffAtTheNextStart()
    {
        using (new ServerRun())
        {
            ToOthers();
            var sound = Root<OthersMenuScene>().MenuWindowRoot.SoundMenu;
            Tap("MenuWindowRoot/ThisMainWindowSprite#bt04");
            Until(() => OthersState() == "Sound" && State(sound) == "Opened");
            Tap("MenuWindowRoot/SoundMenu/MainWindow#bt_bgm_on");
            Until(() => PlayerPrefs.GetInt(BCPPKeys.BGMVolumeCursor, 1) == 0 && State(sound) == "Opened");
            Tap("MenuWindowRoot/SoundMenu/MainWindow#bt_se_on");
            Until(() => PlayerPrefs.GetInt(BCPPKeys.SEVolumeCursor, 1) == 0 && State(sound) == "Opened");
            Tap("MenuWindowRoot/SoundMenu/MainWindow#bt_ok");
            Until(() => OthersState() == "Playing");
            Assert.Equal(0f, HSDLocalScene.PersistentSingleton.BgmComponent.BGMSource.volume);

            StartAgain(TitleReady);                                        // the program starts again with the same save
            Assert.Equal(0f, HSDLocalScene.PersistentSingleton.BgmComponent.BGMSource.volume);
            Assert.Equal(0f, HSDLocalScene.PersistentSingleton.JingleAudioSource.volume);
            Assert.Equal(0f, PlayerPrefs.GetFloat(BCPPKeys.SEVolume, 1f));
        }
    }

    [Fact]
    public void PushSettingIsKeptAndLinksOpen()
    {
        using (new ServerRun())
        {
            ToOthers();
            var push = Root<OthersMenuScene>().MenuWindowRoot.PushMenu;
            Tap("MenuWindowRoot/ThisMainWindowSprite#bt05");
            Until(() => OthersState() == "PushSetting" && State(push) == "Opened");
            Tap("MenuWindowRoot/PushMenu/MainWindow#bt_push_on");
            Until(() => !(bool)Get(push, "dynamicPushCursorState") && State(push) == "Opened");
            Tap("MenuWindowRoot/PushMenu/MainWindow#bt_ok");
            Until(() => OthersState() == "Playing");
            Assert.Equal(0, PlayerPrefs.GetInt(BCPPKeys.PushCursor, 1));

            foreach (var link in new[] { "bt01 app_help", "bt02 link", "bt06 rules" })
            {
                var part = link.Split(' ');
                Tap("MenuWindowRoot/ThisMainWindowSprite#" + part[0]);
                Until(() => OthersState() == "Playing" && Application.lastOpenedURL == "https://game-studio.example/bravecaravan/" + part[1] + "/");
            }
        }
    }

    [Fact]
    public void CharacterDetailOpensFromTheListOfThePreparationMenu()
    {
        using (new ServerRun())
        {
            ToTown();
            Tap("SsGlobalMenu/ThisMainSprite#preparation");
            Until(() => Scene() == "EquipMenu" && State(Root<EquipMenuScene>()) == "Playing");
            Tap("MenuWindowRoot/ThisMainWindowSprite#text_bt01");                 // キャラステータス
            Until(() => Scene() == "CharaSentaku" && State(Root<CharaSelectScene>()) == "ScrollPlaying");
            var scene = Root<CharaSelectScene>();
            var cells = scene.CharSel.GetComponentsInChildren<CharaListSelectorCell>();
            Assert.Equal(2, cells.Length);
            var weapon = cells.Single(c => c.ElementIndex == 1).StatusCellBase.GetPart("weapon");   // ラカノフ's cell: her lance, not the current character's sword
            Until(() => weapon.Texture != null);
            Assert.Equal("item_lance001", weapon.Texture.name);
            Tap("CharSel/ScrollRoot/Source(Clone)[1]");
            Until(() => State(scene) == "DisplayDetail");
            Assert.Equal(CharaPersonalMaster.GetEntryById(2).CharaName, scene.DetailRoot.CharaName.text);
            Tap("DetailRoot/CloseButton");
            Until(() => State(scene) == "ScrollPlaying" && !scene.DetailRoot.gameObject.activeSelf);
            Tap("CharSel/CloseButton");
            Until(() => Scene() == "EquipMenu");
        }
    }

    [Fact]
    public void TownSkitPlaysAndEnds()
    {
        using (new ServerRun())
        {
            ToTown();
            Tap("SDIconKajiya");
            SkitLine("鍛冶屋では装備を合成できるぞ。");                     // skit900, one line
            Until(() => TownState() == "Playing");
        }
    }

    // The rules these rest on.

    [Fact]
    public void LoginBonusAndNoticeComeOnceADay()
    {
        // what the server counted today replaces what it counted before: nothing on a second login the same day
        var doc = new HSDLocalDocuments();
        doc.ParseLoginBonusResult(JsonMapper.ToObject("{\"info\":{\"login_bonus\":[{\"event_id\":\"001\",\"count\":3}]}}"));
        Assert.Equal(3, doc.LBResult.Single().Count);
        Assert.Equal("001", doc.LBResult.Single().EventId);
        doc.ParseLoginBonusResult(JsonMapper.ToObject("{\"info\":{\"login_bonus\":[]}}"));
        Assert.Empty(doc.LBResult);

        // the day's notice: once a day, the day changing at 4:00
        var evening = new DateTime(2026, 5, 1, 23, 0, 0);
        Assert.True(PlayerPrefsExt.CheckAndSetDaily(BCPPKeys.DailyOshiraseDisplay, evening, -4));
        Assert.False(PlayerPrefsExt.CheckAndSetDaily(BCPPKeys.DailyOshiraseDisplay, evening.AddHours(4.5), -4));
        Assert.True(PlayerPrefsExt.CheckAndSetDaily(BCPPKeys.DailyOshiraseDisplay, evening.AddHours(5.5), -4));
    }

    [Fact]
    public void ReceivingAllStopsAtAMessageTheServerDoesNotKnow()
    {
        using (new ServerRun())
        {
            NewUserAtTitle();
            var messages = new List<HCMessagesEntry> { new HCMessagesEntry(JsonMapper.ToObject("{\"id\":\"gone\",\"title\":\"a\\nb\\nc\",\"body\":\"\",\"created_at\":0}")) };
            var receive = new MessageItemIkkatsuReceive();
            Root<TitleScene>().StartCoroutine(receive.IkkatsuReceive(Root<TitleScene>(), messages));
            Until(() => Scene() == "GlobalError");
            Assert.False(receive.connectionEndFlag);
            Assert.Single(messages);
        }
    }

    [Fact]
    public void VolumesAreKeptInPlayerPrefs()
    {
        AudioMaster.SetConfigSeVolume(3f);
        Assert.Equal(1f, PlayerPrefs.GetFloat(BCPPKeys.SEVolume, -1f));
        AudioMaster.SetConfigSeVolume(-1f);
        Assert.Equal(0f, PlayerPrefs.GetFloat(BCPPKeys.SEVolume, -1f));
        AudioMaster.SetConfigBgmVolume(0.25f);

        Frames.Reset();                                                    // a new start: the BGM wakes at that volume
        var go = new GameObject("Persistent");
        go.SetActive(false);
        var bgm = go.AddComponent<BGMComponent>();
        bgm.BGMSource = go.AddComponent<AudioSource>();
        go.SetActive(true);
        Assert.Equal(0.25f, bgm.BGMSource.volume);
    }
}
