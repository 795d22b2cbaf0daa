// Stand-in for the game server (Honeycomb, api.backend.example) and the download server (download.example):
// a plain console program on 127.0.0.1 that answers what the game asks, in the shape its parsing code reads.
// The game's WWW stand-in sends every request to HSD_SERVER keeping path and query, so one listener takes both.
//
//   dotnet run --project stubs/Server -- [port] [--tables DIR] [--token-seconds N] [--start FILE]
//
// port: default 5080. --tables (or HSD_TABLES): the folder of table files made into asset bundles (default
// data/tables under the repository root). --token-seconds (or HSD_TOKEN_SECONDS): the life of an access token
// (default 3600), short to make the game's refresh path run. --start: the new user's starting objects
// (default start.json beside the program). It prints one line per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace HsdServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string tables = Environment.GetEnvironmentVariable("HSD_TABLES");
            string tokenSeconds = Environment.GetEnvironmentVariable("HSD_TOKEN_SECONDS");
            string start = null;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--tables": tables = next; i++; break;
                    case "--token-seconds": tokenSeconds = next; i++; break;
                    case "--start": start = next; i++; break;
                    default:
                        if (!int.TryParse(args[i], out port)) { Console.Error.WriteLine("unknown argument: " + args[i]); return 2; }
                        break;
                }
            }
            string root = FindRepoRoot();
            if (string.IsNullOrEmpty(tables)) tables = root == null ? null : Path.Combine(root, "data", "tables");
            if (start == null)
            {
                start = Path.Combine(AppContext.BaseDirectory, "start.json");
                if (!File.Exists(start) && root != null) start = Path.Combine(root, "stubs", "Server", "start.json");
            }
            int life = 3600;
            if (!string.IsNullOrEmpty(tokenSeconds) && !int.TryParse(tokenSeconds, out life)) { Console.Error.WriteLine("bad token seconds: " + tokenSeconds); return 2; }

            var bundles = new Bundles(tables);
            var game = new Honeycomb(File.ReadAllText(start), life, new Tables(tables));

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            try { listener.Start(); }
            catch (HttpListenerException e) { Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message); return 1; }
            Log(string.Format("listening on http://127.0.0.1:{0}/ (tables: {1}, {2} bundles; token life {3}s)",
                port, tables ?? "none", bundles.Count, life));

            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (HttpListenerException) { break; }
                Task.Run(() => Serve(ctx, game, bundles));
            }
            return 0;
        }

        public static void Log(string line)
        {
            lock (Console.Out) { Console.Out.WriteLine("[server] " + line); Console.Out.Flush(); }
        }

        static void Serve(HttpListenerContext ctx, Honeycomb game, Bundles bundles)
        {
            var req = new Request(ctx.Request);
            Reply reply;
            try
            {
                if (req.Path.StartsWith(Bundles.UrlBase, StringComparison.Ordinal)) reply = bundles.Serve(req);
                else if (req.Path == "/log/f.php") reply = LogPost(req);
                else if (req.Path == "/bc/android/token") reply = PushRegister(req);
                else reply = game.Handle(req);
            }
            catch (Exception e)
            {
                reply = Reply.Json(500, "{\"error\":\"server_error\"}");
                Log("error: " + e);
            }
            Log(string.Format("{0} {1} -> {2}{3}", req.Method, req.RawUrl, reply.Status, reply.Note == null ? "" : " " + reply.Note));
            try
            {
                var resp = ctx.Response;
                resp.StatusCode = reply.Status;
                resp.ContentType = reply.ContentType;
                resp.Headers["Date"] = DateTime.UtcNow.ToString("r");
                resp.ContentLength64 = reply.Body.Length;
                resp.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                resp.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        // LocalStoredLogManager posts each stored log file as multipart fields "log" (the file), "app" and "name".
        static Reply LogPost(Request req)
        {
            var f = req.Form;
            string app, name, log;
            f.TryGetValue("app", out app);
            f.TryGetValue("name", out name);
            f.TryGetValue("log", out log);
            var sb = new StringBuilder();
            sb.AppendFormat("log from app={0} name={1}:", app, name);
            foreach (var line in (log ?? "").Split('\n'))
                if (line.Length > 0) sb.Append("\n[server]   | ").Append(line.TrimEnd('\r'));
            Log(sb.ToString());
            return Reply.Text(200, "OK");
        }

        // MessagingRegisterServer posts the push token (token, ver, enable, attrs[0]); it reads nothing back.
        static Reply PushRegister(Request req)
        {
            string token, enable;
            req.Form.TryGetValue("token", out token);
            req.Form.TryGetValue("enable", out enable);
            var r = Reply.Json(200, "{\"result\":\"ok\"}");
            r.Note = string.Format("(push token {0}, enable {1})", token, enable);
            return r;
        }

        static string FindRepoRoot()
        {
            foreach (var startDir in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var d = new DirectoryInfo(startDir);
                while (d != null)
                {
                    if (File.Exists(Path.Combine(d.FullName, "stubs", "Server", "Server.csproj"))) return d.FullName;
                    d = d.Parent;
                }
            }
            return null;
        }
    }

    /// One request as the handlers read it: the method (X-HTTP-Method-Override wins, as Honeycomb takes it), the
    /// path with repeated slashes joined (the game builds "https://host//v1/..."), the query, headers, the body
    /// and its form fields (url-encoded or multipart).
    public class Request
    {
        public readonly string Method, RawUrl, Path;
        public readonly Dictionary<string, string> Query = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly byte[] Body;
        Dictionary<string, string> form;

        public Request(HttpListenerRequest r)
        {
            foreach (string k in r.Headers.AllKeys) Headers[k] = r.Headers[k];
            string over;
            Method = Headers.TryGetValue("X-HTTP-Method-Override", out over) && over.Length > 0 ? over.ToUpperInvariant() : r.HttpMethod;
            RawUrl = r.RawUrl ?? "/";
            string raw = RawUrl;
            int q = raw.IndexOf('?');
            string query = q < 0 ? "" : raw.Substring(q + 1);
            string path = q < 0 ? raw : raw.Substring(0, q);
            while (path.Contains("//")) path = path.Replace("//", "/");
            Path = Uri.UnescapeDataString(path);
            foreach (var kv in ParseUrlEncoded(query)) Query[kv.Key] = kv.Value;
            using (var ms = new MemoryStream())
            {
                r.InputStream.CopyTo(ms);
                Body = ms.ToArray();
            }
        }

        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

        public string Header(string name)
        {
            string v;
            return Headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> Form
        {
            get
            {
                if (form != null) return form;
                string type = Header("Content-Type") ?? "";
                int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                form = type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0
                    ? ParseMultipart(Body, type.Substring(b + 9).Trim('"'))
                    : ParseUrlEncoded(BodyText);
                return form;
            }
        }

        static Dictionary<string, string> ParseUrlEncoded(string s)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in s.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part.Substring(0, eq);
                string v = eq < 0 ? "" : part.Substring(eq + 1);
                d[Unescape(k)] = Unescape(v);
            }
            return d;
        }

        static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        // Splits a multipart/form-data body at its boundary; each part's name comes from Content-Disposition.
        static Dictionary<string, string> ParseMultipart(byte[] body, string boundary)
        {
            var d = new Dictionary<string, string>();
            var text = Encoding.UTF8.GetString(body);
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head < 0) continue;
                string headers = part.Substring(0, head);
                string value = part.Substring(head + 4);
                if (value.EndsWith("\r\n", StringComparison.Ordinal)) value = value.Substring(0, value.Length - 2);
                int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                if (n < 0) continue;
                int end = headers.IndexOf('"', n + 6);
                d[headers.Substring(n + 6, end - n - 6)] = value;
            }
            return d;
        }
    }

    public class Reply
    {
        public int Status;
        public string ContentType;
        public byte[] Body;
        public string Note;

        public static Reply Json(int status, string json)
        {
            return new Reply { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json) };
        }

        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Reply Bytes(byte[] data)
        {
            return new Reply { Status = 200, ContentType = "application/octet-stream", Body = data };
        }
    }
}
