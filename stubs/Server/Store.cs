// Stand-in for the game server (Honeycomb): one user's objects and messages, kept as JSON in the shapes the game's
// reading code (HSDLocalDocuments.Read*, UserNameEntryScene.ParseInitialJson, BCJsonDataExt) reads them.
// Every object carries "obj_id", "table" and "created_at"; the client tells them apart by a key of their own
// ("user_name"/"last_char_id" root user, "mahouseki" stock, "chara_id" character, "bc_user_equip" equipment,
// "basic_item" item, "reserved_info" dungeon reservation), so no object holds another kind's key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace HsdServer
{
    public class Store
    {
        public const string RootUser = "BcRootUser", Stock = "BcUserStock", Chara = "BcUserChara", Equip = "BcUserEquip",
            Item = "Item", Dungeon = "BcUserDungeon";
        static readonly string[] tables = { RootUser, Stock, Chara, Equip, Item, Dungeon };

        public readonly JsonObject State;

        public Store(JsonObject state) { State = state; }

        /// The table the client names ("BcUserStock", "user", "item"...), ignoring case; other names are kept.
        public static string TableName(string name)
        {
            if (name == null) return null;
            var t = tables.FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            if (t != null) return t;
            switch (name.ToLowerInvariant())
            {
                case "user": case "rootuser": return RootUser;
                case "stock": return Stock;
                case "chara": case "bcuserchara": return Chara;
                case "equip": return Equip;
                case "bcuseritem": case "basicitem": return Item;
            }
            return name;
        }

        JsonArray Objects { get { return (JsonArray)State["objects"]; } }

        public List<JsonObject> All(string table)
        {
            return Objects.OfType<JsonObject>().Where(o => o["table"]?.ToString() == table).ToList();
        }

        public JsonObject One(string table) { return All(table).FirstOrDefault(); }

        public JsonObject ById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return Objects.OfType<JsonObject>().FirstOrDefault(o => o["obj_id"]?.ToString() == id);
        }

        /// Adds an object of `table` with the given fields, giving it an id and a creation time.
        public JsonObject Add(string table, JsonObject fields)
        {
            int n = (int)Dbl(State["next_id"]);
            State["next_id"] = n + 1;
            // An equipment id is "<item id>_<created>_<n>": BCEquipEntry reads the item id from it.
            string id = table == Equip ? string.Format("{0}_{1}_{2}", Num(fields, "bc_user_equip"), Honeycomb.Now, n) : Prefix(table) + n;
            var o = new JsonObject { ["obj_id"] = id, ["table"] = table, ["created_at"] = Honeycomb.Now };
            foreach (var kv in fields.ToList())
            {
                fields.Remove(kv.Key);
                if (kv.Key != "obj_id" && kv.Key != "table" && kv.Key != "created_at") o[kv.Key] = kv.Value;
            }
            Objects.Add(o);
            return o;
        }

        public void Remove(JsonObject o) { Objects.Remove(o); }

        static string Prefix(string table)
        {
            switch (table)
            {
                case RootUser: return "ru_";
                case Stock: return "st_";
                case Chara: return "ch_";
                case Equip: return "eq_";
                case Item: return "it_";
                case Dungeon: return "dg_";
            }
            return "ob_";
        }

        public static long Num(JsonObject o, string key) { return (long)Dbl(o?[key]); }

        /// A number (or a string of one) as a double; 0 for anything else.
        public static double Dbl(JsonNode n)
        {
            var v = n as JsonValue;
            if (v == null) return 0;
            var kind = v.GetValueKind();
            string text = kind == System.Text.Json.JsonValueKind.Number ? v.ToJsonString()
                : kind == System.Text.Json.JsonValueKind.String ? v.GetValue<string>() : null;
            double d;
            return text != null && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static bool Bool(JsonNode n)
        {
            return n is JsonValue && n.GetValueKind() == System.Text.Json.JsonValueKind.True;
        }

        /// Spends mana stones, free ones ("mahouseki") first, then paid ones ("money_mahouseki"); false (and nothing
        /// spent) when there are too few.
        public static bool SpendStones(JsonObject stock, long n)
        {
            long free = Num(stock, "mahouseki"), paid = Num(stock, "money_mahouseki");
            if (free + paid < n) return false;
            long fromFree = Math.Min(free, n);
            stock["mahouseki"] = free - fromFree;
            stock["money_mahouseki"] = paid - (n - fromFree);
            return true;
        }

        /// Spends a counted field of the stock (gold, ticket_bill, keys...; "stones" are free then paid mana
        /// stones); false when there is too little.
        public static bool Spend(JsonObject stock, string key, long n)
        {
            if (key == "stones") return SpendStones(stock, n);
            long have = Num(stock, key);
            if (have < n) return false;
            stock[key] = have - n;
            return true;
        }

        /// Adds gifts to the stock: numbers to numbers ("mahouseki" are free stones), arrays element by element
        /// ("consumables", "specials", "crystals").
        public static void Give(JsonObject stock, JsonObject gifts)
        {
            if (gifts == null) return;
            foreach (var kv in gifts)
            {
                var arr = kv.Value as JsonArray;
                if (arr != null)
                {
                    var have = stock[kv.Key] as JsonArray ?? new JsonArray();
                    var next = new JsonArray();
                    for (int i = 0; i < Math.Max(have.Count, arr.Count); i++)
                        next.Add((i < have.Count ? (long)Dbl(have[i]) : 0) + (i < arr.Count ? (long)Dbl(arr[i]) : 0));
                    stock[kv.Key] = next;
                }
                else stock[kv.Key] = Num(stock, kv.Key) + Num(gifts, kv.Key);
            }
        }

        /// True when giving `gifts` would take a field past its `max` (numbers, or arrays element by element).
        public static bool Exceeds(JsonObject stock, JsonObject gifts, JsonObject max)
        {
            if (gifts == null || max == null) return false;
            foreach (var kv in gifts)
            {
                var limit = max[kv.Key];
                if (limit == null) continue;
                var arr = kv.Value as JsonArray;
                if (arr == null) { if (Num(stock, kv.Key) + Num(gifts, kv.Key) > (long)Dbl(limit)) return true; continue; }
                var have = stock[kv.Key] as JsonArray ?? new JsonArray();
                var lim = limit as JsonArray ?? new JsonArray();
                for (int i = 0; i < arr.Count && i < lim.Count; i++)
                    if ((i < have.Count ? (long)Dbl(have[i]) : 0) + (long)Dbl(arr[i]) > (long)Dbl(lim[i])) return true;
            }
            return false;
        }

        /// The stock gifts of a reward code of the tables: "item_NNN" is consumable NNN (0 potion, 1-3 boosts; the
        /// stock's "consumables" index) or, from 100, medal NNN-100 ("specials"); another name is a counted field of
        /// the stock ("gold", "mahouseki", "ticket_bill"...). Null for an empty code.
        public static JsonObject Reward(string code, long amount)
        {
            if (string.IsNullOrEmpty(code)) return null;
            int id;
            if (code.StartsWith("item_", StringComparison.Ordinal) && int.TryParse(code.Substring(5), out id) && id >= 0)
            {
                string key = id >= 100 ? "specials" : "consumables";
                int idx = id >= 100 ? id - 100 : id;
                var arr = new JsonArray();
                for (int i = 0; i < idx; i++) arr.Add(0);
                arr.Add(amount);
                return new JsonObject { [key] = arr };
            }
            return new JsonObject { [code] = amount };
        }
    }

    /// The user's messages (the mailbox), as HCMessagesEntry and MessageItemDataSouce read them: each {"id",
    /// "title" ("title\nitem name\ncontents"), "body" ("((icon,formula,amount))text"), "is_opened", "is_deleted",
    /// "created_at", "updated_at", "started_at", "ended_at" (unix seconds: the list parses created_at as a number),
    /// "presents": {stock gifts, given when the message is opened}}.
    public static class Messages
    {
        public static string Iso(long unix) { return DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"); }

        public static JsonObject Add(JsonObject state, string title, string body, JsonObject presents)
        {
            var list = (JsonArray)state["messages"];
            int n = (int)Store.Dbl(state["next_id"]);
            state["next_id"] = n + 1;
            var now = Honeycomb.Now;
            var m = new JsonObject
            {
                ["id"] = "msg_" + n,
                ["title"] = title ?? "",
                ["body"] = body ?? "",
                ["is_opened"] = false,
                ["is_deleted"] = false,
                ["created_at"] = now,
                ["updated_at"] = now,
                ["started_at"] = now,
                ["ended_at"] = now + 30L * 24 * 3600,
                ["presents"] = presents ?? new JsonObject(),
            };
            list.Add(m);
            return m;
        }

        /// {"messages": [the messages not deleted, newest first]}
        public static JsonObject List(JsonObject state)
        {
            var list = ((JsonArray)state["messages"]).OfType<JsonObject>()
                .Where(m => !Store.Bool(m["is_deleted"])).Reverse().Select(m => m.DeepClone()).ToArray();
            return new JsonObject { ["messages"] = new JsonArray(list) };
        }

        public static JsonObject Act(JsonObject state, string id, string method)
        {
            var m = ((JsonArray)state["messages"]).OfType<JsonObject>()
                .FirstOrDefault(x => x["id"]?.ToString() == id && !Store.Bool(x["is_deleted"]));
            if (m == null) return null;
            var answer = new JsonObject();
            var updates = new JsonArray();
            if (method == "PUT" && !Store.Bool(m["is_opened"]))
            {
                m["is_opened"] = true;
                m["updated_at"] = Honeycomb.Now;
                var stock = new Store(state).One(Store.Stock);
                var gifts = m["presents"] as JsonObject;
                if (stock != null && gifts != null && gifts.Count > 0)
                {
                    Store.Give(stock, gifts);
                    updates.Add(stock.DeepClone());
                }
            }
            else if (method == "DELETE")
            {
                m["is_deleted"] = true;
                m["updated_at"] = Honeycomb.Now;
            }
            answer["message"] = m.DeepClone();
            answer["update_models"] = updates;
            return answer;
        }
    }
}
