// Stand-in for UnityEngine.WWW: real HTTP with System.Net.Http. No machine here reaches the internet: the
// setting HSD_SERVER (e.g. http://127.0.0.1:5080) takes every http(s) request, keeping the path and query of
// the URL the game gave; unset, a request fails as on a device without network. file:// URLs read the local
// file. The request runs as a Task; isDone turns true when it ends, so `yield return www` waits in a coroutine.
// As Unity 5 gives them, responseHeaders has the status line under "STATUS" and every header name upper-cased
// (a repeated name, e.g. a "Status" header, is joined to the earlier value with ", "); error is null on 2xx,
// else "<code> <reason>" or the transport failure. Redirects are not followed (they could lead off loopback).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false, AllowAutoRedirect = false });

        readonly string givenUrl;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        string failure;
        byte[] body = new byte[0];
        Dictionary<string, string> received = new Dictionary<string, string>();
        long readSoFar, expected = -1;
        AssetBundle bundle;
        string cacheFile;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            givenUrl = url;
            Start(url, postData, headers);
        }

        WWW(string url, string cacheFile)
        {
            givenUrl = url;
            this.cacheFile = cacheFile;
            if (File.Exists(cacheFile)) Run(() => ReadFile(cacheFile));
            else Start(url, null, null);
        }

        /// Serves the bytes kept in Caching's folder for url+version, or downloads them and keeps them for next time.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            if (!Caching.enabled) return new WWW(url);
            var dir = Caching.Folder;
            Directory.CreateDirectory(dir);
            var key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url + "\n" + version)));
            return new WWW(url, Path.Combine(dir, key));
        }

        public string url { get { return givenUrl; } }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }
        public int bytesDownloaded { get { return (int)Interlocked.Read(ref readSoFar); } }
        public Dictionary<string, string> responseHeaders { get { return done ? received : new Dictionary<string, string>(); } }
        public float progress
        {
            get
            {
                if (done) return 1f;
                var len = Interlocked.Read(ref expected);
                return len > 0 ? Math.Min(1f, (float)Interlocked.Read(ref readSoFar) / len) : 0f;
            }
        }
        public string text
        {
            get
            {
                if (!done) return "";
                var b = body;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && done && failure == null && body.Length > 0) bundle = AssetBundle.FromBytes(body);
                return bundle;
            }
        }

        /// Stops a request still running; it ends with an error, so a coroutine waiting on it goes on.
        public void Dispose() { cancel.Cancel(); }

        void Start(string url, byte[] postData, Dictionary<string, string> headers)
        {
            int sep = url == null ? -1 : url.IndexOf("://", StringComparison.Ordinal);
            string scheme = sep < 0 ? "" : url.Substring(0, sep).ToLowerInvariant();
            if (scheme == "file") { Run(() => ReadFile(new Uri(url).LocalPath)); return; }
            if (scheme != "http" && scheme != "https") { Finish("Malformed URL: " + url); return; }
            var server = Environment.GetEnvironmentVariable("HSD_SERVER");
            if (string.IsNullOrEmpty(server)) { Finish("Cannot resolve destination host"); return; }
            string rest = url.Substring(sep + 3);
            int p = rest.IndexOfAny(new[] { '/', '?', '#' });
            string pathAndQuery = p < 0 ? "/" : (rest[p] == '/' ? rest.Substring(p) : "/" + rest.Substring(p));
            var target = server.TrimEnd('/') + pathAndQuery;
            Run(() => Send(target, postData, headers));
        }

        void Run(Func<Task> work)
        {
            Task.Run(async () =>
            {
                try { await work(); }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested) { Finish("Request aborted"); }
                catch (OperationCanceledException) { Finish("Request timeout"); }
                catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError) { Finish("Cannot resolve destination host"); }
                catch (HttpRequestException) { Finish("Cannot connect to destination host"); }
                catch (Exception e) { Finish(e.Message); }
            });
        }

        async Task ReadFile(string path)
        {
            if (!File.Exists(path)) { Finish("Couldn't open file " + path); return; }
            var data = await File.ReadAllBytesAsync(path, cancel.Token);
            body = data;
            Interlocked.Exchange(ref readSoFar, data.Length);
            Finish(null);
        }

        async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content == null) continue;
                        req.Content.Headers.Remove("Content-Type");
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                    }
                    else if (!h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        req.Headers.Remove(h.Key);
                        req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
            {
                int code = (int)resp.StatusCode;
                var reason = resp.ReasonPhrase ?? resp.StatusCode.ToString();
                var head = new Dictionary<string, string>();
                head["STATUS"] = string.Format("HTTP/{0}.{1} {2} {3}", resp.Version.Major, resp.Version.Minor, code, reason);
                foreach (var h in resp.Headers) AddHeader(head, h.Key, h.Value);
                foreach (var h in resp.Content.Headers) AddHeader(head, h.Key, h.Value);
                Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
                var ms = new MemoryStream();
                using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buf = new byte[16384];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        Interlocked.Add(ref readSoFar, n);
                    }
                }
                body = ms.ToArray();
                received = head;
                bool ok = code >= 200 && code < 300;
                if (ok && cacheFile != null)
                {
                    var tmp = cacheFile + ".part";
                    File.WriteAllBytes(tmp, body);
                    File.Move(tmp, cacheFile, true);
                }
                Finish(ok ? null : code + " " + reason);
            }
        }

        static void AddHeader(Dictionary<string, string> head, string name, IEnumerable<string> values)
        {
            var key = name.ToUpperInvariant();
            var value = string.Join(", ", values);
            string before;
            head[key] = head.TryGetValue(key, out before) ? before + ", " + value : value;
        }

        void Finish(string err)
        {
            if (done) return;
            failure = err;
            done = true;
        }
    }
}
