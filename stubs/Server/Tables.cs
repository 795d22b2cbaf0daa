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

        /// The value in column `column` (named in the header line) of the line whose `key` column is `id`, in the
        /// comma-separated table whose file name starts with `name` (e.g. the equip_master price of an item).
        public string CsvValue(string name, string key, string id, string column)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return null;
            var file = Directory.GetFiles(folder, name + "*.txt", SearchOption.AllDirectories).OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            int k = -1, c = -1;
            foreach (var raw in File.ReadLines(file))
            {
                var cells = SplitCsv(raw);
                if (k < 0) { k = cells.IndexOf(key); c = cells.IndexOf(column); if (k < 0 || c < 0) return null; continue; }
                if (cells.Count > Math.Max(k, c) && cells[k] == id) return cells[c];
            }
            return null;
        }

        static List<string> SplitCsv(string line)
        {
            var cells = new List<string>();
            var cur = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { cur.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else cur.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { cells.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(ch);
            }
            cells.Add(cur.ToString());
            return cells;
        }

        /// The line whose cell `col` is `id`, or null.
        public List<string> Find(string name, int col, string id)
        {
            return Lines(name).FirstOrDefault(l => l.Count > col && l[col] == id);
        }
    }
}
