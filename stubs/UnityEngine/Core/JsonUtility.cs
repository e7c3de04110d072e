/* Stand-in for Unity's JsonUtility: JSON by Unity's field rules. Public fields and [SerializeField] fields (not static,
 * readonly or [NonSerialized]) of primitive, enum (as its number), string, array, List<T> and [Serializable] class or
 * struct type are written, base class fields first; a reference to an engine Object is written as its instance ID and
 * is not read back. Reading overwrites only the fields that the JSON names. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            StringBuilder sb = new StringBuilder();
            WriteFields(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Malformed JSON makes JsonDocument.Parse throw System.Text.Json's JsonException here,
            // where Unity's JsonUtility throws an ArgumentException reporting a JSON parse error.
            using (JsonDocument document = JsonDocument.Parse(json))
                return ReadFields(document.RootElement, Create(type));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
                return;
            if (objectToOverwrite == null)
                throw new ArgumentNullException(nameof(objectToOverwrite));
            // Unreadable JSON likewise throws JsonException here rather than Unity's
            // ArgumentException.
            using (JsonDocument document = JsonDocument.Parse(json))
                ReadFields(document.RootElement, objectToOverwrite);
        }

        private static object Create(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>The fields Unity serializes on the type, base class fields first.</summary>
        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && !Lifecycle.IsEngineBase(t); t = t.BaseType)
                chain.Insert(0, t);
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        fields.Add(f);
            return fields;
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // This method also checks the element types, so jagged arrays such as int[][] and
            // lists of arrays or lists pass here. Unity's serializer does not serialize such
            // nested containers.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly;
        }

        private static void WriteFields(StringBuilder sb, object obj, bool pretty, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            List<FieldInfo> fields = SerializedFields(obj.GetType());
            sb.Append('{');
            for (int i = 0; i < fields.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            if (fields.Count > 0)
                NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty)
                sb.Append('\n').Append(' ', depth * 4);
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object obj = value as Object;
                sb.Append("{\"instanceID\":").Append(obj != null ? obj.GetInstanceID() : 0).Append('}');
            }
            else if (type == typeof(string))
                WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool))
                sb.Append((bool)value ? "true" : "false");
            else if (type.IsEnum)
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (type == typeof(float))
                sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double))
                sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char))
                sb.Append((int)(char)value);
            else if (type.IsPrimitive)
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (type.IsArray || type.IsGenericType)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                int i = 0;
                if (value != null)
                    foreach (object item in (IList)value)
                    {
                        if (i++ > 0)
                            sb.Append(',');
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, element, pretty, depth + 1);
                    }
                if (i > 0)
                    NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else if (value == null || depth > 10)
                sb.Append("{}");
            else
                WriteFields(sb, value, pretty, depth);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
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
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>Sets the serialized fields that the JSON object names; returns target (a boxed struct, changed).</summary>
        private static object ReadFields(JsonElement element, object target)
        {
            if (element.ValueKind != JsonValueKind.Object)
                return target;
            foreach (FieldInfo field in SerializedFields(target.GetType()))
                if (element.TryGetProperty(field.Name, out JsonElement value))
                    field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target)));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        private static object ReadValue(JsonElement e, Type type, object existing)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return existing;
            if (type == typeof(string))
                return e.ValueKind == JsonValueKind.String ? e.GetString() : existing;
            if (type == typeof(bool))
                return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False ? e.GetBoolean() : existing;
            if (type.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.Number)
                    return Enum.ToObject(type, e.GetInt64());
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : existing;
            }
            if (type.IsPrimitive)
            {
                if (e.ValueKind != JsonValueKind.Number)
                    return existing;
                if (type == typeof(float) || type == typeof(double))
                    return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
                if (type == typeof(char))
                    return (char)e.GetInt32();
                return type == typeof(ulong) ? e.GetUInt64() : Convert.ChangeType(e.GetInt64(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || type.IsGenericType)
            {
                if (e.ValueKind != JsonValueKind.Array)
                    return existing;
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                int count = e.GetArrayLength();
                IList list = type.IsArray ? (IList)Array.CreateInstance(elementType, count) : (IList)Activator.CreateInstance(type);
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    object value = ReadValue(item, elementType, null);
                    if (type.IsArray)
                        list[i++] = value;
                    else
                        list.Add(value);
                }
                return list;
            }
            return ReadFields(e, existing ?? Create(type));
        }
    }
}
