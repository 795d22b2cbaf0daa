// Stand-in for the LitJson library: JsonData (a parsed JSON value) and IJsonWrapper as the game calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    // The game casts a JsonData to this to read its value without a conversion operator.
    public interface IJsonWrapper
    {
        bool GetBoolean();
        double GetDouble();
        int GetInt();
        long GetLong();
        string GetString();
    }

    // One JSON value: object (keys kept in order), array, string, int, long, double or boolean.
    // A JSON null is a null JsonData reference, as in LitJson.
    public class JsonData : IJsonWrapper, IDictionary, IEquatable<JsonData>
    {
        JsonType type;
        string strValue;
        int intValue;
        long longValue;
        double doubleValue;
        bool boolValue;
        List<JsonData> list;
        OrderedDictionary<string, JsonData> dict;

        public JsonData() { }
        public JsonData(bool value) { type = JsonType.Boolean; boolValue = value; }
        public JsonData(double value) { type = JsonType.Double; doubleValue = value; }
        public JsonData(int value) { type = JsonType.Int; intValue = value; }
        public JsonData(long value) { type = JsonType.Long; longValue = value; }
        public JsonData(string value) { type = JsonType.String; strValue = value; }

        public static implicit operator JsonData(bool value) => new JsonData(value);
        public static implicit operator JsonData(double value) => new JsonData(value);
        public static implicit operator JsonData(int value) => new JsonData(value);
        public static implicit operator JsonData(long value) => new JsonData(value);
        public static implicit operator JsonData(string value) => new JsonData(value);

        public static explicit operator bool(JsonData data) => data.type == JsonType.Boolean ? data.boolValue : throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
        public static explicit operator double(JsonData data) => data.type == JsonType.Double ? data.doubleValue : throw new InvalidCastException("Instance of JsonData doesn't hold a double");
        public static explicit operator int(JsonData data) => data.type == JsonType.Int ? data.intValue : throw new InvalidCastException("Instance of JsonData doesn't hold an int");
        public static explicit operator long(JsonData data) => data.type == JsonType.Long ? data.longValue : throw new InvalidCastException("Instance of JsonData doesn't hold a long");
        public static explicit operator string(JsonData data) => data.type == JsonType.String ? data.strValue : throw new InvalidCastException("Instance of JsonData doesn't hold a string");

        public bool IsArray => type == JsonType.Array;
        public bool IsBoolean => type == JsonType.Boolean;
        public bool IsDouble => type == JsonType.Double;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsObject => type == JsonType.Object;
        public bool IsString => type == JsonType.String;

        public JsonType GetJsonType() => type;

        // Number of elements of an array or members of an object.
        public int Count => type == JsonType.Array ? list.Count : type == JsonType.Object ? dict.Count : throw NotCollection();

        public JsonData this[string key]
        {
            get => EnsureObject()[key];
            set => EnsureObject()[key] = value;
        }

        // An array's element, or an object's member by its position.
        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Array) return list[index];
                if (type == JsonType.Object) return dict.GetAt(index).Value;
                throw NotCollection();
            }
            set
            {
                if (type == JsonType.Array) list[index] = value;
                else if (type == JsonType.Object) dict.SetAt(index, value);
                else throw NotCollection();
            }
        }

        public ICollection<string> Keys => EnsureObject().Keys;

        // Appends to an array (an empty JsonData becomes an array).
        public int Add(JsonData value)
        {
            EnsureArray().Add(value);
            return list.Count - 1;
        }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.Object: return "JsonData object";
                case JsonType.Array: return "JsonData array";
                case JsonType.String: return strValue;
                case JsonType.Int: return intValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Long: return longValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Double: return doubleValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Boolean: return boolValue.ToString();
                default: return "Uninitialized JsonData";
            }
        }

        // Compact JSON text of this value.
        public string ToJson()
        {
            var sb = new StringBuilder();
            Write(sb, this);
            return sb.ToString();
        }

        public bool Equals(JsonData other)
        {
            if (other == null || other.type != type) return false;
            switch (type)
            {
                case JsonType.Object: return ReferenceEquals(dict, other.dict);
                case JsonType.Array: return ReferenceEquals(list, other.list);
                case JsonType.String: return strValue == other.strValue;
                case JsonType.Int: return intValue == other.intValue;
                case JsonType.Long: return longValue == other.longValue;
                case JsonType.Double: return doubleValue == other.doubleValue;
                case JsonType.Boolean: return boolValue == other.boolValue;
                default: return true;
            }
        }

        public override bool Equals(object obj) => Equals(obj as JsonData);

        public override int GetHashCode()
        {
            switch (type)
            {
                case JsonType.Object: return dict.GetHashCode();
                case JsonType.Array: return list.GetHashCode();
                case JsonType.String: return strValue.GetHashCode();
                case JsonType.Int: return intValue;
                case JsonType.Long: return longValue.GetHashCode();
                case JsonType.Double: return doubleValue.GetHashCode();
                case JsonType.Boolean: return boolValue ? 1 : 0;
                default: return 0;
            }
        }

        // ---- IJsonWrapper: read the value without a cast ----
        bool IJsonWrapper.GetBoolean() => type == JsonType.Boolean ? boolValue : throw new InvalidOperationException("JsonData instance doesn't hold a boolean");
        double IJsonWrapper.GetDouble() => type == JsonType.Double ? doubleValue : throw new InvalidOperationException("JsonData instance doesn't hold a double");
        int IJsonWrapper.GetInt() => type == JsonType.Int ? intValue : throw new InvalidOperationException("JsonData instance doesn't hold an int");
        long IJsonWrapper.GetLong() => type == JsonType.Long ? longValue : throw new InvalidOperationException("JsonData instance doesn't hold a long");
        string IJsonWrapper.GetString() => type == JsonType.String ? strValue : throw new InvalidOperationException("JsonData instance doesn't hold a string");

        // ---- IDictionary (objects): the game reads Contains and Keys through it ----
        object IDictionary.this[object key]
        {
            get => EnsureObject().TryGetValue((string)key, out var v) ? v : null;
            set => EnsureObject()[(string)key] = (JsonData)value;
        }
        ICollection IDictionary.Keys => new List<string>(EnsureObject().Keys);
        ICollection IDictionary.Values => new List<JsonData>(EnsureObject().Values);
        bool IDictionary.IsFixedSize => false;
        bool IDictionary.IsReadOnly => false;
        bool IDictionary.Contains(object key) => key is string s && EnsureObject().ContainsKey(s);
        void IDictionary.Add(object key, object value) => EnsureObject().Add((string)key, (JsonData)value);
        void IDictionary.Remove(object key) => EnsureObject().Remove((string)key);
        void IDictionary.Clear() => EnsureObject().Clear();
        IDictionaryEnumerator IDictionary.GetEnumerator() => new EntryEnumerator(EnsureObject().GetEnumerator());
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array array, int index)
        {
            foreach (var item in this) array.SetValue(item, index++);
        }

        // foreach over a JsonData: an array yields its elements, an object KeyValuePair<string, JsonData> items.
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (type == JsonType.Array) return list.GetEnumerator();
            if (type == JsonType.Object) return dict.GetEnumerator();
            throw NotCollection();
        }

        // foreach over (IDictionary)data yields DictionaryEntry items in key order.
        sealed class EntryEnumerator : IDictionaryEnumerator
        {
            IEnumerator<KeyValuePair<string, JsonData>> inner;
            public EntryEnumerator(IEnumerator<KeyValuePair<string, JsonData>> e) { inner = e; }
            public DictionaryEntry Entry => new DictionaryEntry(inner.Current.Key, inner.Current.Value);
            public object Key => inner.Current.Key;
            public object Value => inner.Current.Value;
            public object Current => Entry;
            public bool MoveNext() => inner.MoveNext();
            public void Reset() => inner.Reset();
        }

        // ---- helpers ----
        OrderedDictionary<string, JsonData> EnsureObject()
        {
            if (type == JsonType.Object) return dict;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            type = JsonType.Object;
            return dict = new OrderedDictionary<string, JsonData>();
        }

        List<JsonData> EnsureArray()
        {
            if (type == JsonType.Array) return list;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a list");
            type = JsonType.Array;
            return list = new List<JsonData>();
        }

        static InvalidOperationException NotCollection() => new InvalidOperationException("The JsonData instance has to be initialized first");

        // ---- writing and reading JSON text ----
        internal static void Write(StringBuilder sb, JsonData d)
        {
            if (d == null) { sb.Append("null"); return; }
            switch (d.type)
            {
                case JsonType.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in d.dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, kv.Key);
                        sb.Append(':');
                        Write(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
                case JsonType.Array:
                    sb.Append('[');
                    for (int i = 0; i < d.list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Write(sb, d.list[i]);
                    }
                    sb.Append(']');
                    break;
                case JsonType.String: WriteString(sb, d.strValue); break;
                case JsonType.Int: sb.Append(d.intValue.ToString(CultureInfo.InvariantCulture)); break;
                case JsonType.Long: sb.Append(d.longValue.ToString(CultureInfo.InvariantCulture)); break;
                case JsonType.Double:
                    string n = d.doubleValue.ToString("R", CultureInfo.InvariantCulture);
                    sb.Append(n);
                    if (n.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'I' }) < 0) sb.Append(".0");
                    break;
                case JsonType.Boolean: sb.Append(d.boolValue ? "true" : "false"); break;
                default: sb.Append("null"); break;
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            if (s == null) { sb.Append("null"); return; }
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20 || c > 0x7e) sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // Builds a JsonData tree from a parsed System.Text.Json element.
        internal static JsonData FromElement(System.Text.Json.JsonElement e)
        {
            switch (e.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    var o = new JsonData();
                    var od = o.EnsureObject();
                    foreach (var p in e.EnumerateObject()) od[p.Name] = FromElement(p.Value);
                    return o;
                case System.Text.Json.JsonValueKind.Array:
                    var a = new JsonData();
                    var al = a.EnsureArray();
                    foreach (var item in e.EnumerateArray()) al.Add(FromElement(item));
                    return a;
                case System.Text.Json.JsonValueKind.String: return new JsonData(e.GetString());
                case System.Text.Json.JsonValueKind.True: return new JsonData(true);
                case System.Text.Json.JsonValueKind.False: return new JsonData(false);
                case System.Text.Json.JsonValueKind.Number:
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                    {
                        if (e.TryGetInt32(out int i)) return new JsonData(i);
                        if (e.TryGetInt64(out long l)) return new JsonData(l);
                    }
                    return new JsonData(e.GetDouble());
                default: return null;
            }
        }
    }
}
