// Stand-in for UnityEngine.Resources, ScriptableObject and TextAsset. The game's Resources folder is not here:
// - a file in the resources folder (the setting HSD_RESOURCES, or Resources.Folder) is loaded as an asset bundle's
//   entry is (AssetFiles.cs): "AppUI/String/caravan.csv.ja" is the file "AppUI/String/caravan.csv.ja.txt";
// - a prefab path that the player registered (RegisterPrefab) gives an inactive template object carrying that
//   script, its references filled with placeholders (as SceneManager fills a scene's); a path registered with a
//   ScriptableObject type gives a blank asset of that type;
// - otherwise a blank placeholder of the requested type stands where the art or prefab would be (a blank
//   GameObject when no type is asked); text and other data that is not there loads as null, as in Unity.
// Loading a path again gives the same asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        protected ScriptableObject() { }
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public class TextAsset : Object
    {
        [SerializeField] byte[] data;
        // An empty text (a placeholder where the game's text would be).
        internal TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] data) { this.data = data ?? new byte[0]; }

        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public string text
        {
            get
            {
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        // a fresh engine (Frames.Reset) loads its assets anew
        internal static void Forget() { loaded.Clear(); }
        static string folder;

        /// The folder that holds the game's resource files (default: the setting HSD_RESOURCES).
        public static string Folder
        {
            get { return folder ?? Environment.GetEnvironmentVariable("HSD_RESOURCES"); }
            set { folder = value; loaded.Clear(); }
        }

        /// The player's registry: a prefab's resource path and the type of the script on its root object (or the
        /// type of a ScriptableObject asset at that path).
        public static void RegisterPrefab(string path, Type rootScript)
        {
            prefabs[path] = rootScript;
            loaded.Remove(path + "|" + typeof(GameObject).FullName);
            loaded.Remove(path + "|" + rootScript.FullName);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var file = FromFolder(path, type);
            if (file != null) return file;
            Type registered;
            if (type == typeof(Object))
                type = prefabs.TryGetValue(path, out registered) && typeof(ScriptableObject).IsAssignableFrom(registered) ? registered : typeof(GameObject);
            var key = path + "|" + (typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type).FullName;
            Object asset;
            if (!loaded.TryGetValue(key, out asset) || !asset)
            {
                asset = Blank(path, type);
                if (asset == null) return null;
                loaded[key] = asset;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = (GameObject)asset;
                var c = go.GetComponent(type);
                if (c == null && !prefabs.ContainsKey(path) && !type.IsAbstract) { c = go.AddComponentRaw(type); Placeholders.Fill(c, 3); }
                return c;
            }
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        static Object FromFolder(string path, Type type)
        {
            var root = Folder;
            if (string.IsNullOrEmpty(root)) return null;
            var dir = Path.Combine(root, Path.GetDirectoryName(path.Replace('\\', '/')) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            foreach (var f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
            {
                if (AssetFiles.NameOf(f) != name) continue;
                Object asset;
                var key = "file:" + f;
                if (!loaded.TryGetValue(key, out asset) || !asset)
                {
                    var baseDir = Path.GetDirectoryName(path.Replace('\\', '/'));
                    asset = AssetFiles.Make(f, File.ReadAllBytes(f), (n, t) => Load(string.IsNullOrEmpty(baseDir) ? n : baseDir + "/" + n, t));
                    if (asset == null) continue;
                    loaded[key] = asset;
                }
                if (type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        static Object Blank(string path, Type type)
        {
            var name = Path.GetFileName(path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, false) { keptOnLoad = true };
                Type script;
                if (prefabs.TryGetValue(path, out script) && typeof(Component).IsAssignableFrom(script)) Placeholders.Fill(go.AddComponentRaw(script), 3);
                return go;
            }
            if (type.IsAbstract || type == typeof(TextAsset) || !typeof(Object).IsAssignableFrom(type)) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            if (asset is ScriptableObject) FillBlank(asset);
            return asset;
        }

        // A blank ScriptableObject: Unity's defaults, and blank assets in its asset fields.
        static void FillBlank(Object asset)
        {
            Placeholders.Fill(asset, 2);
            foreach (var f in Object.InstanceFields(asset.GetType()))
            {
                var t = f.FieldType;
                if (!Object.IsSerialized(f) || !typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t == typeof(Object)
                    || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || (f.GetValue(asset) as Object)) continue;
                var a = (Object)Activator.CreateInstance(t, true);
                a.name = f.Name;
                if (a is ScriptableObject) Placeholders.Fill(a, 2);
                f.SetValue(asset, a);
            }
        }
    }
}
