// Stands in for the Unity engine (UnityEngine.JsonUtility, writing): compact JSON of an object's serialized fields.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class JsonWriter
    {
        public static void WriteRoot(StringBuilder sb, object obj)
        {
            if (!JsonFields.IsComposite(obj.GetType()))
            {
                // Unity writes an empty object for anything that is not a class or struct.
                sb.Append("{}");
                return;
            }
            WriteComposite(sb, obj, 0);
        }

        private static void WriteComposite(StringBuilder sb, object obj, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in JsonFields.FieldsOf(obj.GetType()))
            {
                JsonKind kind = JsonFields.KindOf(f.FieldType);
                if (TooDeep(f.FieldType, kind, depth))
                {
                    continue;
                }
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.FieldType, kind, f.GetValue(obj), depth);
            }
            sb.Append('}');
        }

        /// <summary>Nested serializable classes stop at Unity's depth limit (which also ends reference cycles).</summary>
        private static bool TooDeep(Type type, JsonKind kind, int depth)
        {
            if (kind == JsonKind.Array || kind == JsonKind.List)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                kind = JsonFields.KindOf(element);
            }
            return kind == JsonKind.Composite && depth + 1 > JsonFields.MaxDepth;
        }

        private static void WriteValue(StringBuilder sb, Type type, JsonKind kind, object value, int depth)
        {
            switch (kind)
            {
                case JsonKind.Number:
                    WriteNumber(sb, value);
                    break;
                case JsonKind.Bool:
                    sb.Append((bool)value ? "true" : "false");
                    break;
                case JsonKind.String:
                    WriteString(sb, (string)value ?? string.Empty);
                    break;
                case JsonKind.Enum:
                    sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    break;
                case JsonKind.UnityStruct:
                    WriteUnityStruct(sb, value ?? Activator.CreateInstance(type));
                    break;
                case JsonKind.EngineObject:
                    Object o = value as Object;
                    sb.Append("{\"instanceID\":");
                    sb.Append(((object)o == null ? 0 : o.GetInstanceID()).ToString(CultureInfo.InvariantCulture));
                    sb.Append('}');
                    break;
                case JsonKind.Composite:
                    WriteComposite(sb, value ?? JsonFields.NewInstance(type), depth + 1);
                    break;
                case JsonKind.Array:
                case JsonKind.List:
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    JsonKind elementKind = JsonFields.KindOf(element);
                    sb.Append('[');
                    if (value != null)
                    {
                        bool first = true;
                        foreach (object item in (IEnumerable)value)
                        {
                            if (!first)
                            {
                                sb.Append(',');
                            }
                            first = false;
                            WriteValue(sb, element, elementKind, item, depth);
                        }
                    }
                    sb.Append(']');
                    break;
            }
        }

        private static void WriteUnityStruct(StringBuilder sb, object boxed)
        {
            sb.Append('{');
            string[] names = JsonFields.UnityStructMembers(boxed.GetType());
            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                WriteString(sb, names[i]);
                sb.Append(':');
                WriteNumber(sb, JsonFields.GetMember(boxed, names[i]) ?? 0);
            }
            sb.Append('}');
        }

        private static void WriteNumber(StringBuilder sb, object value)
        {
            if (value is float || value is double)
            {
                double d = value is float ? (double)(float)value : (double)value;
                string s = value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    sb.Append(s);
                    return;
                }
                sb.Append(s);
                if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0)
                {
                    // Unity writes whole floats with a decimal point: 1.0
                    sb.Append(".0");
                }
                return;
            }
            if (value is char)
            {
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
                return;
            }
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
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
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
