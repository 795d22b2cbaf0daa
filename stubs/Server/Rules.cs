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
                case "UPDATE_CURRENCY": Root["currency_code"] = Str(bc["cc"]); Touch(Root); break;
                case "USE_CONSUMABLE": UseConsumable(); break;
                case "EXRECOVER": Recover(() => Store.SpendStones(Stock, 100), "not_enough_stone"); break;
                case "USE_NORMAL_ITEM": Recover(UseLimitedItem, "not_enough_item"); break;
                case "USE_MOVIE": Recover(() => { Store.Spend(Stock, "movie_ad_count", Math.Min(1, Store.Num(Stock, "movie_ad_count"))); return true; }, null); break;
                case "USE_FREE": Recover(() => Store.Spend(Stock, "free_recover", 1), "no_free_potion"); break;
                case "UNLOCK_DUNGEON": UnlockDungeon(); break;
                case "UNLOCK_SHUREN": UnlockShuren(); break;
                case "ReplayShuren": ReplayShuren(); break;
                case "ExchangeTactics": ExchangeTactics(); break;
                case "FinishTactics": FinishTactics(); break;
                case "ADD_FLAG": AddFlag(Str(bc["fid"])); break;
                case "ADD_FLAG_TUT_G": AddFlag("TutorialGousei"); break;
                case "ProcessReview": Review(); break;
                case "DEBUG_FULL_STONE": Stock["mahouseki"] = 99999; break;
                case "DEBUG_FULL_TICKET": Stock["ticket_bill"] = 9999; break;
                case "DEBUG_FULL_KEY": Stock["keys"] = 99; break;
                case "DEBUG_FULL_GOLD": Stock["gold"] = 9999999; break;
                case "DEBUG_CREATE_EQUIP":
                    created.Add(store.Add(Store.Equip, Equip(new JsonObject { ["bc_user_equip"] = Int(bc["itemid"]), ["values"] = bc["values"]?.DeepClone(), ["attrs"] = bc["attrs"]?.DeepClone(), ["pasvs"] = bc["pasvs"]?.DeepClone() })));
                    break;
                case "DEBUG_STAGE_CLEAR": ClearStage(Str(bc["sid"]), 3, 0); break;
                case "DEBUG_CITEM_AMOUNT": SetArray(Stock, "consumables", (int)Int(bc["ciid"]), Int(bc["amount"])); break;
                case "DEBUG_REWIND_LOGIN": foreach (var ev in Obj(Root, "login_bonus")) (ev.Value as JsonObject)?.Remove("last_day"); Touch(Root); break;
                case "DEBUG_RESET_SHUREN": Obj(Stock, "shuren_dungeon_states").Clear(); break;
                default: return false;
            }
            return true;
        }

        // C001 {"username"}: the user's starting objects from start.json; create_models lists every object of the
        // user (root user, stock, equipment, characters, items) so UserNameEntryScene.ParseInitialJson (and
        // TitleScene's) read them.
        void CreateUser()
        {
            var name = bc["username"]?.ToString();
            if (Root == null)
            {
                var root = store.Add(Store.RootUser, (JsonObject)start["user"].DeepClone());
                root["user_name"] = name ?? "";
                root["last_char_id"] = "";
                store.Add(Store.Stock, (JsonObject)start["stock"].DeepClone());
                var equips = ((JsonArray)start["equips"]).Select(e => store.Add(Store.Equip, Equip((JsonObject)e.DeepClone()))).ToList();
                foreach (var c in (JsonArray)start["charas"])
                {
                    var ch = (JsonObject)c.DeepClone();
                    ch["equips"] = new JsonArray(((ch["equips"] as JsonArray) ?? new JsonArray())
                        .Select(i => (JsonNode)(i != null && Int(i) >= 0 && Int(i) < equips.Count ? equips[(int)Int(i)]["obj_id"].ToString() : "")).ToArray());
                    var chara = store.Add(Store.Chara, Chara(ch));
                    if (string.IsNullOrEmpty(root["last_char_id"]?.ToString())) root["last_char_id"] = chara["obj_id"].ToString();
                }
                foreach (var it in (JsonArray)start["items"]) AddItem((JsonObject)it.DeepClone());
                foreach (var m in (JsonArray)start["messages"])
                    Messages.Add(store.State, m["title"]?.ToString(), m["body"]?.ToString(), m["presents"]?.DeepClone() as JsonObject);
            }
            else if (!string.IsNullOrEmpty(name)) Root["user_name"] = name;
            foreach (var t in new[] { Store.RootUser, Store.Stock, Store.Equip, Store.Chara, Store.Item }) created.AddRange(store.All(t));
        }

        // A limited item {"basic_item": item id, "expires_in_days": n} (0: none) as the object {"basic_item",
        // "expired_at": unix or 0}: one object per item, as ReadItemInfo reads it.
        JsonObject AddItem(JsonObject it)
        {
            long days = Store.Num(it, "expires_in_days");
            it.Remove("expires_in_days");
            if (it["expired_at"] == null) it["expired_at"] = days > 0 ? Now + days * 86400 : 0;
            return store.Add(Store.Item, it);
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

        // An equipment object as ReadEquipInfo reads it: "bc_user_equip" (the item id), "values" [main, sub],
        // "attrs" [[attr type, level, exp]], "pasvs" [[passive skill id, [params]]] (params are doubles: the client
        // reads them with GetDoubleArray), "box_type", "fav".
        static JsonObject Equip(JsonObject e)
        {
            e["bc_user_equip"] = Int(e["bc_user_equip"]);
            if (!(e["values"] is JsonArray)) e["values"] = new JsonArray(0, 0);
            if (!(e["attrs"] is JsonArray)) e["attrs"] = new JsonArray();
            e["pasvs"] = Skills(e["pasvs"]);
            if (e["box_type"] == null) e["box_type"] = 0;
            if (e["fav"] == null) e["fav"] = false;
            return e;
        }

        // [[id, [params]]] with each param a double written with a decimal point ("2.0"), so the client's
        // GetDoubleArray finds doubles and not ints.
        static JsonArray Skills(JsonNode src)
        {
            var r = new JsonArray();
            foreach (var s in (src as JsonArray ?? new JsonArray()).OfType<JsonArray>())
            {
                if (s.Count < 1) continue;
                var ps = new JsonArray((s.Count > 1 ? s[1] as JsonArray ?? new JsonArray() : new JsonArray())
                    .Select(p => (JsonNode)JsonValue.Create((decimal)Store.Dbl(p) + 0.0m)).ToArray());
                r.Add(new JsonArray(Int(s[0]), ps));
            }
            return r;
        }

        // A character object as ReadCharInfo reads it: "chara_id", "level", "total_exp", "hp_percent",
        // "last_update" (unix), "equips" [weapon, shield, accessory obj ids, "" for none], "beat_counts"
        // [[monster, count]].
        static JsonObject Chara(JsonObject c)
        {
            if (c["level"] == null) c["level"] = 1;
            if (c["total_exp"] == null) c["total_exp"] = 0;
            if (c["hp_percent"] == null) c["hp_percent"] = 100;
            c["last_update"] = Now;
            var eq = c["equips"] as JsonArray ?? new JsonArray();
            while (eq.Count < 3) eq.Add("");
            c["equips"] = eq;
            if (!(c["beat_counts"] is JsonArray)) c["beat_counts"] = new JsonArray();
            return c;
        }

        // LOGIN_BONUS: for each login bonus event of the lb_all table whose period holds today (its second line's
        // first cell is the start, its third line's the end, "yyyy/MM/dd"), the first login of the day counts one
        // more day (after the last day it starts again) and that day's bonus goes to the mailbox as a message
        // (the client says "ログインボーナスをメッセージに送りました"); info.login_bonus = [{"event_id", "count"}] for
        // the events counted now, [] on a second login the same day. The bonus is the consumable whose icon the
        // day's line names (comsumable_items table), times the line's amount.
        void LoginBonus()
        {
            var today = DateTime.UtcNow.AddHours(9 - 4).ToString("yyyyMMdd");   // the day changes at 4:00 JST
            var result = new JsonArray();
            var done = Obj(Root, "login_bonus");
            foreach (var ev in LoginBonusEvents())
            {
                var rec = Obj(done, ev.Item1);
                if (rec["last_day"]?.ToString() == today) continue;
                if (!InPeriod(ev.Item2, ev.Item3, today)) continue;
                var days = ev.Item4;
                if (days.Count == 0) continue;
                long count = Store.Num(rec, "count") % days.Count + 1;
                rec["count"] = count;
                rec["last_day"] = today;
                var day = days[(int)count - 1];
                long amount;
                if (!long.TryParse(Cell(day, 4), out amount) || amount <= 0) amount = 1;
                var item = tables.Lines("comsumable_items").FirstOrDefault(l => l.Count > 1 && l[1] == Cell(day, 2));
                Messages.Add(store.State, "ログインボーナス\n" + Cell(day, 3) + "\n" + count + "日目のログインボーナスです。",
                    "((" + Cell(day, 2) + ",×," + amount + "))" + count + "日目のログインボーナスをお届けします。",
                    item == null ? null : Store.Reward(item[0], amount));
                result.Add(new JsonObject { ["event_id"] = ev.Item1, ["count"] = count });
            }
            info["login_bonus"] = result;
            Touch(Root);
        }

        // The lb_all events as LoginBonusMaster reads them: (id after "LB:", start, end, the day lines).
        List<Tuple<string, string, string, List<List<string>>>> LoginBonusEvents()
        {
            var r = new List<Tuple<string, string, string, List<List<string>>>>();
            string id = null, begin = "", end = "";
            List<List<string>> days = null;
            int state = -1;
            foreach (var line in tables.Lines("lb_all"))
            {
                if (Cell(line, 0).StartsWith("LB:", StringComparison.Ordinal))
                {
                    if (id != null) r.Add(Tuple.Create(id, begin, end, days));
                    id = Cell(line, 0).Substring(3); begin = ""; end = ""; days = new List<List<string>>(); state = 1;
                }
                else if (state < 0) continue;
                if (state == 2) begin = Cell(line, 0);
                if (state == 3) end = Cell(line, 0);
                if (new[] { 1, 2, 3, 5, 6 }.All(i => Cell(line, i).Length > 0)) days.Add(line);
                state++;
            }
            if (id != null) r.Add(Tuple.Create(id, begin, end, days));
            return r;
        }

        static bool InPeriod(string begin, string end, string today)
        {
            string b = begin.Replace("/", ""), e = end.Replace("/", "");
            return (b.Length != 8 || string.CompareOrdinal(b, today) <= 0) && (e.Length != 8 || string.CompareOrdinal(today, e) <= 0);
        }

        static string Cell(List<string> l, int i) { return i < l.Count ? l[i] : ""; }

        // REFRESH_CHARAS {"changes": [[chara_obj_id, hp_percent], ...]}: info.charas = every character.
        void RefreshCharas()
        {
            foreach (var ch in (bc["changes"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
            {
                var c = CharaById(Str(ch.Count > 0 ? ch[0] : null));
                if (c == null || ch.Count < 2) continue;
                c["hp_percent"] = Math.Max(0, Math.Min(100, Store.Dbl(ch[1])));
                c["last_update"] = Now;
            }
            var all = store.All(Store.Chara);
            info["charas"] = new JsonArray(all.Select(c => c.DeepClone()).ToArray());
            updated.AddRange(all);
        }

        // D001 {"sid", "cid", "items": [consumable indexes used as boosts]}: a reservation object
        // {"sid", "cid", "items", "reserved_info": {fid: {"floor": {"exp", "gold"}, "fixed": [boxes], "routeData"}}}
        // (BCEnterDungeon reads it from create_models) with the stage's floors as the tables give them
        // (Tables.ReservedFloors); each boost used is one consumable less and its time in boost_item_time. info.ri = the server time as a string, or "can_not_enter_dungeon" for a
        // character the user does not have or a training dungeon already cleared.
        void EnterDungeon()
        {
            var chara = CharaById(Str(bc["cid"]));
            var did = tables.DungeonOfStage(Str(bc["sid"]));
            if (chara == null || (did != null && Store.Num(Stock["shuren_dungeon_states"] as JsonObject, did) == 2)) { info["ri"] = "can_not_enter_dungeon"; return; }
            foreach (var i in bc["items"] as JsonArray ?? new JsonArray())
            {
                int idx = (int)Int(i);
                var arr = Stock["consumables"] as JsonArray;
                if (arr == null || idx < 0 || idx >= arr.Count || Store.Dbl(arr[idx]) <= 0) continue;
                arr[idx] = (long)Store.Dbl(arr[idx]) - 1;
                SetArray(Stock, "boost_item_time", idx, Now);
            }
            foreach (var old in store.All(Store.Dungeon)) { store.Remove(old); deleted.Add(old); }
            created.Add(store.Add(Store.Dungeon, new JsonObject
            {
                ["sid"] = Int(bc["sid"]),
                ["cid"] = chara["obj_id"].ToString(),
                ["items"] = bc["items"]?.DeepClone() ?? new JsonArray(),
                ["reserved_info"] = tables.ReservedFloors(Str(bc["sid"])),
            }));
            updated.Add(chara);
            info["ri"] = Now.ToString();
        }

        // D002 {"cleared": [floor ids], "found": [box indexes], "progress": [sid], "chp", "protect", "allcleared",
        // "score", "cleared_quest_no": [quest nos achieved], "counter": {"mbc": [[monster, count]...]}}:
        // - equipment for each found box the reservation holds: create_models holds only these, and info.ri their
        //   box indexes in the same order (the client pairs them by position);
        // - the reserved gold of the cleared floors and boxes; the reserved exp to the character, whose level
        //   follows char_tables as the client counts it (CharactorMaster.GetMaxEntry, capped at 40, never lower);
        //   its HP; the kills to its beat_counts and to the root user's quest_beat_counts of the dungeon;
        // - when all cleared: the stage's stars (1, 2 at 100000, 3 at 135000 points, as the client scores) and
        //   score in the root user's progress, the dungeon's clear count, and each quest of cleared_quest_no not
        //   rewarded before gets its quest_master reward in the stock and its mark in dungeon_clear_states;
        //   a training dungeon becomes cleared (2);
        // - the reservation is deleted; the character and the stock are in update_models.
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
                    ["bc_user_equip"] = Store.Num(box, "item_id"),
                    ["attrs"] = attrs,
                    ["pasvs"] = box["skill"]?.DeepClone(),
                    ["box_type"] = Store.Num(box, "box_type"),
                })));
                ri.Add(idx);
            }
            info["ri"] = ri;
            Stock["gold"] = Store.Num(Stock, "gold") + gold;
            if (Int(bc["protect"]) == 1) Store.Spend(Stock, "free_reserve", Math.Min(1, Store.Num(Stock, "free_reserve")));
            var sid = Str((bc["progress"] as JsonArray)?.FirstOrDefault()) ?? Str(res?["sid"]);
            var did = string.IsNullOrEmpty(sid) ? null : tables.DungeonOfStage(sid);
            var mbc = (bc["counter"]?["mbc"] as JsonArray ?? new JsonArray()).OfType<JsonArray>().Where(a => a.Count >= 2).ToList();
            var chara = CharaById(res?["cid"]?.ToString()) ?? CharaById(Root["last_char_id"]?.ToString());
            if (chara != null)
            {
                chara["total_exp"] = Store.Num(chara, "total_exp") + exp;
                int lv = tables.LevelForExp(Store.Num(chara, "chara_id"), Store.Num(chara, "total_exp"));
                chara["level"] = Math.Min(40, Math.Max(Store.Num(chara, "level"), lv));
                chara["hp_percent"] = Math.Max(0, Math.Min(100, Store.Dbl(bc["chp"])));
                chara["last_update"] = Now;
                foreach (var pair in mbc) AddCount(chara, "beat_counts", new[] { Int(pair[0]) }, Int(pair[1]));
                updated.Add(chara);
            }
            if (did != null)
                foreach (var pair in mbc) AddCount(Root, "quest_beat_counts", new[] { Int(did), Int(pair[0]) }, Int(pair[1]));
            if (Int(bc["allcleared"]) == 1 && !string.IsNullOrEmpty(sid))
            {
                long score = Int(bc["score"]);
                ClearStage(sid, 1 + (score >= 100000 ? 1 : 0) + (score >= 135000 ? 1 : 0), score);
                if (did != null) ClearDungeon(did, (bc["cleared_quest_no"] as JsonArray ?? new JsonArray()).Select(n => (int)Int(n)));
            }
            if (res != null) { store.Remove(res); deleted.Add(res); }
            Touch(Root);
        }

        // Adds n to the count of the entry [key..., count] of the list o[list] whose leading cells are `key`.
        static void AddCount(JsonObject o, string list, long[] key, long n)
        {
            var arr = o[list] as JsonArray ?? new JsonArray();
            o[list] = arr;
            var e = arr.OfType<JsonArray>().FirstOrDefault(a => a.Count > key.Length && key.Select((k, i) => Int(a[i]) == k).All(x => x));
            if (e == null)
            {
                e = new JsonArray(key.Select(k => (JsonNode)k).ToArray());
                e.Add(0);
                arr.Add(e);
            }
            e[key.Length] = Int(e[key.Length]) + n;
        }

        // The stage is cleared: progress {"stages": {sid: {"stars"}}, "scores": {sid: best score}} of the root user.
        void ClearStage(string sid, long stars, long score)
        {
            var st = Obj(Progress("stages"), sid);
            st["stars"] = Math.Max(Store.Num(st, "stars"), stars);
            var scores = Progress("scores");
            scores[sid] = Math.Max(Store.Num(scores, sid), score);
            Touch(Root);
        }

        // The dungeon's entry of dungeon_clear_states [{"did", "clear_count", "rewards": [b, b, b]}] counts one
        // more clear; each achieved quest not rewarded before gives its reward (quest_master reward code and
        // amount) to the stock. A training dungeon (one of shuren_dungeon_states) becomes cleared (2).
        void ClearDungeon(string did, IEnumerable<int> questNos)
        {
            var list = Root["dungeon_clear_states"] as JsonArray ?? new JsonArray();
            Root["dungeon_clear_states"] = list;
            var e = list.OfType<JsonObject>().FirstOrDefault(x => Str(x["did"]) == did);
            if (e == null) { e = new JsonObject { ["did"] = Int(did), ["clear_count"] = 0, ["rewards"] = new JsonArray(false, false, false) }; list.Add(e); }
            e["clear_count"] = Store.Num(e, "clear_count") + 1;
            var rewards = e["rewards"] as JsonArray ?? new JsonArray(false, false, false);
            e["rewards"] = rewards;
            var given = new JsonArray();
            foreach (var no in questNos.Distinct())
            {
                if (no < 1 || no > 3) continue;
                while (rewards.Count < no) rewards.Add(false);
                if (Store.Bool(rewards[no - 1])) continue;
                rewards[no - 1] = true;
                var r = tables.QuestReward(did, no);
                if (r != null) Store.Give(Stock, Store.Reward(r.Item1, r.Item2));
                given.Add(no);
            }
            info["quest_rewards"] = given;
            var shuren = Stock["shuren_dungeon_states"] as JsonObject;
            if (shuren != null && shuren[did] != null) shuren[did] = 2;
        }

        // S001 {"targets": [equip ids]}: sells them for the price the client shows (BCEquipEntry.MoneyForSell): the
        // item's equip_master "price" (else item id / 100), 100 a level of each attribute, and the weapon_skill_master
        // "price" of each passive skill; info.gold. info.ri "equipped" when one is worn, "not_found" when one is missing.
        void Sell()
        {
            var targets = (bc["targets"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
            var equips = targets.Select(store.ById).ToList();
            if (equips.Any(e => e == null || e["bc_user_equip"] == null)) { info["ri"] = "not_found"; return; }
            if (targets.Any(Worn)) { info["ri"] = "equipped"; return; }
            long gold = 0;
            foreach (var e in equips)
            {
                gold += SellPrice(e);
                store.Remove(e);
                deleted.Add(e);
            }
            Stock["gold"] = Store.Num(Stock, "gold") + gold;
            info["gold"] = gold;
        }

        long SellPrice(JsonObject e)
        {
            var id = Str(e["bc_user_equip"]);
            long price;
            if (!long.TryParse(tables.CsvValue("equip_master", "item_id", id, "price"), out price)) price = Store.Num(e, "bc_user_equip") / 100;
            foreach (var a in (e["attrs"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
                if (a.Count > 1) price += 100 * Int(a[1]);
            var type = EquipType(id);
            foreach (var p in (e["pasvs"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
            {
                if (p.Count == 0) continue;
                var row = tables.Csv("weapon_skill_master").FirstOrDefault(r => r.Count > 18 && SkillType(r[0]) == type && r[2] == Str(p[0]));
                long skill;
                if (row != null && long.TryParse(row[18], out skill)) price += skill;
            }
            return price;
        }

        // The kind of an equip_master item, from the section it stands in (as ItemsMaster reads it).
        string EquipType(string id)
        {
            string section = "";
            foreach (var row in tables.Csv("equip_master"))
            {
                var first = row.Count > 0 ? row[0].Trim().ToLowerInvariant() : "";
                if (first == "weapons") section = "weapon";
                else if (first == "shields") section = "shield";
                else if (first == "accessories") section = "accessory";
                else if (row.Count > 1 && row[1] == id) return section;
            }
            return "";
        }
        static string SkillType(string cell)
        {
            var t = cell.Trim().ToLowerInvariant();
            return t == "ring" ? "accessory" : t;
        }

        // S002 {"dst": equip id, "src": [equip ids]}: the synthesis as the client works it out
        // (HSDLocalDocuments.Gousei with the plain success this server always answers, info.result = 0): each
        // attribute of a source that the target has too gives the target's attribute its exp (BCGameLogic
        // GetGainedExp of the source's level) and costs its gold (GetRequiredGold); the target levels up while its
        // exp reaches GetRequiredExp(level + 1), to level 30 at most; the sources are used up. info.ri
        // "not_found", "equipped" (a source is worn), "not_enough_coin".
        void Gousei()
        {
            info["result"] = 0;
            var dst = store.ById(Str(bc["dst"]));
            var src = (bc["src"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
            if (dst == null || src.Any(s => store.ById(s) == null || s == Str(bc["dst"]))) { info["ri"] = "not_found"; return; }
            if (src.Any(Worn)) { info["ri"] = "equipped"; return; }
            var attrs = (dst["attrs"] as JsonArray ?? new JsonArray()).OfType<JsonArray>().Where(a => a.Count > 2).ToList();
            var gained = new long[attrs.Count];
            long gold = 0;
            foreach (var s in src)
                foreach (var a in (store.ById(s)["attrs"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
                {
                    if (a.Count < 2 || Int(a[0]) < 0) continue;
                    int i = attrs.FindIndex(t => Int(t[0]) == Int(a[0]));
                    if (i < 0) continue;
                    gained[i] += GainedExp[Level(Int(a[1]))];
                    gold += RequiredGold[Level(Int(a[1]))];
                }
            if (!Store.Spend(Stock, "gold", gold)) { info["ri"] = "not_enough_coin"; return; }
            for (int i = 0; i < attrs.Count; i++)
            {
                if (gained[i] == 0) continue;
                long level = Int(attrs[i][1]), exp = Int(attrs[i][2]) + gained[i];
                while (level + 1 <= 30 && exp >= RequiredExp[level + 1]) { exp -= RequiredExp[level + 1]; level++; }
                attrs[i][1] = level;
                attrs[i][2] = exp;
            }
            foreach (var s in src) { var e = store.ById(s); store.Remove(e); deleted.Add(e); }
            updated.Add(dst);
        }

        // BCGameLogic's tables by attribute level (1..30).
        static int Level(long l) { return (int)Math.Max(0, Math.Min(30, l)); }
        static readonly long[] RequiredExp = { 0, 0, 10, 35, 75, 135, 225, 345, 495, 695, 945, 1445, 2445, 4445, 7445, 11445, 16445,
            22445, 29445, 37445, 46445, 61445, 79445, 100445, 124445, 151445, 181445, 214445, 250445, 289445, 331445 };
        static readonly long[] GainedExp = { 0, 10, 20, 30, 60, 100, 150, 210, 280, 360, 450, 900, 1800, 2700, 3600, 4500, 5400,
            6300, 7200, 8100, 9000, 10000, 20000, 30000, 40000, 50000, 60000, 70000, 80000, 90000, 100000 };
        static readonly long[] RequiredGold = { 0, 10, 14, 21, 42, 70, 105, 147, 196, 252, 315, 450, 900, 1350, 1800, 2250, 2700,
            3150, 3600, 4050, 4500, 5000, 10000, 15000, 20000, 25000, 30000, 35000, 40000, 45000, 50000 };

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
        // ("ticket_bill"), the others mana stones (free first). The entry's "gives" go to the stock; past its
        // "max", info.ri is its "full" code ("max_storage", "max_recover", "max_reserve"). Too little to pay:
        // "payment_failed".
        void ExchangeItem()
        {
            var id = Str(bc["exchange"]) ?? "";
            if (id.StartsWith("item_a")) { info["ri"] = "payment_failed"; return; }
            var entry = ShopEntry(id);
            if (entry == null) { info["ri"] = "entry_not_found"; return; }
            var gives = entry["gives"] as JsonObject;
            if (Store.Exceeds(Stock, gives, entry["max"] as JsonObject))
            {
                info["ri"] = entry["full"]?.ToString() ?? "max_storage";
                return;
            }
            if (!Store.Spend(Stock, id.StartsWith("item_e") ? "ticket_bill" : "stones", Store.Num(entry, "cost"))) { info["ri"] = "payment_failed"; return; }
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

        // USE_NORMAL_ITEM {"source": item obj id (else a basic_item id)}: that limited item is used up (one
        // object is one item; an expired one cannot be used).
        bool UseLimitedItem()
        {
            var src = Str(bc["source"]);
            var item = store.ById(src) ?? store.All(Store.Item).Where(i => Str(i["basic_item"]) == src && !Expired(i))
                .OrderBy(i => Store.Num(i, "expired_at")).FirstOrDefault();
            if (item == null || item["basic_item"] == null || Expired(item)) return false;
            store.Remove(item);
            deleted.Add(item);
            return true;
        }

        static bool Expired(JsonObject item)
        {
            long at = Store.Num(item, "expired_at");
            return at > 0 && at <= Now;
        }

        // The recover rules: pay, then the target character (else the current one) is at full HP.
        void Recover(Func<bool> pay, string failure)
        {
            var chara = CharaById(Str(bc["target"])) ?? CharaById(Root["last_char_id"]?.ToString());
            if (chara == null) { info["ri"] = "chara_not_found"; return; }
            if (!pay()) { info["ri"] = failure; return; }
            chara["hp_percent"] = 100;
            chara["last_update"] = Now;
            updated.Add(chara);
        }

        // UNLOCK_DUNGEON {"did"}: the time-limited dungeon is open from now (stock dungeon_unlocked {did: unix}).
        void UnlockDungeon()
        {
            Obj(Stock, "dungeon_unlocked")[Str(bc["did"])] = Now;
        }

        // UNLOCK_SHUREN {"did"}: the training dungeon's keys (dungeon_stage_master, else one) open it
        // (stock shuren_dungeon_states {did: 1}).
        void UnlockShuren()
        {
            var did = Str(bc["did"]);
            int keys = tables.ShurenKeys(did);
            if (!Store.Spend(Stock, "keys", keys < 0 ? 1 : keys)) { info["ri"] = "not enough keys"; return; }
            Obj(Stock, "shuren_dungeon_states")[did] = 1;
        }

        // ReplayShuren: 300 mana stones close the training dungeons again (0) and give 10 keys (the client's offer).
        void ReplayShuren()
        {
            if (!Store.SpendStones(Stock, 300)) { info["ri"] = "not_enough_stone"; return; }
            Stock["keys"] = Store.Num(Stock, "keys") + 10;
            var states = Obj(Stock, "shuren_dungeon_states");
            foreach (var k in states.Select(kv => kv.Key).ToList()) states[k] = 0;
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
            if (Store.Num(Stock, "caravan_level") < level) { info["ri"] = "not_enough_level"; return; }
            if (!Store.Spend(Stock, "gold", cost)) { info["ri"] = "not_enough_coin"; return; }
            Stock["in_develop_tactics_name"] = id;
            Stock["tactics_develop_finish"] = Now + minutes * 60;
        }

        // FinishTactics {"force"}: ends the development; before its time only with force, paying one mana stone per
        // minute left (the client's price). The tactics is developed (stock tactics_states {id: 1}); a
        // develop_caravan line with a reward (code at column 7, amount at 12) gives it to the stock.
        // info.devid, info.consumed.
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
            Obj(Stock, "tactics_states")[id] = 1;
            Stock["in_develop_tactics_name"] = "";
            Stock["tactics_develop_finish"] = -1;
            var line = tables.Find("develop_caravan", 1, id);
            long amount;
            if (line != null && Cell(line, 7).Length > 0)
                Store.Give(Stock, Store.Reward(Cell(line, 7), long.TryParse(Cell(line, 12), out amount) && amount > 0 ? amount : 1));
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
            if (Store.Bool(Root["reviewed"])) { info["ri"] = "already_reviewed"; return; }
            Root["reviewed"] = true;
            Messages.Add(store.State, "レビューのお礼\nマナストーン100個\nレビューありがとうございます。",
                "((,×,100))レビューありがとうございます。お礼のマナストーンです。", new JsonObject { ["mahouseki"] = 100 });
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
