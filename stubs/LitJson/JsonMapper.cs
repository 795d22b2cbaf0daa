// Stand-in for the LitJson library: JsonMapper.ToObject (parsing with System.Text.Json) and JsonMapper.ToJson.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        // Parses JSON text into a JsonData tree (a JSON null gives null).
        public static JsonData ToObject(string json)
        {
            using (var doc = JsonDocument.Parse(json, Options))
                return JsonData.FromElement(doc.RootElement);
        }

        // Parses JSON text into a new T, filling its public fields and writable properties by name.
        public static T ToObject<T>(string json) => (T)Convert(ToObject(json), typeof(T));

        // Compact JSON text of a value: JsonData, string, number, bool, enum (as its number), dictionary,
        // array or list, or a plain object's public fields and readable properties.
        public static string ToJson(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj, 0);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object obj, int depth)
        {
            if (depth > 100) throw new InvalidOperationException("Max allowed object depth reached while trying to export from type " + obj.GetType());
            switch (obj)
            {
                case null: sb.Append("null"); return;
                case JsonData d: sb.Append(d.ToJson()); return;
                case string s: JsonData.WriteString(sb, s); return;
                case char c: JsonData.WriteString(sb, c.ToString()); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case double f: sb.Append(new JsonData(f).ToJson()); return;
                case float f: sb.Append(new JsonData((double)f).ToJson()); return;
                case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); return;
                case DateTime t: JsonData.WriteString(sb, t.ToString("o", CultureInfo.InvariantCulture)); return;
                case Enum e: sb.Append(System.Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return;
                case IConvertible n when obj.GetType().IsPrimitive: sb.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        JsonData.WriteString(sb, System.Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                        sb.Append(':');
                        Write(sb, e.Value, depth + 1);
                    }
                    sb.Append('}');
                    return;
                case IEnumerable items:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (var item in items)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, item, depth + 1);
                    }
                    sb.Append(']');
                    return;
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            sb.Append('{');
            bool firstMember = true;
            void Member(string name, object value)
            {
                if (!firstMember) sb.Append(',');
                firstMember = false;
                JsonData.WriteString(sb, name);
                sb.Append(':');
                Write(sb, value, depth + 1);
            }
            var type = obj.GetType();
            foreach (var f in type.GetFields(flags)) Member(f.Name, f.GetValue(obj));
            foreach (var p in type.GetProperties(flags))
                if (p.CanRead && p.GetIndexParameters().Length == 0) Member(p.Name, p.GetValue(obj));
            sb.Append('}');
        }

        static object Convert(JsonData data, Type type)
        {
            if (type == typeof(JsonData) || type == typeof(object) && data != null && (data.IsObject || data.IsArray)) return data;
            if (data == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null) throw new InvalidCastException($"Can't assign null to an instance of type {type}");
                return null;
            }
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;
            var w = (IJsonWrapper)data;

            if (data.IsArray)
            {
                if (type.IsArray)
                {
                    var elem = type.GetElementType();
                    var arr = Array.CreateInstance(elem, data.Count);
                    for (int i = 0; i < data.Count; i++) arr.SetValue(Convert(data[i], elem), i);
                    return arr;
                }
                if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
                {
                    var elem = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < data.Count; i++) list.Add(Convert(data[i], elem));
                    return list;
                }
                throw new InvalidCastException($"Type {type} can't act as an array");
            }

            if (data.IsObject)
            {
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    var valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
                    var dict = (IDictionary)Activator.CreateInstance(type);
                    foreach (string key in data.Keys) dict[key] = Convert(data[key], valueType);
                    return dict;
                }
                object obj = Activator.CreateInstance(type);
                foreach (string key in data.Keys)
                {
                    const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                    var field = type.GetField(key, flags);
                    if (field != null && !field.IsInitOnly) { field.SetValue(obj, Convert(data[key], field.FieldType)); continue; }
                    var prop = type.GetProperty(key, flags);
                    if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0) prop.SetValue(obj, Convert(data[key], prop.PropertyType));
                    // members the type lacks are skipped, as LitJson does by default
                }
                return obj;
            }

            object value = data.IsString ? w.GetString() : data.IsBoolean ? w.GetBoolean() : data.IsInt ? w.GetInt()
                : data.IsLong ? w.GetLong() : (object)w.GetDouble();
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum && !data.IsString && !data.IsDouble) return Enum.ToObject(type, value);
            bool isNumber = data.IsInt || data.IsLong || data.IsDouble;
            if (isNumber && type.IsPrimitive && type != typeof(bool) && type != typeof(char) && !(data.IsDouble && IsInteger(type)))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Can't assign value '{data}' (type {value.GetType()}) to type {type}");
        }

        static bool IsInteger(Type t) => t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
            || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
    }
}
