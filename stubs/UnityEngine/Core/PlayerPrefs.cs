// Stand-in for UnityEngine.PlayerPrefs: kept in playerprefs.json under Application.persistentDataPath,
// written on every change, read again when the data path changes or the engine restarts (Frames.Reset).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string File { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = System.IO.File.Exists(File)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        internal static void Forget() { values = null; }

        static void Set(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values)); }
    }
}
