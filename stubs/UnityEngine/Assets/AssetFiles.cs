// Stand-in for Unity's imported assets: how a file (an entry of an asset bundle, or a file in the resources folder)
// becomes an asset. "name.txt"/".bytes"/".csv"/".json" is a TextAsset named "name"; "name.asset.json" is a
// ScriptableObject whose type name is in the JSON field "$type" and whose other fields set the object's
// serialized fields; an image is a blank Texture2D (of the PNG's size), a sound a blank AudioClip (of the WAV's
// length); any other file is a TextAsset of its bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class AssetFiles
    {
        const string AssetJson = ".asset.json";
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".hdr" };
        static readonly string[] sounds = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".m4a" };
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// The asset's name: the file name without its extension (".asset.json" counts as one).
        internal static string NameOf(string path)
        {
            var file = path.Replace('\\', '/');
            file = file.Substring(file.LastIndexOf('/') + 1);
            if (file.EndsWith(AssetJson, StringComparison.OrdinalIgnoreCase)) return file.Substring(0, file.Length - AssetJson.Length);
            int dot = file.LastIndexOf('.');
            return dot > 0 ? file.Substring(0, dot) : file;
        }

        /// The asset's path as Unity names it (".asset.json" stands for ".asset").
        internal static string AssetPathOf(string path)
        {
            var p = path.Replace('\\', '/');
            return p.EndsWith(AssetJson, StringComparison.OrdinalIgnoreCase) ? p.Substring(0, p.Length - ".json".Length) : p;
        }

        /// Makes the asset of a file. `resolve` finds another asset (by name and type) for an object field of a
        /// ScriptableObject.
        internal static Object Make(string path, byte[] data, Func<string, Type, Object> resolve)
        {
            var name = NameOf(path);
            var ext = Path.GetExtension(path).ToLowerInvariant();
            Object asset;
            if (path.EndsWith(AssetJson, StringComparison.OrdinalIgnoreCase)) asset = ReadScriptable(data, resolve);
            else if (images.Contains(ext)) asset = PngSize(data, out int w, out int h) ? new Texture2D(w, h) : new Texture2D();
            else if (sounds.Contains(ext)) asset = new AudioClip(name, ext == ".wav" ? WavLength(data) : 0f);
            else asset = new TextAsset(data);
            if (asset != null) asset.name = name;
            return asset;
        }

        static bool PngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G' || Encoding.ASCII.GetString(d, 12, 4) != "IHDR") return false;
            w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
            h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
            return true;
        }

        // The length of a RIFF WAVE: the data chunk's size over the format's bytes per second (0 when unknown).
        static float WavLength(byte[] d)
        {
            if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return 0f;
            int byteRate = 0;
            for (int p = 12; p + 8 <= d.Length;)
            {
                var id = Encoding.ASCII.GetString(d, p, 4);
                int size = BitConverter.ToInt32(d, p + 4);
                if (size < 0) break;
                if (id == "fmt " && p + 20 <= d.Length) byteRate = BitConverter.ToInt32(d, p + 16);
                if (id == "data") return byteRate > 0 ? (float)size / byteRate : 0f;
                p += 8 + size + (size & 1);
            }
            return 0f;
        }

        static ScriptableObject ReadScriptable(byte[] data, Func<string, Type, Object> resolve)
        {
            using (var doc = JsonDocument.Parse(data))
            {
                var root = doc.RootElement;
                JsonElement typeName;
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("$type", out typeName))
                {
                    Debug.LogError("A .asset.json has no \"$type\".");
                    return null;
                }
                var type = FindType(typeName.GetString());
                if (type == null) { Debug.LogError("The type '" + typeName.GetString() + "' of a .asset.json is not a ScriptableObject."); return null; }
                var so = ScriptableObject.CreateInstance(type);
                Populate(so, root, resolve);
                Placeholders.Fill(so, 2);
                return so;
            }
        }

        static Type FindType(string name)
        {
            Type t;
            if (name == null) return null;
            if (types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(x => typeof(ScriptableObject).IsAssignableFrom(x) && !x.IsAbstract)
                .OrderBy(x => x.FullName == name ? 0 : 1)
                .FirstOrDefault(x => x.FullName == name || x.Name == name);
            return types[name] = t;
        }

        // Sets the serialized fields (and, for plain structs, the settable properties) named in the JSON.
        static void Populate(object target, JsonElement json, Func<string, Type, Object> resolve)
        {
            var fields = Object.InstanceFields(target.GetType()).Where(f => Object.IsSerialized(f)).ToList();
            foreach (var p in json.EnumerateObject())
            {
                if (p.Name == "$type") continue;
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, resolve)); continue; }
                var prop = target.GetType().IsValueType ? target.GetType().GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                if (prop != null && prop.CanWrite) prop.SetValue(target, Convert(p.Value, prop.PropertyType, resolve));
            }
        }

        static object Convert(JsonElement v, Type t, Func<string, Type, Object> resolve)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t)) return v.ValueKind == JsonValueKind.String && resolve != null ? resolve(v.GetString(), t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && bool.Parse(v.GetString()));
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive || t == typeof(decimal))
                return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), t, System.Globalization.CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var items = v.EnumerateArray().ToList();
                var a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(Convert(items[i], t.GetElementType(), resolve), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in v.EnumerateArray()) l.Add(Convert(e, t.GetGenericArguments()[0], resolve));
                return l;
            }
            var o = Activator.CreateInstance(t, true);
            Populate(o, v, resolve);
            return o;
        }
    }
}
