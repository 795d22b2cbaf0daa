using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start, as a new user runs it from the player: terms, name, loading, title.
public class BootTests : EngineRun
{
    [Fact]
    public void FreshSaveReachesTitleWithTheUsersDataAndSecondStartSkipsTermsAndName()
    {
        using (var server = new ServerRun())
        {
            Player.RegisterScenes();
            Player.Run(Steps(TermsAndName), 6000, 60, "InitialScene",
                () => Scene() == "Title" && Doc() != null && Doc().GetCharaIds().Length > 0);
            Assert.Equal("Title", Scene());
            Assert.Equal("Hero", Doc().UserName);
            Assert.Contains("C001", server.Log);
            Assert.Equal(new[] { 1, 2 }, Doc().GetCharaIds());

            Frames.Reset();                                  // the program starts again with the same save
            Player.RegisterScenes();
            var seen = new System.Collections.Generic.List<string>();
            SceneManager.sceneLoaded += (s, m) => seen.Add(s.name);
            Player.Run(Steps(), 6000, 60, "InitialScene", () => Scene() == "Title");
            Assert.Equal("Title", Scene());
            Assert.DoesNotContain("InitialFlow", seen);
        }
    }

    [Fact]
    public void EmptyNameIsRefused()
    {
        using (var server = new ServerRun())
        {
            Player.RegisterScenes();
            Player.Run(Steps(
                "InitialFlow +30 tap Oshirase/ACheck#part 1",
                "InitialFlow +20 tap Oshirase/AgreeBtn#part 4",
                "UserNameEntryScene +60 tap InputDialog/MainSprite#bt_ok"), 400, 60);
            Assert.Equal("UserNameEntryScene", Scene());
            Assert.True(Player.FindPath("Window02").activeInHierarchy);
            Assert.Equal("", PlayerPrefs.GetString(BCPPKeys.UserInputName, ""));
        }
    }

    [Fact]
    public void GlobalErrorRestartsFromInitialScene()
    {
        // no network: the user cannot be created, the game shows its error scene; OK starts again
        Player.RegisterScenes();
        Player.Run(Steps(
            "InitialFlow +30 tap Oshirase/ACheck#part 1",
            "InitialFlow +20 tap Oshirase/AgreeBtn#part 4",
            "GlobalError +60 tap Window02/MainSprite#bt_ok"), 1200, 60, "InitialScene", () => Scene() == "UserNameEntryScene");
        Assert.Equal("UserNameEntryScene", Scene());
    }
}
