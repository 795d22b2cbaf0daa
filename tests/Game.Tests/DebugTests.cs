using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The debug menu (DebugRoot) opened as the editor opens it, its server calls, its sandbox (the monster test), and the
// stored log and its post.
public class DebugTests : EngineRun, IDisposable
{
    static DebugScene Menu() { return UnityEngine.Object.FindObjectOfType<DebugScene>(); }

    // A user made by the boot flow (terms, name, loading, title); then the program is closed.
    static void MakeUser()
    {
        Player.RegisterScenes();
        Player.Run(Steps(TermsAndName), 6000, 60, "InitialScene", () => Scene() == "Title" && Doc().GetCharaIds().Length > 0);
        Assert.Equal("Title", Scene());
        Restart();
    }

    // The menu started as in the editor: it marks the session, restarts from InitialScene, which comes back to it;
    // returns the scenes entered once its buttons are usable (the server's data read).
    static List<string> OpenMenu()
    {
        Player.RegisterScenes();
        var seen = new List<string>();
        Action<Scene, LoadSceneMode> onLoad = (s, m) => seen.Add(s.name);
        SceneManager.sceneLoaded += onLoad;
        Player.Run(new Player.Step[0], 600, 60, "DebugRoot",
            () => seen.Contains("InitialScene") && Scene() == "DebugRoot" && Menu().BDebugMaxStone.interactable);
        SceneManager.sceneLoaded -= onLoad;
        Assert.True(Menu().BDebugMaxStone.interactable, "the menu did not finish loading");
        return seen;
    }

    // One step as the player does it, then frames at the player's pace until the condition holds.
    static void Then(string step, Func<bool> until, int frames = 600)
    {
        Assert.True(Player.Do(Player.ParseStep(step)), step);
        for (int i = 0; i < frames && !until(); i++) { Thread.Sleep(16); Frames.Step(); }
        Assert.True(until(), step);
    }

    static FieldInfo Static(string name) { return typeof(HSDLocalScene).GetField(name, BindingFlags.Static | BindingFlags.NonPublic); }

    // The program closed and started again with the same save: what it held in memory (the session's flags, the
    // master list read) goes with it.
    static void Restart()
    {
        Frames.Reset();
        ClearSessionStore();
        Static("masterListManager").SetValue(null, null);
    }

    public new void Dispose()
    {
        Restart();
        Environment.SetEnvironmentVariable("HSD_DEVICE_IP", null);
        base.Dispose();
    }

    [Fact]
    public void DebugMenuOpenedAsInTheEditorGivesStonesAndClearsAStage()
    {
        using (var server = new ServerRun())
        {
            MakeUser();
            var seen = OpenMenu();
            Assert.Equal(new[] { "DebugRoot", "InitialScene", "DebugRoot" }, seen);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<DebugScene>());   // the first menu went with its scene
            Assert.Contains("masterlist.json", server.Log);                     // read before the menu's downloads
            Assert.Equal(300, Doc().Mahouseki);
            Assert.False(Doc().IsStageCleared(1));

            Then("tap BDebugMaxStone", () => server.Log.Contains("DEBUG_FULL_STONE: \"ok\""));
            Then("tap BPaging", () => Menu().currentPage == 2, 60);
            Then("tap BPaging", () => Menu().Pages[2].activeSelf && !Menu().Pages[1].activeSelf, 60);
            var page = Menu().Pages[2].GetComponent<DebugPage03>();
            Player.Do(Player.ParseStep("type Pages2/IFStageId 1"));
            Then("tap Pages2/AllButtons0", () => page.Log.text.StartsWith("ステージクリアフラグを追加しました"));
            Assert.True(page.AllButtons.All(b => b.interactable));

            Restart();                                                          // the menu again reads the user's data
            OpenMenu();
            Assert.Equal(99999, Doc().Mahouseki);
            Assert.Equal(3, Doc().GetStarValueByStage(1));
        }
    }

    [Fact]
    public void PageTwoMakesAPieceOfEquipmentFromTheIdsTypedIntoItsFields()
    {
        using (var server = new ServerRun())
        {
            MakeUser();
            OpenMenu();
            Then("tap BPaging", () => Menu().Pages[1].activeSelf, 60);
            var page = Menu().Pages[1].GetComponent<DebugPage02>();
            Player.Do(Player.ParseStep("type Pages1/IFEID -5"));                 // no item: nothing is made
            Then("tap Pages1/ButtonExecute", () => true, 60);
            Assert.Equal("", page.EquipName.text);

            foreach (var step in new[] { "type Pages1/IFEID 10100", "type Pages1/IFActiveIds0 1", "type Pages1/IFActiveValues0 500", "type Pages1/IFAbiIds0 20" })
                Assert.True(Player.Do(Player.ParseStep(step)), step);
            Assert.Equal(new[] { "ブロードソード", "火属性攻撃 Lv." + BCGameLogic.GetCurrentLevelByExp(500), "火炎強化" },
                new[] { page.EquipName.text, page.ActiveNames[0].text, page.AbiNames[0].text });
            Then("tap Pages1/ButtonExecute", () => server.Log.Contains("DEBUG_CREATE_EQUIP: \"ok\"") && page.ButtonExecute.interactable);
            Assert.Single(Regex.Matches(server.Log, "DEBUG_CREATE_EQUIP"));

            Restart();                                                          // the menu reads the user's equipment
            OpenMenu();
            var made = Doc().BCEquipCache.Values.Single(e => e.EquipItemId == 10100 && e.PassiveSkills.Any(p => p.PassiveSkillId == 20));
            Assert.Equal(500, made.ActiveAttrs.Single(a => a.AttrType == HSActiveAttrType.AttackFire).AttrExp);
        }
    }

    [Fact]
    public void SandboxPlaysAMonsterTestWhoseGameOverGoesBackToTheTitle()
    {
        using (new ServerRun())
        {
            MakeUser();
            OpenMenu();
            Func<string> state = () => { var s = Get(StageDemoMaster.Master, "state"); return s.GetType().GetMethod("Peek").Invoke(s, null).ToString(); };
            Then("tap BSandbox", () => Scene() == "MonsterTestScene" && state() == "Playing", 3000);
            // no monster comes (the waves are not played; the sandbox sets no HP: 0): a monster's poison fells the character
            StageDemoMaster.Master.MainChara.SetPoison(new CombatJudgement.CombatWorkspace { RegisterBadStatusPercentBonus = new float[3] }, 1, 0);
            Then("wait", () => state() == "GameOver", 3000);
            Then("tap StageFailed", () => TitleReady(), 3000);
        }
    }

    [Fact]
    public void DebugPageCallWithoutNetworkLogsTheFailureAndGivesTheButtonsBack()
    {
        Player.RegisterScenes();
        HoneycombEnv.LoadCurrentAccessToken();                              // as the menu does
        var page = new GameObject("page").AddComponent<DebugPage03>();
        Placeholders.Fill(page, 2);
        page.IFStageId.text = "1";
        page.OnStageClearButton();
        Assert.DoesNotContain(page.AllButtons, b => b.interactable);        // while the call is out
        for (int i = 0; i < 600 && page.Log.text == ""; i++) Frames.Step();
        Assert.StartsWith("通信に失敗しました", page.Log.text);
        Assert.True(page.AllButtons.All(b => b.interactable));
    }

    static string LogFolder(string saveDir) { return Path.Combine(saveDir, "cache", "storedLog", "LocalStoredLogManager"); }

    [Fact]
    public void StoredLogSampleWritesEntriesAndTheNextStartPostsThemToTheServer()
    {
        Environment.SetEnvironmentVariable("HSD_DEVICE_IP", "192.168.0.10");   // a device on a local network
        using (var server = new ServerRun())
        {
            Player.RegisterScenes();
            Player.Run(new Player.Step[0], 10, 60, "StoredLogTest");
            var written = Directory.GetFiles(LogFolder(SaveDir)).Single();
            Assert.Equal(10, File.ReadAllLines(written).Count(l => l == "Hogera(iPhone)"));
            Assert.DoesNotContain("/log/f.php", server.Log);

            Frames.Reset();                                                     // the next start posts them
            Player.RegisterScenes();
            Player.Run(new Player.Step[0], 300, 60, "StoredLogTest", () => !File.Exists(written));
            Assert.False(File.Exists(written));
            Assert.Contains("POST /log/f.php -> 200", server.Log);
            Assert.Contains("app=LocalStoredLogManager name=StandIn", server.Log);
            Assert.True(Regex.Matches(server.Log, @"\| Hogera\(iPhone\)").Count >= 10);
        }
    }

    [Fact]
    public void StoredLogIsKeptNotPostedFromADeviceOutsideALocalNetwork()
    {
        Environment.SetEnvironmentVariable("HSD_DEVICE_IP", "203.0.113.5");
        using (var server = new ServerRun())
        {
            var manager = new GameObject("log").AddComponent<LocalStoredLogManager>();
            Frames.Step();
            LocalStoredLogManager.Log("entry {0}", 1);
            Frames.SendApplicationEvent("OnApplicationPause", false);             // back from the background: posts
            for (int i = 0; i < 60; i++) { Thread.Sleep(5); Frames.Step(); }
            Assert.Equal("entry 1\n", File.ReadAllText(Directory.GetFiles(LogFolder(SaveDir)).Single()));
            Assert.DoesNotContain("/log/f.php", server.Log);
        }
    }

    [Theory]
    [InlineData("10.0.0.5", true)]
    [InlineData("172.16.1.2", true)]
    [InlineData("172.31.255.1", true)]
    [InlineData("192.168.0.10", true)]
    [InlineData("172.32.0.1", false)]
    [InlineData("192.169.0.1", false)]
    [InlineData("127.0.0.1", false)]
    [InlineData("203.0.113.5", false)]
    [InlineData("192.168.1", false)]
    [InlineData("", false)]
    public void OnlyPrivateAddressesCountAsALocalNetwork(string ip, bool local)
    {
        Assert.Equal(local, IPv4Checker.IsLocalAddress(ip));
    }
}
