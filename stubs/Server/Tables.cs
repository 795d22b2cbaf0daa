// Stand-in for the game server's copy of the master tables: the server reads the prices and times it charges from
// the same table files the download server bundles (so the game and the server agree), when they are there.
// A table here is a ScriptableObject file "<name>.asset.json" ({"$type": "SOTable", "SourceLines":
// [{"SourceCells": [...]}, ...]}), the way the game reads shop_entries and develop_caravan.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace HsdServer
{
    public class Tables
    {
        readonly string folder;

        public Tables(string folder) { this.folder = folder; }

        /// The lines of the table whose file name starts with `name` (e.g. "shop_entries"); empty when absent.
        public List<List<string>> Lines(string name)
        {
            var lines = new List<List<string>>();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return lines;
            var file = Directory.GetFiles(folder, name + "*.asset.json", SearchOption.AllDirectories).OrderBy(f => f).FirstOrDefault();
            if (file == null) return lines;
            try
            {
                var src = JsonNode.Parse(File.ReadAllText(file))?["SourceLines"] as JsonArray;
                if (src == null) return lines;
                foreach (var line in src)
                {
                    var cells = line?["SourceCells"] as JsonArray;
                    if (cells != null) lines.Add(cells.Select(c => c == null ? "" : c.ToString()).ToList());
                }
            }
            catch (Exception e) { Program.Log("cannot read table " + file + ": " + e.Message); }
            return lines;
        }

        /// The line whose cell `col` is `id`, or null.
        public List<string> Find(string name, int col, string id)
        {
            return Lines(name).FirstOrDefault(l => l.Count > col && l[col] == id);
        }
    }
}
