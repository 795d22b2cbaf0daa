// Stand-in for UnityEngine.WWWForm: collects fields and encodes them as the body of a POST. The body is
// application/x-www-form-urlencoded, or multipart/form-data once binary data is added (or the game sets a
// multipart Content-Type in headers). headers is one dictionary kept by the form, so what the game adds to it
// is sent; its Content-Type always names the encoding that data uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        class Field { public string name; public byte[] value; public string fileName; public string mimeType; }

        readonly List<Field> fields = new List<Field>();
        readonly Dictionary<string, string> headerValues = new Dictionary<string, string>();
        readonly string boundary = "----StandIn" + Guid.NewGuid().ToString("N");
        bool hasBinary;

        public void AddField(string fieldName, string value)
        {
            fields.Add(new Field { name = fieldName, value = Encoding.UTF8.GetBytes(value ?? "") });
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            hasBinary = true;
            fields.Add(new Field { name = fieldName, value = contents ?? new byte[0], fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                headerValues["Content-Type"] = IsMultipart() ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
                return headerValues;
            }
        }

        public byte[] data { get { return IsMultipart() ? Multipart() : UrlEncoded(); } }

        bool IsMultipart()
        {
            string set;
            return hasBinary || (headerValues.TryGetValue("Content-Type", out set) && set.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase));
        }

        byte[] UrlEncoded()
        {
            var sb = new StringBuilder();
            foreach (var f in fields)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(Escape(f.name)).Append('=').Append(Escape(Encoding.UTF8.GetString(f.value)));
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        static string Escape(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

        byte[] Multipart()
        {
            var ms = new MemoryStream();
            foreach (var f in fields)
            {
                var head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                head.Append("Content-Disposition: form-data; name=\"").Append(f.name).Append('"');
                if (f.fileName != null) head.Append("; filename=\"").Append(f.fileName).Append('"');
                head.Append("\r\nContent-Type: ").Append(f.mimeType ?? "text/plain; charset=utf-8").Append("\r\n\r\n");
                Write(ms, Encoding.UTF8.GetBytes(head.ToString()));
                Write(ms, f.value);
                Write(ms, Encoding.ASCII.GetBytes("\r\n"));
            }
            Write(ms, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
            return ms.ToArray();
        }

        static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
    }
}
