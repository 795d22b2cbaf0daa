// Stand-in for the game server's copy of the master tables: the server reads the prices, times and rewards it
// gives from the same table files the download server bundles (so the game and the server agree), when they are
// there. Two kinds of file, read as the game reads them:
// - a ScriptableObject "<name>.asset.json" ({"$type": "SOTable", "SourceLines": [{"SourceCells": [...]}, ...]}),
//   the way the game reads shop_entries, develop_caravan, lb_all and comsumable_items;
// - a CSV text "<name>.txt" (quoted cells may hold commas and line breaks), the way CSVReader.ParseCSV reads
//   equip_master, quest_master, dungeon_stage_master and char_tables.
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

        string File1(string pattern)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return null;
            return Directory.GetFiles(folder, pattern, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        /// The lines of the SOTable whose file name starts with `name` (e.g. "shop_entries"); empty when absent.
        public List<List<string>> Lines(string name)
        {
            var lines = new List<List<string>>();
            var file = File1(name + "*.asset.json");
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

        /// The rows of the CSV text table whose file name starts with `name` (e.g. "quest_master"), header rows
        /// included; empty when absent.
        public List<List<string>> Csv(string name)
        {
            var file = File1(name + "*.txt");
            return file == null ? new List<List<string>>() : ParseCsv(File.ReadAllText(file));
        }

        /// The value in column `column` (named in the header row) of the row whose `key` column is `id`, in the CSV
        /// table `name` (e.g. the equip_master price of an item).
        public string CsvValue(string name, string key, string id, string column)
        {
            int k = -1, c = -1;
            foreach (var cells in Csv(name))
            {
                if (k < 0) { k = cells.IndexOf(key); c = cells.IndexOf(column); if (k < 0 || c < 0) return null; continue; }
                if (cells.Count > Math.Max(k, c) && cells[k] == id) return cells[c];
            }
            return null;
        }

        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cur = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { cur.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else cur.Append(ch);
                    continue;
                }
                if (ch == '"') { quoted = true; any = true; }
                else if (ch == ',') { row.Add(cur.ToString()); cur.Clear(); any = true; }
                else if (ch == '\r') { }
                else if (ch == '\n')
                {
                    if (any || cur.Length > 0) { row.Add(cur.ToString()); rows.Add(row); }
                    row = new List<string>(); cur.Clear(); any = false;
                }
                else { cur.Append(ch); any = true; }
            }
            if (any || cur.Length > 0) { row.Add(cur.ToString()); rows.Add(row); }
            return rows;
        }

        /// The SOTable line whose cell `col` is `id`, or null.
        public List<string> Find(string name, int col, string id)
        {
            return Lines(name).FirstOrDefault(l => l.Count > col && l[col] == id);
        }

        static string Cell(List<string> row, int i) { return i < row.Count ? row[i] : ""; }

        /// dungeon_stage_master: the dungeon a stage belongs to (a row with an empty dungeon cell goes on the last
        /// dungeon, as DungeonStage.InitInstance reads it), or null.
        public string DungeonOfStage(string sid)
        {
            string did = null;
            foreach (var row in Csv("dungeon_stage_master"))
            {
                if (Cell(row, 3).Length == 0) continue;
                if (Cell(row, 0).Length > 0) did = Cell(row, 0);
                if (Cell(row, 6) == sid) return did;
            }
            return null;
        }

        /// The floors of stage `sid` reserved ahead for a dungeon run, in the shape BCEnterDungeon reads
        /// ({fid: {"floor": {"exp", "gold"}, "fixed": [boxes], "routeData": []}}): stage_floor_master gives each floor
        /// of the stage (fid at 0, stage at 3), its gold (between the minimum at 23 and the maximum at 22: the middle)
        /// and the items its boxes hold (8: "10100,20100", a trailing "B" for the floor's black box); floor_wave_1
        /// its exp (the first variant of each wave, as the client plays it when no waves are reserved).
        public JsonObject ReservedFloors(string sid)
        {
            var res = new JsonObject();
            int bindex = 0;
            foreach (var row in Csv("stage_floor_master"))
            {
                if (Cell(row, 3) != sid) continue;
                int min, max;
                int.TryParse(Cell(row, 23), out min);
                int.TryParse(Cell(row, 22), out max);
                var boxes = new JsonArray();
                int black = 0;
                foreach (var item in Cell(row, 8).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                {
                    bool isBlack = item.EndsWith("B");
                    long id;
                    if (!long.TryParse(isBlack ? item.Substring(0, item.Length - 1) : item, out id)) continue;
                    boxes.Add(new JsonObject
                    {
                        ["box_type"] = isBlack ? 3 : 1, ["bindex"] = ++bindex, ["item_id"] = id, ["gold"] = 0,
                        ["box_seq"] = isBlack ? black++ : 0, ["normal_flag"] = !isBlack, ["boost_flag"] = false,
                        ["attr"] = new JsonArray(), ["skill"] = new JsonArray(),
                    });
                }
                res[Cell(row, 0)] = new JsonObject
                {
                    ["floor"] = new JsonObject { ["exp"] = FloorExp(Cell(row, 0)), ["gold"] = (min + max) / 2 },
                    ["fixed"] = boxes,
                    ["routeData"] = new JsonArray(),
                };
            }
            return res;
        }

        // floor_wave_1: the exp (cell 2) of the first line of each wave ("event_start_N") of the floor "FloorID:NNN".
        long FloorExp(string fid)
        {
            long exp = 0;
            bool inFloor = false;
            var seen = new HashSet<string>();
            foreach (var l in Lines("floor_wave_1"))
            {
                var c0 = Cell(l, 0);
                if (c0.StartsWith("FloorID:")) { int f; inFloor = int.TryParse(c0.Substring(8), out f) && f.ToString() == fid; continue; }
                long e;
                if (inFloor && c0.StartsWith("event_start") && seen.Add(c0) && long.TryParse(Cell(l, 2), out e)) exp += e;
            }
            return exp;
        }

        /// dungeon_stage_master: the keys a training dungeon needs (its first stage's extra flag "name:N",
        /// DungeonStage.GetRequiredShurenKeys), or -1 when the table does not say.
        public int ShurenKeys(string did)
        {
            foreach (var row in Csv("dungeon_stage_master"))
            {
                if (Cell(row, 3).Length == 0 || Cell(row, 0) != did) continue;
                var t = Cell(row, 15).Split(':');
                int n;
                return t.Length > 1 && int.TryParse(t[1], out n) ? n : -1;
            }
            return -1;
        }

        /// quest_master: quest `no` of dungeon `did` as (reward code, amount), or null (QuestMaster.InitInstance:
        /// did, no, ..., amount at 8, reward code at 10; rows whose first cell is not a number are skipped).
        public Tuple<string, long> QuestReward(string did, int no)
        {
            foreach (var row in Csv("quest_master"))
            {
                int d, n;
                if (!int.TryParse(Cell(row, 0), out d) || d.ToString() != did || !int.TryParse(Cell(row, 1), out n) || n != no) continue;
                long amount;
                if (!long.TryParse(Cell(row, 8), out amount)) amount = 1;
                return Tuple.Create(Cell(row, 10), amount);
            }
            return null;
        }

        /// char_tables: the level a character of `charaId` reaches with `totalExp`, as CharactorMaster.GetMaxEntry
        /// counts it (each level's required exp at column 5), or 0 when the table lacks the character.
        public int LevelForExp(long charaId, long totalExp)
        {
            var req = new SortedDictionary<int, long>();
            foreach (var row in Csv("char_tables"))
            {
                int c, lv;
                long r;
                if (int.TryParse(Cell(row, 0), out c) && c == charaId && int.TryParse(Cell(row, 1), out lv) && long.TryParse(Cell(row, 5), out r)) req[lv] = r;
            }
            if (req.Count == 0) return 0;
            long cur = totalExp;
            for (int i = 1; i <= req.Count; i++)
            {
                long need;
                if (!req.TryGetValue(i, out need)) break;
                if (cur < need) return i;
                cur -= need;
            }
            return req.Count;
        }
    }
}
