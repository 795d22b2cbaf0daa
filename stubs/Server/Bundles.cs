// Stand-in for the download server (download.example/bc/android/assetbundles/): the master list and the asset
// bundles, built once at start from a folder of table source files.
//
// Mapping (kept simple): every file <tables>/<dir>/<file> goes into the bundle whose relative path is <dir>
// (its folder's path under the tables folder, '/'-separated), as the entry <file>. So
//   data/tables/assets/exportitemroot/tables/char_master.txt.mobile/char_master.txt
// is the bundle "assets/exportitemroot/tables/char_master.txt.mobile" holding the entry "char_master.txt".
// A folder normally holds one file; if it holds several, they all go in its bundle, sorted by name (the first
// is the bundle's main asset). Files lying directly in the tables folder belong to no bundle and are skipped.
// A bundle is a zip archive whose entries are its assets, as the engine stand-in reads it (a text table
// "name.txt", a ScriptableObject "name.asset.json" with "$type", images and sounds as they are).
//
//   GET /bc/android/assetbundles/masterlist.json -> {"<relPath>": {"url": "<relPath>", "version": N}, ...}
//   GET /bc/android/assetbundles/<relPath>[?...] -> the bundle's bytes, or 404
// The version is taken from the bundle's bytes, so a changed file gets a new version. No folder (or an empty
// one) gives an empty master list.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace HsdServer
{
    public class Bundles
    {
        public const string UrlBase = "/bc/android/assetbundles/";
        readonly Dictionary<string, byte[]> bundles = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        readonly byte[] masterList;

        public Bundles(string folder)
        {
            var list = new JsonObject();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                var root = Path.GetFullPath(folder);
                var groups = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
                    .Where(rel => rel.Contains('/'))
                    .GroupBy(rel => rel.Substring(0, rel.LastIndexOf('/')))
                    .OrderBy(g => g.Key, StringComparer.Ordinal);
                foreach (var g in groups)
                {
                    var data = Zip(root, g.OrderBy(f => f, StringComparer.Ordinal).ToList());
                    bundles[g.Key] = data;
                    list[g.Key] = new JsonObject { ["url"] = g.Key, ["version"] = Version(data) };
                }
            }
            masterList = System.Text.Encoding.UTF8.GetBytes(list.ToJsonString());
        }

        public int Count { get { return bundles.Count; } }

        public Reply Serve(Request req)
        {
            var rel = req.Path.Substring(UrlBase.Length);
            if (rel == "masterlist.json") return Reply.Json(200, System.Text.Encoding.UTF8.GetString(masterList));
            byte[] data;
            if (bundles.TryGetValue(rel, out data)) return Reply.Bytes(data);
            return Reply.Json(404, "{\"error\":\"not_found\"}");
        }

        // The entries are stored with a fixed time, so the same files always give the same bytes (and version).
        static byte[] Zip(string root, List<string> files)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var rel in files)
                {
                    var e = zip.CreateEntry(rel.Substring(rel.LastIndexOf('/') + 1), CompressionLevel.Optimal);
                    e.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (var s = e.Open())
                    {
                        var bytes = File.ReadAllBytes(Path.Combine(root, rel));
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            return ms.ToArray();
        }

        static int Version(byte[] data)
        {
            var h = SHA256.HashData(data);
            return (BitConverter.ToInt32(h, 0) & 0x7fffffff) % 1000000000 + 1;
        }
    }
}
