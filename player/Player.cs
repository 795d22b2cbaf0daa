// The player: does Unity's part for the game. It registers which root script each scene holds, loads the first
// scene (InitialScene), and runs frames until Application.Quit() or the frame limit, feeding the steps of a script:
//   [Scene] [+N] tap PATH[#PART]   touch the object at PATH (its path from the scene's root object; NAME[k] is the
//                                  k-th child of that name) at its screen point, or at the centre of the sprite part PART
//   [Scene] [+N] type PATH TEXT    type TEXT into the input field at PATH (the edit ends: its onEndEdit)
//   [Scene] [+N] key KEY           press a key (e.g. Escape)
//   [Scene] [+N] press PATH[#PART] touch the object and keep the finger down (a hold)
//   [Scene] [+N] release [PATH[#PART]]  lift the finger (after sliding it onto PATH, if given)
// Each step waits until Scene (if given) is the active scene and the object at PATH is active, then N frames more
// (default 30).
// Steps come from the arguments (one step an argument) or from a file (--script FILE, one step a line).
// The game's text resources come from data/resources (unless the setting HSD_RESOURCES names another folder).
// --frames N stops after N frames; --fps N paces the frames in real time (default 60, 0 = unpaced); --start SCENE
// starts at another scene, as the editor can (e.g. DebugRoot, the debug menu).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    // Scene name (as ScenesDefinition gives it) -> the class of the script on the scene's root object.
    public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
    {
        { "InitialScene", "InitialSceneScript" },
        { "InitialFlow", "InitialFlowScene" },
        { "UserNameEntryScene", "UserNameEntryScene" },
        { "Loading", "WaitingScene" },
        { "Op", "OpSceneScript" },
        { "Title", "TitleScene" },
        { "GlobalError", "GlobalErrorScene" },
        { "Caravan", "CaravanScene" },
        { "DungeonMain", "StageDemoMaster" },
        { "MonsterTestScene", "MonsterTestScene" },
        { "CharaSentaku", "CharaSelectScene" },
        { "ShopMain", "ShopScene" },
        { "ShopChara", "ShopCharaScene" },
        { "ShopItem", "ShopItemScene" },
        { "ShopMoney", "ShopMoneyScene" },
        { "Others", "OthersMenuScene" },
        { "Option", "SoundMenuScene" },
        { "DungeonSelect", "DungeonSelectScene" },
        { "EquipMenu", "EquipMenuScene" },
        { "ChangeEquipScene", "ChangeEquipScene" },
        { "NewItemGousei", "NewItemGouseiScene" },
        { "ItemShoji", "ItemShojiScene" },
        { "ItemBaikyaku", "ItemBaikyakuScene" },
        { "DungeonResultScene", "DungeonResultScene" },
        { "DebugRoot", "DebugScene" },
        // the stored-log samples (src/Assets/SampleScripts), started with --start
        { "StoredLogTest", "StoredLogTest" },
        { "LocalLogTest", "LocalLogTest" },
    };

    /// Registers every scene whose script is in the build; returns the names of those that are not.
    public static List<string> RegisterScenes()
    {
        // the game's text resources (data/resources in the repository), unless HSD_RESOURCES names another folder
        if (string.IsNullOrEmpty(Resources.Folder)) Resources.Folder = RepoFolder("data/resources");
        // what the scenes hold beyond their root scripts' references (player/Content: one class an area)
        foreach (var t in typeof(Player).Assembly.GetTypes())
            if (t.Namespace == "PlayerContent" && !t.IsNested) t.GetMethod("Register").Invoke(null, null);
        var game = typeof(LocalMono).Assembly;
        var missing = new List<string>();
        foreach (var kv in Scenes)
        {
            var t = game.GetType(kv.Value);
            if (t == null) missing.Add(kv.Key); else SceneManager.Register(kv.Key, t);
        }
        return missing;
    }

    /// A folder of the repository (found up from the program's own folder), or null.
    static string RepoFolder(string relative)
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        {
            var p = Path.Combine(d.FullName, relative);
            if (Directory.Exists(p)) return p;
        }
        return null;
    }

    public class Step { public string Scene; public int Frames = 30; public string Action; public string Path; public string Part; public string Text; }

    public static Step ParseStep(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        var s = new Step();
        if (parts.Count > 0 && !parts[0].StartsWith("+") && !IsAction(parts[0])) { s.Scene = parts[0]; parts.RemoveAt(0); }
        if (parts.Count > 0 && parts[0].StartsWith("+")) { s.Frames = int.Parse(parts[0].Substring(1)); parts.RemoveAt(0); }
        s.Action = parts[0];
        if (parts.Count > 1) { var p = parts[1].Split('#'); s.Path = p[0]; if (p.Length > 1) s.Part = p[1]; }
        if (parts.Count > 2) s.Text = string.Join(" ", parts.Skip(2));
        if ((s.Action == "tap" || s.Action == "press" || s.Action == "release") && s.Part != null && s.Text != null) { s.Part += " " + s.Text; s.Text = null; }   // "part 1"
        return s;
    }
    static bool IsAction(string w) { return w == "tap" || w == "type" || w == "key" || w == "wait" || w == "press" || w == "release"; }

    /// The object at a path from the active scene's root object, or from any root object. A name "NAME[k]" in the
    /// path is the k-th child of that name (0 first): the cells of a list are copies of one prefab.
    public static GameObject FindPath(string path)
    {
        var root = GameObject.Find(SceneManager.GetActiveScene().name);
        var t = root == null ? null : path.Contains("[") ? Walk(root.transform, path) : root.transform.Find(path);
        return t != null ? t.gameObject : GameObject.Find(path);
    }
    static Transform Walk(Transform t, string path)
    {
        foreach (var name in path.Split('/'))
        {
            int k = 0, open = name.LastIndexOf('[');
            bool indexed = open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out k);
            var n = indexed ? name.Substring(0, open) : name;
            Transform next = null;
            foreach (Transform c in t) if (c.name == n && k-- == 0) { next = c; break; }
            if ((t = next) == null) return null;
        }
        return t;
    }

    static Vector2 held;

    /// Where the object (or its sprite's part) is on the screen: through the topmost camera (the highest depth; the
    /// main camera first of equal ones) that has it in view, as the screen shows it.
    static Vector2 ScreenPointOf(GameObject go, string part)
    {
        Vector3 at = go.transform.position;
        var sprite = go.GetComponent<SsSprite>();
        if (part != null && sprite != null) at = sprite.GetCenterOfPart(part);
        var main = Camera.main;
        foreach (var cam in UnityEngine.Object.FindObjectsOfType<Camera>().OrderByDescending(c => c.depth).ThenBy(c => c == main ? 0 : 1))
        {
            var v = cam.WorldToViewportPoint(at);
            if (v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1) return cam.WorldToScreenPoint(at);
        }
        return Camera.main.WorldToScreenPoint(at);
    }

    public static bool Do(Step s)
    {
        var go = s.Path != null && s.Action != "key" ? FindPath(s.Path) : null;
        if (s.Path != null && s.Action != "key" && go == null) { Debug.LogWarning("[player] no object " + s.Path); return false; }
        var named = s.Path + (s.Part != null ? "#" + s.Part : "");
        switch (s.Action)
        {
            case "tap":
                Input.Tap(ScreenPointOf(go, s.Part));
                Debug.Log("[player] tap " + named);
                return true;
            case "press":
                held = ScreenPointOf(go, s.Part);
                Input.SetTouch(held, TouchPhase.Began);
                Debug.Log("[player] press " + named);
                return true;
            case "release":
                if (go != null) { held = ScreenPointOf(go, s.Part); Input.SetTouch(held, TouchPhase.Moved); }
                Input.SetTouch(held, TouchPhase.Ended);
                Debug.Log("[player] release" + (go != null ? " on " + named : ""));
                return true;
            case "type":
                var field = go.GetComponent<UnityEngine.UI.InputField>();
                field.text = s.Text ?? "";
                Debug.Log("[player] type '" + s.Text + "' into " + s.Path);
                field.onEndEdit.Invoke(field.text);                        // the edit finished, as a user's ends
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), s.Path));
                return true;
        }
        return true;
    }

    // Whether the step's object is there to touch (an object that is not active takes no touch).
    static bool Shown(Step s)
    {
        if (s.Path == null || s.Action == "key") return true;
        var go = FindPath(s.Path);
        return go != null && go.activeInHierarchy;
    }

    /// Runs the game from its first scene (or the one named; null: on from the scene there is) at fps frames a second
    /// of real time, as a device does, so that the server's answers arrive after as many frames as they would (0: as
    /// fast as it can); returns the number of frames run.
    public static int Run(IEnumerable<Step> steps, int frameLimit, int fps = 60, string firstScene = "InitialScene", Func<bool> until = null)
    {
        var queue = new Queue<Step>(steps);
        if (firstScene != null) SceneManager.LoadNow(firstScene);     // null: on from the scene that is there
        var clock = System.Diagnostics.Stopwatch.StartNew();
        int waited = 0, frame = 0;
        for (; frame < frameLimit && !Application.isQuitRequested && (until == null || queue.Count > 0 || !until()); frame++)
        {
            if (fps > 0)
            {
                var ahead = TimeSpan.FromSeconds((double)frame / fps) - clock.Elapsed;
                if (ahead > TimeSpan.Zero) System.Threading.Thread.Sleep(ahead);
            }
            if (queue.Count > 0)
            {
                var s = queue.Peek();
                if ((s.Scene == null || SceneManager.GetActiveScene().name == s.Scene) && Shown(s))
                {
                    if (++waited >= s.Frames) { queue.Dequeue(); Do(s); waited = 0; }
                }
                else waited = 0;
            }
            Frames.Step();
        }
        return frame;
    }

    public static int Main(string[] args)
    {
        int limit = 36000, fps = 60;
        string first = "InitialScene";
        var steps = new List<Step>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames") limit = int.Parse(args[++i]);
            else if (args[i] == "--fps") fps = int.Parse(args[++i]);
            else if (args[i] == "--start") first = args[++i];
            else if (args[i] == "--script") steps.AddRange(File.ReadAllLines(args[++i]).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).Select(ParseStep));
            else steps.Add(ParseStep(args[i]));
        }
        var missing = RegisterScenes();
        if (missing.Count > 0) Console.WriteLine("[player] scenes not in the build yet: " + string.Join(", ", missing));
        if (missing.Contains(first)) { Console.WriteLine("[player] " + first + " is not in the build yet: nothing to start"); return 1; }
        int frames = Run(steps, limit, fps, first);
        Console.WriteLine("[player] stopped after " + frames + " frames" + (Application.isQuitRequested ? " (Application.Quit)" : ""));
        return 0;
    }
}
