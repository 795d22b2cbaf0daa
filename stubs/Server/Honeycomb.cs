// Stand-in for the game server (Honeycomb, api.backend.example): users and their tokens, each user's objects
// (root user, stock, characters, equipment, items, dungeon reservation), messages, achievements and migration
// codes, kept in memory while the program runs. The exchange rules are in Rules.cs; the shapes are in README.md.
//
// Auth: /v1/activation.json issues a user (uuid, secret, contact_id); /oauth/token.json gives tokens for the
// password grant (username = uuid, password = secret) and the refresh_token grant. A /v1 call with a missing,
// unknown or expired access token gets 401 {"error":"invalid_token"}, which the client reads as "refresh, then
// retry". A bad grant gets 401 {"error":"invalid_grant"}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace HsdServer
{
    public class Honeycomb
    {
        public static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonDocumentOptions In = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        public class User
        {
            public string Uuid, Secret, ContactId;
            public JsonObject State;
        }

        class Token { public User User; public DateTime Expires; }

        readonly object gate = new object();
        readonly JsonObject start;
        readonly int tokenSeconds;
        readonly Tables tables;
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        readonly Dictionary<string, User> refreshTokens = new Dictionary<string, User>();

        public Honeycomb(string startJson, int tokenSeconds, Tables tables)
        {
            start = (JsonObject)JsonNode.Parse(startJson, null, In);
            this.tokenSeconds = tokenSeconds;
            this.tables = tables;
        }

        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        public static string NewSecret(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public static Reply Json(int status, JsonNode body, string note = null)
        {
            var r = Reply.Json(status, body.ToJsonString(Out));
            r.Note = note;
            return r;
        }

        static Reply Error(int status, string error, string description)
        {
            return Json(status, new JsonObject { ["error"] = error, ["error_description"] = description }, "(" + error + ")");
        }

        public Reply Handle(Request req)
        {
            lock (gate)
            {
                string p = req.Path;
                if (p == "/v1/activation.json") return Activation();
                if (p == "/oauth/token.json" || p == "/oauth/token") return OauthToken(req);
                if (p == "/v1/maintenance.json") return Json(200, new JsonObject { ["maintenance"] = false, ["message"] = "" });
                if (p.StartsWith("/v1/receipt/verify/", StringComparison.Ordinal))
                    // Every receipt is unpaid. The client's iab check ignores the body and treats any answer that is
                    // not an error status as verified, so the refusal is a status (402) it takes as a failure.
                    return Json(402, new JsonObject { ["error"] = "unpaid", ["paid"] = false, ["status"] = "refused" }, "(receipt refused: unpaid)");
                if (!p.StartsWith("/v1/", StringComparison.Ordinal)) return Error(404, "not_found", "no such endpoint");

                var user = Authorize(req);
                if (user == null) return Error(401, "invalid_token", "The access token is invalid or expired");

                if (p == "/v1/objects/exchange.json") return Exchange(user, req, false);
                if (p == "/v1/objects/verify.json") return Exchange(user, req, true);
                if (p == "/v1/objects/batch.json") return Batch(user, req);
                if (p.StartsWith("/v1/objects/", StringComparison.Ordinal)) return Objects(user, req);
                if (p == "/v1/messages.json") return Json(200, Messages.List(user.State));
                if (p.StartsWith("/v1/messages/", StringComparison.Ordinal)) return Message(user, req);
                if (p.StartsWith("/v1/achivements/", StringComparison.Ordinal)) return Achivement(user, req);
                if (p == "/v1/migrate.json" || p == "/v1/migrate/key.json" || p == "/v1/migrate/accept.json") return Migrate(user, req);
                return Error(404, "not_found", "no such endpoint");
            }
        }

        Reply Activation()
        {
            var u = new User
            {
                Uuid = Guid.NewGuid().ToString(),
                Secret = NewSecret(16),
                ContactId = (100000000 + RandomNumberGenerator.GetInt32(900000000)).ToString(),
                State = NewState(),
            };
            users[u.Uuid] = u;
            return Json(200, new JsonObject { ["user"] = new JsonObject { ["uuid"] = u.Uuid, ["contact_id"] = u.ContactId, ["secret"] = u.Secret } },
                "(new user " + u.ContactId + ")");
        }

        Reply OauthToken(Request req)
        {
            var f = req.Form;
            string grant;
            f.TryGetValue("grant_type", out grant);
            User u = null;
            if (grant == "password")
            {
                string name, pass;
                f.TryGetValue("username", out name);
                f.TryGetValue("password", out pass);
                if (name != null && users.TryGetValue(name, out u) && u.Secret != pass) u = null;
                if (u == null) return Error(401, "invalid_grant", "The user name or password is wrong");
            }
            else if (grant == "refresh_token")
            {
                string rt;
                f.TryGetValue("refresh_token", out rt);
                if (rt == null || !refreshTokens.TryGetValue(rt, out u)) return Error(401, "invalid_grant", "The refresh token is invalid");
                var access = NewToken(u);
                // The refresh token stays valid: calls that failed together each refresh with the same one.
                return TokenReply(access, rt, "(refreshed " + u.ContactId + ")");
            }
            else return Error(400, "unsupported_grant_type", "grant_type must be password or refresh_token");

            var refresh = NewSecret(32);
            refreshTokens[refresh] = u;
            return TokenReply(NewToken(u), refresh, "(token for " + u.ContactId + ")");
        }

        string NewToken(User u)
        {
            var t = NewSecret(32);
            accessTokens[t] = new Token { User = u, Expires = DateTime.UtcNow.AddSeconds(tokenSeconds) };
            return t;
        }

        Reply TokenReply(string access, string refresh, string note)
        {
            return Json(200, new JsonObject
            {
                ["access_token"] = access,
                ["token_type"] = "bearer",
                ["expires_in"] = tokenSeconds,
                ["refresh_token"] = refresh,
                ["scope"] = "",
                ["created_at"] = Now,
            }, note);
        }

        User Authorize(Request req)
        {
            var h = req.Header("Authorization") ?? "";
            if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            Token t;
            if (!accessTokens.TryGetValue(h.Substring(7).Trim(), out t)) return null;
            if (t.Expires <= DateTime.UtcNow) { accessTokens.Remove(h.Substring(7).Trim()); return null; }
            return t.User;
        }

        JsonObject ParseBody(Request req)
        {
            try { return JsonNode.Parse(req.BodyText, null, In) as JsonObject; }
            catch (JsonException) { return null; }
        }

        // The exchange runs on a copy of the user's state, kept only when it is a real exchange (verify is a dry run).
        Reply Exchange(User user, Request req, bool dryRun)
        {
            var body = ParseBody(req);
            if (body == null) return Error(400, "invalid_json", "the body is not a JSON object");
            var state = (JsonObject)user.State.DeepClone();
            var rules = new Rules(state, start, tables);
            var answer = rules.Apply(body);
            string rule = body["rule_id"]?.ToString();
            if (answer == null) return Error(422, "unknown_rule", "no rule " + rule);
            if (dryRun) answer["verified"] = true;
            else user.State = state;
            return Json(200, answer, string.Format("(rule {0}: {1})", rule, answer["info"]?["ri"]?.ToJsonString(Out)));
        }

        // {"items":[{"table": T, "obj_id": id?, "list": true?, "limit": n?}, ...]} -> {"items":[answer, ...]},
        // each answer shaped as the matching GET (record, list or table).
        Reply Batch(User user, Request req)
        {
            var body = ParseBody(req);
            var items = body?["items"] as JsonArray;
            if (items == null) return Error(400, "invalid_json", "the body has no items");
            var answers = new JsonArray();
            foreach (var it in items)
            {
                var table = Store.TableName(it?["table"]?.ToString());
                var id = it?["obj_id"]?.ToString();
                var store = new Store(user.State);
                if (id != null) answers.Add(RecordAnswer(store, table, id) ?? new JsonObject());
                else if (Store.Bool(it?["list"])) answers.Add(ListAnswer(store, table, it["limit"] == null ? 1000 : (int)Store.Dbl(it["limit"]), "asc"));
                else answers.Add(TableAnswer(store, table));
            }
            return Json(200, new JsonObject { ["items"] = answers });
        }

        //   /v1/objects/<table>.json            -> {"item": first, "items": [...]}   (see TableAnswer when empty)
        //   /v1/objects/<table>/list.json?...   -> {"items": [...], "count": n}
        //   /v1/objects/<table>/<obj_id>.json   -> {"item": obj} or 404
        Reply Objects(User user, Request req)
        {
            var rest = req.Path.Substring("/v1/objects/".Length);
            if (rest.EndsWith(".json", StringComparison.Ordinal)) rest = rest.Substring(0, rest.Length - 5);
            var parts = rest.Split('/');
            var store = new Store(user.State);
            var table = Store.TableName(parts[0]);
            string noUser;
            bool global = req.Query.TryGetValue("no_user_table", out noUser) && noUser == "1";
            if (parts.Length == 1) return Json(200, global ? new JsonObject { ["item"] = null, ["items"] = new JsonArray() } : TableAnswer(store, table));
            if (parts.Length == 2 && parts[1] == "list")
            {
                string l, order;
                int limit;
                if (!req.Query.TryGetValue("limit", out l) || !int.TryParse(l, out limit)) limit = 1000;
                req.Query.TryGetValue("order", out order);
                return Json(200, global ? new JsonObject { ["items"] = new JsonArray(), ["count"] = 0 } : ListAnswer(store, table, limit, order));
            }
            if (parts.Length == 2)
            {
                var rec = global ? null : RecordAnswer(store, table, parts[1]);
                return rec == null ? Error(404, "not_found", "no object " + parts[1]) : Json(200, rec);
            }
            return Error(404, "not_found", "no such endpoint");
        }

        // {"item": first, "items": [all]}. An empty table answers {"item": null, "items": []} (the client reads
        // stock["item"] without looking), except the root user: {} without "item", which TitleScene takes as
        // "no user data" (EC107).
        static JsonObject TableAnswer(Store store, string table)
        {
            var all = store.All(table);
            if (all.Count == 0) return table == Store.RootUser ? new JsonObject() : new JsonObject { ["item"] = null, ["items"] = new JsonArray() };
            return new JsonObject
            {
                ["item"] = all[0].DeepClone(),
                ["items"] = new JsonArray(all.Select(o => o.DeepClone()).ToArray()),
            };
        }

        static JsonObject ListAnswer(Store store, string table, int limit, string order)
        {
            IEnumerable<JsonObject> all = store.All(table);
            if (order == "desc") all = all.Reverse();
            var items = all.Take(Math.Max(0, limit)).Select(o => o.DeepClone()).ToArray();
            return new JsonObject { ["items"] = new JsonArray(items), ["count"] = items.Length };
        }

        static JsonObject RecordAnswer(Store store, string table, string id)
        {
            var o = store.ById(id);
            if (o == null || (table != null && o["table"]?.ToString() != table)) return null;
            return new JsonObject { ["item"] = o.DeepClone() };
        }

        //   PUT    /v1/messages/<id>.json -> opens the message: its presents go to the stock (once)
        //   DELETE /v1/messages/<id>.json -> deletes it
        //   GET    /v1/messages/<id>.json -> the message
        // Each answers {"message": {...}, "update_models": [stock when it changed]}, or 404.
        Reply Message(User user, Request req)
        {
            var id = req.Path.Substring("/v1/messages/".Length);
            if (id.EndsWith(".json", StringComparison.Ordinal)) id = id.Substring(0, id.Length - 5);
            var answer = Messages.Act(user.State, id, req.Method);
            if (answer == null) return Error(404, "not_found", "no message " + id);
            return Json(200, answer, "(message " + id + ")");
        }

        // POST /v1/achivements/<id>.json (serial_no) -> {"achivement": {"id", "serial_no", "achieved_at"}}
        Reply Achivement(User user, Request req)
        {
            var id = req.Path.Substring("/v1/achivements/".Length);
            if (id.EndsWith(".json", StringComparison.Ordinal)) id = id.Substring(0, id.Length - 5);
            string serial;
            req.Form.TryGetValue("serial_no", out serial);
            var list = (JsonArray)user.State["achivements"];
            var a = list.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == id);
            if (a == null)
            {
                a = new JsonObject { ["id"] = id, ["serial_no"] = serial ?? "", ["achieved_at"] = Messages.Iso(Now) };
                list.Add(a);
            }
            return Json(200, new JsonObject { ["achivement"] = a.DeepClone() }, "(achivement " + id + ")");
        }

        // Migration (moving an account to another device), as the client's HCMigrate* calls use it:
        //   GET    /v1/migrate/key.json    -> {"key": k}  (a new key for this user, used once)
        //   POST   /v1/migrate.json (hash) -> {"migrate_code": PASS, "is_migrate": 1}; the PASS is good for 14 days
        //   GET    /v1/migrate.json        -> {"is_migrate": 1 while a PASS is out, else 0}
        //   DELETE /v1/migrate.json        -> {"is_migrate": 0}  (the PASS is withdrawn)
        //   POST   /v1/migrate/accept.json (hash, contact_id, migrate_code) -> the account of that ID and PASS moves
        //          to the caller (its objects and messages replace the caller's; the old account ends: its tokens
        //          and its password login no longer answer, so the old device starts again as a new user):
        //          {"result": "ok", "contact_id": the old ID}
        // hash is sha512hex(sha256hex(the caller's secret) + the caller's key). A wrong hash, ID or PASS answers
        // status 200 with {"error": ...} (the accept call reads "error" as EC102).
        const long MigrateSeconds = 14L * 24 * 3600;

        Reply Migrate(User user, Request req)
        {
            var s = user.State;
            if (req.Path == "/v1/migrate/key.json")
            {
                s["migrate_key"] = NewSecret(8);
                return Json(200, new JsonObject { ["key"] = s["migrate_key"].ToString() });
            }
            string hash;
            req.Form.TryGetValue("hash", out hash);
            if (req.Path == "/v1/migrate/accept.json")
            {
                string contactId, code;
                req.Form.TryGetValue("contact_id", out contactId);
                req.Form.TryGetValue("migrate_code", out code);
                if (!HashOk(user, hash)) return Json(200, new JsonObject { ["error"] = "invalid_hash", ["error_description"] = "the hash does not match the key" }, "(migrate: bad hash)");
                var old = users.Values.FirstOrDefault(u => u != user && u.ContactId == contactId && MigrateOpen(u) && u.State["migrate_code"]?.ToString() == code);
                if (old == null) return Json(200, new JsonObject { ["error"] = "invalid_migrate_code", ["error_description"] = "no account with this ID and PASS" }, "(migrate: no match)");
                var moved = old.State;
                moved.Remove("migrate_code");
                moved.Remove("migrate_until");
                moved.Remove("migrate_key");
                user.State = moved;
                users.Remove(old.Uuid);
                foreach (var t in accessTokens.Where(kv => kv.Value.User == old).ToList()) accessTokens.Remove(t.Key);
                foreach (var t in refreshTokens.Where(kv => kv.Value == old).ToList()) refreshTokens.Remove(t.Key);
                return Json(200, new JsonObject { ["result"] = "ok", ["contact_id"] = old.ContactId }, "(migrated " + old.ContactId + " -> " + user.ContactId + ")");
            }
            if (req.Method == "POST" || req.Method == "PUT")
            {
                if (!HashOk(user, hash)) return Json(200, new JsonObject { ["error"] = "invalid_hash", ["error_description"] = "the hash does not match the key" }, "(migrate: bad hash)");
                s["migrate_code"] = NewSecret(4);
                s["migrate_until"] = Now + MigrateSeconds;
                return Json(200, new JsonObject { ["migrate_code"] = s["migrate_code"].ToString(), ["is_migrate"] = 1 });
            }
            if (req.Method == "DELETE") { s.Remove("migrate_code"); s.Remove("migrate_until"); }
            return Json(200, new JsonObject { ["is_migrate"] = MigrateOpen(user) ? 1 : 0 });
        }

        static bool MigrateOpen(User u)
        {
            return u.State["migrate_code"] != null && Store.Num(u.State, "migrate_until") > Now;
        }

        // The key is used up by the check, right or wrong.
        static bool HashOk(User u, string hash)
        {
            var key = u.State["migrate_key"]?.ToString();
            u.State.Remove("migrate_key");
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(hash)) return false;
            return string.Equals(Hex(SHA512.HashData(Encoding.UTF8.GetBytes(Hex(SHA256.HashData(Encoding.UTF8.GetBytes(u.Secret))) + key))), hash.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static string Hex(byte[] b) { return Convert.ToHexString(b).ToLowerInvariant(); }

        static JsonObject NewState()
        {
            return new JsonObject { ["next_id"] = 1, ["objects"] = new JsonArray(), ["messages"] = new JsonArray(), ["achivements"] = new JsonArray() };
        }
    }
}
