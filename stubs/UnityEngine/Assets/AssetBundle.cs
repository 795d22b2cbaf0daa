// Stand-in for UnityEngine.AssetBundle and Caching. A bundle here is a zip archive whose entries are its assets,
// each made as AssetFiles.cs says (e.g. "tables/equip_master.txt" is the TextAsset "equip_master"). The WWW
// stand-in opens one with AssetBundle.FromBytes. Caching keeps downloaded bundles in a folder under
// Application.temporaryCachePath.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly List<string> paths = new List<string>();
        readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>();

        AssetBundle() { }

        /// Opens a bundle from its bytes; null (with an error logged, as Unity) when they are not a bundle.
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            var b = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes ?? new byte[0]), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        var ms = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(ms);
                        var path = e.FullName.Replace('\\', '/');
                        b.paths.Add(path);
                        b.data[path] = ms.ToArray();
                    }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle can't be loaded because its data is not an asset bundle.");
                return null;
            }
            b.name = b.paths.Count > 0 ? AssetFiles.NameOf(b.paths[0]) : "";
            return b;
        }

        /// The first asset of the bundle.
        public Object mainAsset { get { return paths.Count > 0 ? Asset(paths[0]) : null; } }

        /// The assets' paths, lower case, as Unity lists them.
        public string[] GetAllAssetNames() { return paths.Select(p => AssetFiles.AssetPathOf(p).ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        /// By the asset's path (with or without its extension) or its name, ignoring case, as Unity.
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed || name == null) return null;
            foreach (var p in paths)
            {
                var ap = AssetFiles.AssetPathOf(p);
                var noExt = ap.Contains('.') ? ap.Substring(0, ap.LastIndexOf('.')) : ap;
                if (!Same(ap, name) && !Same(noExt, name) && !Same(AssetFiles.NameOf(p), name)) continue;
                var a = Asset(p);
                if (a != null && type.IsInstanceOfType(a)) return a;
            }
            return null;
        }
        public Object[] LoadAllAssets() { return destroyed ? new Object[0] : paths.Select(Asset).Where(a => a != null).ToArray(); }

        /// Unloads the bundle; with true, the assets loaded from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in made.Values) if (a) a.DestroyNow();
            made.Clear();
            DestroyNow();
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        Object Asset(string path)
        {
            Object a;
            if (made.TryGetValue(path, out a) && a) return a;
            a = AssetFiles.Make(path, data[path], (n, t) => LoadAsset(n, t));
            made[path] = a;
            return a;
        }
    }

    public static class Caching
    {
        /// Where downloaded bundles are kept.
        internal static string Folder { get { return Path.Combine(Application.temporaryCachePath, "AssetBundles"); } }

        public static bool ready { get { return true; } }
        public static bool enabled { get; set; } = true;

        /// Deletes every cached bundle.
        public static bool CleanCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }
    }
}
