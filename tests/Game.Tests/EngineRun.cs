using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// A fresh engine and save folder for each test (the engine's state is static, as Unity's is).
public abstract class EngineRun : IDisposable
{
    protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "bc-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineRun()
    {
        Frames.Reset();
        Application.persistentDataPath = SaveDir;
        Application.logToConsole = false;
        ClearSessionStore();
    }

    /// A start file for the server stand-in (its --start): stubs/Server/start.json, or the file `from`, changed by `edit`,
    /// written to the save folder.
    protected string EditedStart(Action<JsonNode> edit, string from = null)
    {
        var start = JsonNode.Parse(File.ReadAllText(from ?? Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/start.json")));
        edit(start);
        Directory.CreateDirectory(SaveDir);
        var file = Path.Combine(SaveDir, "start.json");
        File.WriteAllText(file, start.ToJsonString());
        return file;
    }

    /// The game's session store (a static of HSDLocalScene, kept for a run of the program) emptied, as in a new process.
    protected static void ClearSessionStore()
    {
        ((System.Collections.IDictionary)typeof(HSDLocalScene).GetField("gameSessionData", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    /// A new user's first steps in the player: the terms agreed, the name Hero entered.
    protected static readonly string[] TermsAndName =
    {
        "InitialFlow +30 tap Oshirase/ACheck#part 1",
        "InitialFlow +20 tap Oshirase/AgreeBtn#part 4",
        "UserNameEntryScene +60 type InputDialog/UserInput Hero",
        "UserNameEntryScene +10 tap InputDialog/MainSprite#bt_ok",
        "UserNameEntryScene +30 tap Window01/WindowSprite#bt_ok",
    };

    /// The program started again with the same save (a new process: the session store empty), run until the condition holds;
    /// at 1000 frames a second, as the title's Loading shows its notice for five seconds of real time.
    protected static void StartAgain(Func<bool> until)
    {
        Frames.Reset();
        ClearSessionStore();
        Player.RegisterScenes();
        Player.Run(new Player.Step[0], 200000, 1000, "InitialScene", until);
    }

    protected static Player.Step[] Steps(params string[] lines) { return Array.ConvertAll(lines, Player.ParseStep); }
    protected static string Scene() { return SceneManager.GetActiveScene().name; }
    /// The game's documents (HSDLocalScene's static doc).
    public static HSDLocalDocuments Doc() { return (HSDLocalDocuments)typeof(HSDLocalScene).GetField("doc", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
    /// The active scene's root script.
    protected static T Root<T>() where T : Component { var go = GameObject.Find(Scene()); return go == null ? null : go.GetComponent<T>(); }
    /// The title playing, the user's objects read from the server.
    protected static bool TitleReady()
    {
        var title = Root<TitleScene>();
        return title != null && Get(title, "state").ToString() == "Playing"
            && ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, bool>>)Get(title, "serverDataLoadFlags")).MatchForAllForBoolValues(false);
    }
    /// A field of an object, its own or a base type's, private ones too.
    protected static object Get(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    protected static Camera MainCamera()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }

    public void Dispose()
    {
        Frames.Reset();
        try { Directory.Delete(SaveDir, true); } catch (IOException) { }
    }
}
