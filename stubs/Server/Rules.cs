// Stand-in for the game server's exchange rules (Honeycomb /v1/objects/exchange.json): each rule the client
// sends ({"rule_id": ..., "bc": {...}}) is applied plainly to the user's objects. Every answer is
//   {"rule_id", "create_models": [...], "update_models": [...], "delete_models": [{"obj_id","table"}],
//    "info": {"ri": ...}}
// with the three lists always present. A rule that cannot be done (too few stones, no such entry...) changes
// nothing and answers status 200 with the reason in info.ri (e.g. "payment_failed"), as the client checks it;
// the stock is in update_models of every answer, so the client can always read it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace HsdServer
{
    public class Rules
    {
        readonly Store store;
        readonly JsonObject start;
        readonly Tables tables;
        readonly List<JsonObject> created = new List<JsonObject>();
        readonly List<JsonObject> updated = new List<JsonObject>();
        readonly List<JsonObject> deleted = new List<JsonObject>();
        readonly JsonObject info = new JsonObject();
        JsonObject bc;

        public Rules(JsonObject state, JsonObject start, Tables tables)
        {
            store = new Store(state);
            this.start = start;
            this.tables = tables;
        }

        JsonObject Root { get { return store.One(Store.RootUser); } }
        JsonObject Stock { get { return store.One(Store.Stock); } }
        static long Now { get { return Honeycomb.Now; } }

        /// The answer to one exchange, or null for a rule this server does not know.
        public JsonObject Apply(JsonObject body)
        {
            string rule = body["rule_id"]?.ToString() ?? "";
            bc = body["bc"] as JsonObject ?? new JsonObject();
            info["ri"] = "ok";
            bool known = true;
            if (rule == "C001") CreateUser();
            else if (rule == "V") info["ri"] = Now;
            else if (rule == "DUMMY") info["ri"] = "dummy";
            else if (rule == "X1") CreateListed(body["creates"] as JsonArray);
            else if (Root == null || Stock == null) info["ri"] = "user_not_created";
            else known = UserRule(rule);
            if (!known) return null;
            if (Stock != null) Touch(Stock);

            var gone = new HashSet<JsonObject>(deleted);
            var made = new HashSet<JsonObject>(created);
            return new JsonObject
            {
                ["rule_id"] = rule,
                ["create_models"] = new JsonArray(created.Where(o => !gone.Contains(o)).Select(o => o.DeepClone()).ToArray()),
                ["update_models"] = new JsonArray(updated.Distinct().Where(o => !gone.Contains(o) && !made.Contains(o)).Select(o => o.DeepClone()).ToArray()),
                ["delete_models"] = new JsonArray(deleted.Select(o => (JsonNode)new JsonObject { ["obj_id"] = o["obj_id"]?.DeepClone(), ["table"] = o["table"]?.DeepClone() }).ToArray()),
                ["info"] = info,
            };
        }

        bool UserRule(string rule)
        {
            switch (rule)
            {
                case "LOGIN_BONUS": LoginBonus(); break;
                case "REFRESH_CHARAS": RefreshCharas(); break;
                case "D001": EnterDungeon(); break;
                case "D002": DungeonResult(); break;
                case "S001": Sell(); break;
                case "S002": Gousei(); break;
                case "EXITEM": ExchangeItem(); break;
                case "EXCHAR": ExchangeChara(); break;
                case "UPDATE_USER_STATE": UpdateUserState(); break;
                case "FAV": Fav(); break;
                case "UPDATE_CURRENCY": Stock["last_currency_code"] = Str(bc["cc"]); break;
                case "USE_CONSUMABLE": UseConsumable(); break;
                case "EXRECOVER": Recover(() => Store.SpendStones(Stock, 100), "not_enough_stone"); break;
                case "USE_NORMAL_ITEM": Recover(UseLimitedItem, "not_enough_item"); break;
                case "USE_MOVIE": Recover(() => { Store.Spend(Stock, "movie_ad_count", Math.Min(1, Store.Num(Stock, "movie_ad_count"))); return true; }, null); break;
                case "USE_FREE": Recover(() => Store.Spend(Stock, "free_potion_remain", 1), "no_free_potion"); break;
                case "UNLOCK_DUNGEON": Progress("dungeons")[Str(bc["did"])] = Now; Touch(Root); break;
                case "UNLOCK_SHUREN": UnlockShuren(); break;
                case "ReplayShuren": ReplayShuren(); break;
                case "ExchangeTactics": ExchangeTactics(); break;
                case "FinishTactics": FinishTactics(); break;
                case "ADD_FLAG": AddFlag(Str(bc["fid"])); break;
                case "ADD_FLAG_TUT_G": AddFlag("TutorialGousei"); break;
                case "ProcessReview": Review(); break;
                case "DEBUG_FULL_STONE": Stock["free_mahouseki"] = 99999; Store.Total(Stock); break;
                case "DEBUG_FULL_TICKET": Stock["ticket_bill"] = 9999; break;
                case "DEBUG_FULL_KEY": Stock["keys"] = 99; break;
                case "DEBUG_FULL_GOLD": Stock["gold"] = 9999999; break;
                case "DEBUG_CREATE_EQUIP":
                    created.Add(store.Add(Store.Equip, Equip(new JsonObject { ["item_id"] = Int(bc["itemid"]), ["values"] = bc["values"]?.DeepClone(), ["attrs"] = bc["attrs"]?.DeepClone(), ["pasvs"] = bc["pasvs"]?.DeepClone() })));
                    break;
                case "DEBUG_STAGE_CLEAR": ClearStage(Str(bc["sid"]), 0, null); break;
                case "DEBUG_CITEM_AMOUNT": SetArray(Stock, "consumables", (int)Int(bc["ciid"]), Int(bc["amount"])); break;
                case "DEBUG_REWIND_LOGIN": Root["last_login_day"] = ""; Touch(Root); break;
                case "DEBUG_RESET_SHUREN": Progress("shuren").Clear(); Touch(Root); break;
                default: return false;
            }
            return true;
        }

        // C001 {"username"}: the user's starting objects from start.json; create_models lists every object of the
        // user (root user, stock, equipment, characters, items) so UserNameEntryScene.ParseInitialJson reads them.
        void CreateUser()
        {
            var name = bc["username"]?.ToString();
            if (Root == null)
            {
                var root = store.Add(Store.RootUser, (JsonObject)start["user"].DeepClone());
                root["user_name"] = name ?? "";
                var stock = store.Add(Store.Stock, (JsonObject)start["stock"].DeepClone());
                Store.Total(stock);
                var equips = ((JsonArray)start["equips"]).Select(e => store.Add(Store.Equip, Equip((JsonObject)e.DeepClone()))).ToList();
                foreach (var c in (JsonArray)start["charas"])
                {
                    var ch = (JsonObject)c.DeepClone();
                    ch["equips"] = new JsonArray(((ch["equips"] as JsonArray) ?? new JsonArray())
                        .Select(i => (JsonNode)(i != null && Int(i) >= 0 && Int(i) < equips.Count ? equips[(int)Int(i)]["obj_id"].ToString() : "")).ToArray());
                    var chara = store.Add(Store.Chara, Chara(ch));
                    if (string.IsNullOrEmpty(root["last_char_id"]?.ToString())) root["last_char_id"] = chara["obj_id"].ToString();
                }
                foreach (var it in (JsonArray)start["items"]) store.Add(Store.Item, (JsonObject)it.DeepClone());
                foreach (var m in (JsonArray)start["messages"])
                    Messages.Add(store.State, m["title"]?.ToString(), m["body"]?.ToString(), m["presents"]?.DeepClone() as JsonObject);
            }
            else if (!string.IsNullOrEmpty(name)) Root["user_name"] = name;
            foreach (var t in new[] { Store.RootUser, Store.Stock, Store.Equip, Store.Chara, Store.Item }) created.AddRange(store.All(t));
        }

        // X1 {"creates": [{"table": T, ...fields}]}: creates the objects listed (the client's own test call).
        void CreateListed(JsonArray creates)
        {
            if (creates == null) return;
            foreach (var c in creates.OfType<JsonObject>())
            {
                var fields = (JsonObject)c.DeepClone();
                created.Add(store.Add(Store.TableName(fields["table"]?.ToString()) ?? "Item", fields));
            }
        }

        static JsonObject Equip(JsonObject e)
        {
            e["bc_user_equip"] = 1;
            if (!(e["values"] is JsonArray)) e["values"] = new JsonArray(0, 0);
            if (!(e["attrs"] is JsonArray)) e["attrs"] = new JsonArray();
            if (!(e["pasvs"] is JsonArray)) e["pasvs"] = new JsonArray();
            if (e["grade"] == null) e["grade"] = 1;
            if (e["fav"] == null) e["fav"] = false;
            return e;
        }

        static JsonObject Chara(JsonObject c)
        {
            if (c["level"] == null) c["level"] = 1;
            if (c["exp"] == null) c["exp"] = 0;
            if (c["hp"] == null) c["hp"] = 100;
            c["hp_updated_at"] = Now;
            var eq = c["equips"] as JsonArray ?? new JsonArray();
            while (eq.Count < 3) eq.Add("");
            c["equips"] = eq;
            return c;
        }

        // LOGIN_BONUS: counts the day's login; no bonus event is known here, so info.login_bonus is empty.
        void LoginBonus()
        {
            var today = DateTime.UtcNow.ToString("yyyyMMdd");
            if (Root["last_login_day"]?.ToString() != today)
            {
                Root["last_login_day"] = today;
                Root["login_days"] = Store.Num(Root, "login_days") + 1;
            }
            info["login_bonus"] = new JsonArray();
            Touch(Root);
        }

        // REFRESH_CHARAS {"changes": [[chara_obj_id, hp_percent], ...]}: info.charas = every character.
        void RefreshCharas()
        {
            foreach (var ch in (bc["changes"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
            {
                var c = CharaById(Str(ch.Count > 0 ? ch[0] : null));
                if (c == null || ch.Count < 2) continue;
                c["hp"] = Math.Max(0, Math.Min(100, Store.Dbl(ch[1])));
                c["hp_updated_at"] = Now;
            }
            var all = store.All(Store.Chara);
            info["charas"] = new JsonArray(all.Select(c => c.DeepClone()).ToArray());
            updated.AddRange(all);
        }

        // D001 {"sid", "cid", "items": [consumable indexes used as boosts]}: a reservation object
        // {"sid", "cid", "reserved_info": {}} (no drops are rolled ahead here); info.ri = the server time as a
        // string, or "can_not_enter_dungeon" for a character the user does not have.
        void EnterDungeon()
        {
            var chara = CharaById(Str(bc["cid"]));
            if (chara == null) { info["ri"] = "can_not_enter_dungeon"; return; }
            foreach (var i in bc["items"] as JsonArray ?? new JsonArray())
            {
                int idx = (int)Int(i);
                var arr = Stock["consumables"] as JsonArray;
                if (arr != null && idx >= 0 && idx < arr.Count && Store.Dbl(arr[idx]) > 0) arr[idx] = (long)Store.Dbl(arr[idx]) - 1;
            }
            foreach (var old in store.All(Store.Dungeon)) { store.Remove(old); deleted.Add(old); }
            created.Add(store.Add(Store.Dungeon, new JsonObject
            {
                ["sid"] = Int(bc["sid"]),
                ["cid"] = chara["obj_id"].ToString(),
                ["items"] = bc["items"]?.DeepClone() ?? new JsonArray(),
                ["reserved_info"] = new JsonObject(),
            }));
            updated.Add(chara);
            info["ri"] = Now.ToString();
        }

        // D002 {"cleared": [floor ids], "found": [box indexes], "progress": [sid], "chp", "protect", "allcleared",
        // "score", "cleared_quest_no": [...], "counter": {"mbc": [[monster, count]...]}}: equipment for each found
        // box the reservation holds (create_models, with info.ri = their box indexes in the same order), the
        // reserved gold and exp of the cleared floors, the character's HP, the stage's clear in the root user's
        // progress, and the reservation deleted.
        void DungeonResult()
        {
            var res = store.One(Store.Dungeon);
            var reserved = res?["reserved_info"] as JsonObject ?? new JsonObject();
            var cleared = new HashSet<string>((bc["cleared"] as JsonArray ?? new JsonArray()).Select(Str));
            long gold = 0, exp = 0;
            foreach (var floor in reserved)
            {
                if (!cleared.Contains(floor.Key)) continue;
                gold += Store.Num(floor.Value?["floor"] as JsonObject, "gold");
                exp += Store.Num(floor.Value?["floor"] as JsonObject, "exp");
            }
            var ri = new JsonArray();
            foreach (var f in bc["found"] as JsonArray ?? new JsonArray())
            {
                long idx = Int(f);
                var box = reserved.Select(kv => kv.Value?["fixed"] as JsonArray).Where(a => a != null)
                    .SelectMany(a => a.OfType<JsonObject>()).FirstOrDefault(b => Store.Num(b, "bindex") == idx);
                if (box == null) continue;
                gold += Store.Num(box, "gold");
                if (Store.Num(box, "item_id") <= 0) continue;
                var attrs = new JsonArray((box["attr"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                    .Select(a => (JsonNode)new JsonArray(Store.Num(a, "attr_id"), Store.Num(a, "lv"), Store.Num(a, "exp"))).ToArray());
                created.Add(store.Add(Store.Equip, Equip(new JsonObject
                {
                    ["item_id"] = Store.Num(box, "item_id"),
                    ["attrs"] = attrs,
                    ["pasvs"] = box["skill"]?.DeepClone() ?? new JsonArray(),
                    ["grade"] = Store.Num(box, "box_type"),
                })));
                ri.Add(idx);
            }
            info["ri"] = ri;
            Stock["gold"] = Store.Num(Stock, "gold") + gold;
            if (Int(bc["protect"]) == 1) Store.Spend(Stock, "free_reserve_remain", Math.Min(1, Store.Num(Stock, "free_reserve_remain")));
            var chara = CharaById(res?["cid"]?.ToString()) ?? CharaById(Root["last_char_id"]?.ToString());
            if (chara != null)
            {
                chara["exp"] = Store.Num(chara, "exp") + exp;
                chara["hp"] = Math.Max(0, Math.Min(100, Store.Dbl(bc["chp"])));
                chara["hp_updated_at"] = Now;
                updated.Add(chara);
            }
            var sid = Str((bc["progress"] as JsonArray)?.FirstOrDefault()) ?? Str(res?["sid"]);
            if (Int(bc["allcleared"]) == 1 && !string.IsNullOrEmpty(sid)) ClearStage(sid, Int(bc["score"]), bc["cleared_quest_no"] as JsonArray);
            var mbc = bc["counter"]?["mbc"] as JsonArray;
            if (mbc != null && mbc.Count > 0 && !string.IsNullOrEmpty(sid))
            {
                var counts = Obj(Obj(Root, "beat_counts"), sid);
                foreach (var pair in mbc.OfType<JsonArray>().Where(a => a.Count >= 2))
                    counts[Str(pair[0])] = Store.Num(counts, Str(pair[0])) + Int(pair[1]);
            }
            if (res != null) { store.Remove(res); deleted.Add(res); }
            Touch(Root);
        }

        void ClearStage(string sid, long score, JsonArray quests)
        {
            var st = Obj(Progress("stages"), sid);
            st["clear"] = Store.Num(st, "clear") + 1;
            st["score"] = Math.Max(Store.Num(st, "score"), score);
            var q = st["quests"] as JsonArray ?? new JsonArray();
            foreach (var n in quests ?? new JsonArray())
                if (!q.Any(x => Str(x) == Str(n))) q.Add(n?.DeepClone());
            st["quests"] = q;
            Touch(Root);
        }

        // S001 {"targets": [equip ids]}: sells them for the item's equip_master "price" (else item_id / 100);
        // info.ri "equipped" when one is worn, "not_found" when one is missing.
        void Sell()
        {
            var targets = (bc["targets"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
            var equips = targets.Select(store.ById).ToList();
            if (equips.Any(e => e == null || e["bc_user_equip"] == null)) { info["ri"] = "not_found"; return; }
            if (targets.Any(Worn)) { info["ri"] = "equipped"; return; }
            long gold = 0;
            foreach (var e in equips)
            {
                long price;
                if (!long.TryParse(tables.CsvValue("equip_master", "item_id", Str(e["item_id"]), "price"), out price)) price = Store.Num(e, "item_id") / 100;
                gold += price;
                store.Remove(e);
                deleted.Add(e);
            }
            Stock["gold"] = Store.Num(Stock, "gold") + gold;
            info["gold"] = gold;
        }

        // S002 {"dst": equip id, "src": [equip ids]}: the sources are used up; info.result = 0 (a plain success:
        // the client works out the growth itself).
        void Gousei()
        {
            var dst = store.ById(Str(bc["dst"]));
            var src = (bc["src"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
            if (dst == null || src.Any(s => store.ById(s) == null || s == Str(bc["dst"]))) { info["ri"] = "not_found"; info["result"] = 0; return; }
            if (src.Any(Worn)) { info["ri"] = "equipped"; info["result"] = 0; return; }
            foreach (var s in src) { var e = store.ById(s); store.Remove(e); deleted.Add(e); }
            updated.Add(dst);
            info["result"] = 0;
        }

        // The price of a shop entry: its line in the shop_entries table when the tables have it (id, name, cost,
        // medals...), else start.json "shop". Null when neither knows it.
        JsonObject ShopEntry(string id)
        {
            var entry = (start["shop"]?[id] as JsonObject)?.DeepClone() as JsonObject;
            var line = tables.Find("shop_entries", 0, id);
            if (line != null)
            {
                entry = entry ?? new JsonObject();
                long cost;
                if (line.Count > 2 && long.TryParse(line[2], out cost)) entry["cost"] = cost;
                if (id.StartsWith("chara_")) entry["medals"] = new JsonArray(line.Skip(3).Select(c => { long m; return (JsonNode)(long.TryParse(c, out m) ? m : 0); }).ToArray());
            }
            return entry;
        }

        // EXITEM {"exchange": shop id}: item_a (bought with money) is never paid; item_e costs tickets
        // ("ticket_bill"), the others mana stones. The entry's "gives" go to the stock; past its "max", info.ri is
        // its "full" code ("max_storage", "max_recover", "max_reserve"). Too little to pay: "payment_failed".
        void ExchangeItem()
        {
            var id = Str(bc["exchange"]) ?? "";
            if (id.StartsWith("item_a")) { info["ri"] = "payment_failed"; return; }
            var entry = ShopEntry(id);
            if (entry == null) { info["ri"] = "entry_not_found"; return; }
            var gives = entry["gives"] as JsonObject;
            var max = entry["max"] as JsonObject;
            if (gives != null && max != null && gives.Any(g => max[g.Key] != null && Store.Num(Stock, g.Key) + Store.Num(gives, g.Key) > Store.Num(max, g.Key)))
            {
                info["ri"] = entry["full"]?.ToString() ?? "max_storage";
                return;
            }
            if (!Store.Spend(Stock, id.StartsWith("item_e") ? "ticket_bill" : "mahouseki", Store.Num(entry, "cost"))) { info["ri"] = "payment_failed"; return; }
            Store.Give(Stock, gives);
            var bought = Obj(Stock, "shop_bought");
            bought[id] = Store.Num(bought, id) + 1;
        }

        // EXCHAR {"exchange": "chara_NNN", "method": "stone" | "items"}: the character NNN joins with the
        // start.json "join_equips", paid with the entry's cost in mana stones or its medals ("specials").
        void ExchangeChara()
        {
            var id = Str(bc["exchange"]) ?? "";
            int charaId;
            var entry = ShopEntry(id);
            if (entry == null || !id.StartsWith("chara_") || !int.TryParse(id.Substring(6), out charaId)) { info["ri"] = "entry_not_found"; return; }
            if (store.All(Store.Chara).Any(c => Store.Num(c, "chara_id") == charaId)) { info["ri"] = "already_joined"; return; }
            if (Str(bc["method"]) == "items")
            {
                var medals = entry["medals"] as JsonArray ?? new JsonArray();
                var have = Stock["specials"] as JsonArray ?? new JsonArray();
                for (int i = 0; i < medals.Count; i++)
                    if (Int(medals[i]) > 0 && (i >= have.Count || Int(have[i]) < Int(medals[i]))) { info["ri"] = "payment_failed"; return; }
                for (int i = 0; i < medals.Count; i++)
                    if (Int(medals[i]) > 0) have[i] = Int(have[i]) - Int(medals[i]);
            }
            else if (!Store.SpendStones(Stock, Store.Num(entry, "cost"))) { info["ri"] = "payment_failed"; return; }
            var equips = ((JsonArray)start["join_equips"]).Select(e => store.Add(Store.Equip, Equip((JsonObject)e.DeepClone()))).ToList();
            created.AddRange(equips);
            created.Add(store.Add(Store.Chara, Chara(new JsonObject
            {
                ["chara_id"] = charaId,
                ["equips"] = new JsonArray(equips.Take(3).Select(e => (JsonNode)e["obj_id"].ToString()).ToArray()),
            })));
        }

        // UPDATE_USER_STATE {"mode": "change_equip", "equips": [[chara id, weapon, shield, accessory]]} or
        // {"mode": "change_char", "char_id": chara id}.
        void UpdateUserState()
        {
            var mode = Str(bc["mode"]);
            if (mode == "change_char")
            {
                var c = CharaById(Str(bc["char_id"]));
                if (c == null) { info["ri"] = "chara_not_found"; return; }
                Root["last_char_id"] = c["obj_id"].ToString();
                Touch(Root);
                return;
            }
            // The client sends "equips": [[chara id, weapon, shield, accessory]] (one list per character).
            var all = bc["equips"] as JsonArray ?? new JsonArray();
            var lists = all.Count > 0 && all[0] is JsonArray ? all.OfType<JsonArray>().ToList() : new List<JsonArray> { all };
            foreach (var l in lists)
            {
                var list = l.Select(Str).ToList();
                var chara = CharaById(list.FirstOrDefault());
                if (chara == null) { info["ri"] = "chara_not_found"; return; }
                var eq = list.Skip(1).Take(3).ToList();
                if (eq.Any(e => !string.IsNullOrEmpty(e) && store.ById(e)?["bc_user_equip"] == null)) { info["ri"] = "invalid_equip"; return; }
                chara["equips"] = new JsonArray(eq.Select(e => (JsonNode)(e ?? "")).ToArray());
                updated.Add(chara);
            }
        }

        // FAV {"fav": [equip ids], "unfav": [equip ids]}
        void Fav()
        {
            foreach (var pair in new[] { Tuple.Create("fav", true), Tuple.Create("unfav", false) })
                foreach (var id in (bc[pair.Item1] as JsonArray ?? new JsonArray()).Select(Str))
                {
                    var e = store.ById(id);
                    if (e?["bc_user_equip"] == null) continue;
                    e["fav"] = pair.Item2;
                    updated.Add(e);
                }
        }

        // USE_CONSUMABLE {"cidx", "target"}: one of the stock's consumables[cidx], then full HP.
        void UseConsumable()
        {
            int idx = (int)Int(bc["cidx"]);
            Recover(() =>
            {
                var arr = Stock["consumables"] as JsonArray;
                if (arr == null || idx < 0 || idx >= arr.Count || Int(arr[idx]) <= 0) return false;
                arr[idx] = Int(arr[idx]) - 1;
                return true;
            }, "not_enough_item");
        }

        // USE_NORMAL_ITEM {"source": item obj id or basic_item id}: one of that item is used up.
        bool UseLimitedItem()
        {
            var src = Str(bc["source"]);
            var item = store.ById(src) ?? store.All(Store.Item).FirstOrDefault(i => Str(i["basic_item"]) == src);
            if (item == null || item["basic_item"] == null || Store.Num(item, "amount") <= 0) return false;
            item["amount"] = Store.Num(item, "amount") - 1;
            if (Store.Num(item, "amount") == 0) { store.Remove(item); deleted.Add(item); }
            else updated.Add(item);
            return true;
        }

        // The recover rules: pay, then the target character (else the current one) is at full HP.
        void Recover(Func<bool> pay, string failure)
        {
            var chara = CharaById(Str(bc["target"])) ?? CharaById(Root["last_char_id"]?.ToString());
            if (chara == null) { info["ri"] = "chara_not_found"; return; }
            if (!pay()) { info["ri"] = failure; return; }
            chara["hp"] = 100;
            chara["hp_updated_at"] = Now;
            updated.Add(chara);
        }

        // UNLOCK_SHUREN {"did"}: one key ("keys") opens the training dungeon.
        void UnlockShuren()
        {
            if (!Store.Spend(Stock, "keys", 1)) { info["ri"] = "not enough keys"; return; }
            Progress("shuren")[Str(bc["did"])] = 1;
            Touch(Root);
        }

        // ReplayShuren: 300 mana stones reset the training dungeons and give 10 keys (the client's offer).
        void ReplayShuren()
        {
            if (!Store.SpendStones(Stock, 300)) { info["ri"] = "not_enough_stone"; return; }
            Stock["keys"] = Store.Num(Stock, "keys") + 10;
            Progress("shuren").Clear();
            Touch(Root);
        }

        // ExchangeTactics {"exchange": tactics id}: starts a caravan development, priced by the develop_caravan
        // table (id, cost coin, caravan level, minutes at columns 1, 4, 5, 6) or start.json "tactics".
        void ExchangeTactics()
        {
            var id = Str(bc["exchange"]) ?? "";
            long cost, level, minutes;
            var line = tables.Find("develop_caravan", 1, id);
            var fallback = start["tactics"]?[id] as JsonObject;
            if (line != null && line.Count > 6)
            {
                long.TryParse(line[4], out cost);
                long.TryParse(line[5], out level);
                long.TryParse(line[6], out minutes);
            }
            else if (fallback != null)
            {
                cost = Store.Num(fallback, "cost");
                level = Store.Num(fallback, "level");
                minutes = Store.Num(fallback, "minutes");
            }
            else { info["ri"] = "entry_not_found"; return; }
            if (Store.Num(Stock, "tactics_develop_finish") >= 0) { info["ri"] = "caravan_in_develop"; return; }
            if (Store.Num(Root, "caravan_level") < level) { info["ri"] = "not_enough_level"; return; }
            if (!Store.Spend(Stock, "gold", cost)) { info["ri"] = "not_enough_coin"; return; }
            Stock["in_develop_tactics_name"] = id;
            Stock["tactics_develop_finish"] = Now + minutes * 60;
        }

        // FinishTactics {"force"}: ends the development; before its time only with force, paying one mana stone per
        // minute left (the client's price). info.devid, info.consumed.
        void FinishTactics()
        {
            long finish = Store.Num(Stock, "tactics_develop_finish");
            var id = Stock["in_develop_tactics_name"]?.ToString() ?? "";
            if (finish < 0 || id.Length == 0) { info["ri"] = "developing"; return; }
            long left = finish - Now, stones = 0;
            if (left > 0)
            {
                if (!Store.Bool(bc["force"])) { info["ri"] = "developing"; return; }
                stones = (left + 59) / 60;
                if (!Store.SpendStones(Stock, stones)) { info["ri"] = "not_enough_stone"; return; }
            }
            Obj(Stock, "tactics")[id] = 1;
            Stock["in_develop_tactics_name"] = "";
            Stock["tactics_develop_finish"] = -1;
            info["devid"] = id;
            info["consumed"] = stones;
        }

        void AddFlag(string flag)
        {
            var flags = Root["flags"] as JsonArray ?? new JsonArray();
            if (!string.IsNullOrEmpty(flag) && !flags.Any(f => Str(f) == flag)) flags.Add(flag);
            Root["flags"] = flags;
            Touch(Root);
        }

        // ProcessReview: once, a message with 100 mana stones (the client then reads its messages).
        void Review()
        {
            if (Store.Num(Root, "reviewed") != 0) { info["ri"] = "already_reviewed"; return; }
            Root["reviewed"] = 1;
            Messages.Add(store.State, "レビューのお礼", "((運営より))レビューありがとうございます。お礼のマナストーンです。",
                new JsonObject { ["free_mahouseki"] = 100 });
            Touch(Root);
        }

        JsonObject CharaById(string id)
        {
            var c = store.ById(id);
            return c?["chara_id"] != null ? c : null;
        }

        bool Worn(string equipId)
        {
            return store.All(Store.Chara).Any(c => (c["equips"] as JsonArray ?? new JsonArray()).Any(e => Str(e) == equipId));
        }

        JsonObject Progress(string part)
        {
            return Obj(Obj(Root, "progress"), part);
        }

        static JsonObject Obj(JsonObject parent, string key)
        {
            var o = parent[key] as JsonObject;
            if (o == null) { o = new JsonObject(); parent[key] = o; }
            return o;
        }

        static void SetArray(JsonObject o, string key, int idx, long value)
        {
            if (idx < 0) return;
            var arr = o[key] as JsonArray ?? new JsonArray();
            while (arr.Count <= idx) arr.Add(0);
            arr[idx] = value;
            o[key] = arr;
        }

        void Touch(JsonObject o) { if (o != null) updated.Add(o); }

        static string Str(JsonNode n)
        {
            if (n == null) return null;
            var v = n as JsonValue;
            string s;
            return v != null && v.TryGetValue(out s) ? s : n.ToJsonString();
        }

        static long Int(JsonNode n) { return (long)Store.Dbl(n); }
    }
}
