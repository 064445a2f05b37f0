// Stands in for the Unity engine (UnityEngine.JsonUtility, reading): parses JSON and fills an object's serialized
// fields; fields missing from the JSON keep the values the object already had. Malformed JSON throws
// ArgumentException, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class JsonReader
    {
        /// <summary>A number as written, converted when the target type is known.</summary>
        private sealed class Number
        {
            public string text;
        }

        public static void ReadInto(string json, ref object target)
        {
            Parser parser = new Parser(json);
            object root = parser.ParseDocument();
            List<KeyValuePair<string, object>> obj = root as List<KeyValuePair<string, object>>;
            if (obj == null)
            {
                throw new ArgumentException("JSON parse error: the root of the document must be an object.");
            }
            target = FillComposite(target, obj);
        }

        private static object FillComposite(object target, List<KeyValuePair<string, object>> obj)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in obj)
            {
                values[pair.Key] = pair.Value;
            }
            foreach (FieldInfo f in JsonFields.FieldsOf(target.GetType()))
            {
                object json;
                if (!values.TryGetValue(f.Name, out json))
                {
                    continue;
                }
                object converted;
                if (TryConvert(json, f.FieldType, f.GetValue(target), out converted))
                {
                    f.SetValue(target, converted);
                }
            }
            return target;
        }

        /// <summary>Converts a parsed JSON value to a field's type; false leaves the field as it was.</summary>
        private static bool TryConvert(object json, Type type, object existing, out object result)
        {
            result = null;
            if (json == null)
            {
                return false;
            }
            switch (JsonFields.KindOf(type))
            {
                case JsonKind.Number:
                    Number n = json as Number;
                    if (n == null && json is bool)
                    {
                        n = new Number { text = (bool)json ? "1" : "0" };
                    }
                    return n != null && TryNumber(n.text, type, out result);
                case JsonKind.Bool:
                    if (json is bool)
                    {
                        result = json;
                        return true;
                    }
                    Number nb = json as Number;
                    if (nb != null)
                    {
                        double d;
                        result = double.TryParse(nb.text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0;
                        return true;
                    }
                    return false;
                case JsonKind.String:
                    if (json is string)
                    {
                        result = json;
                        return true;
                    }
                    return false;
                case JsonKind.Enum:
                    Number ne = json as Number;
                    object raw;
                    if (ne != null && TryNumber(ne.text, typeof(long), out raw))
                    {
                        result = Enum.ToObject(type, (long)raw);
                        return true;
                    }
                    return false;
                case JsonKind.UnityStruct:
                    List<KeyValuePair<string, object>> members = json as List<KeyValuePair<string, object>>;
                    if (members == null)
                    {
                        return false;
                    }
                    object boxed = existing ?? Activator.CreateInstance(type);
                    foreach (KeyValuePair<string, object> pair in members)
                    {
                        Number nm = pair.Value as Number;
                        object d2;
                        if (nm != null && Array.IndexOf(JsonFields.UnityStructMembers(type), pair.Key) >= 0 && TryNumber(nm.text, typeof(double), out d2))
                        {
                            JsonFields.SetMember(boxed, pair.Key, (double)d2);
                        }
                    }
                    result = boxed;
                    return true;
                case JsonKind.Composite:
                    List<KeyValuePair<string, object>> fields = json as List<KeyValuePair<string, object>>;
                    if (fields == null)
                    {
                        return false;
                    }
                    result = FillComposite(existing ?? JsonFields.NewInstance(type), fields);
                    return true;
                case JsonKind.Array:
                case JsonKind.List:
                    List<object> items = json as List<object>;
                    if (items == null)
                    {
                        return false;
                    }
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    IList list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < items.Count; i++)
                    {
                        object item;
                        if (!TryConvert(items[i], element, null, out item))
                        {
                            item = element.IsValueType ? Activator.CreateInstance(element) : null;
                        }
                        if (type.IsArray)
                        {
                            list[i] = item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                    result = list;
                    return true;
                default:
                    // Engine object references are not restored.
                    return false;
            }
        }

        private static bool TryNumber(string text, Type type, out object result)
        {
            result = null;
            double d;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return false;
            }
            if (type == typeof(float))
            {
                result = (float)d;
                return true;
            }
            if (type == typeof(double))
            {
                result = d;
                return true;
            }
            long l;
            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            {
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    return false;
                }
                l = (long)Math.Truncate(d);
            }
            if (type == typeof(ulong))
            {
                ulong ul;
                result = ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ul) ? ul : unchecked((ulong)l);
                return true;
            }
            if (type == typeof(char))
            {
                result = unchecked((char)l);
                return true;
            }
            try
            {
                result = Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                // A number out of the field's range leaves the field as it was.
                return false;
            }
        }

        /// <summary>Recursive-descent JSON parser: objects become ordered key/value lists, arrays lists.</summary>
        private sealed class Parser
        {
            private readonly string m_Text;
            private int m_Pos;

            public Parser(string text)
            {
                m_Text = text;
            }

            public object ParseDocument()
            {
                object value = ParseValue(0);
                SkipSpace();
                if (m_Pos != m_Text.Length)
                {
                    Fail("unexpected text after the end of the document");
                }
                return value;
            }

            private object ParseValue(int depth)
            {
                if (depth > 512)
                {
                    Fail("nesting too deep");
                }
                SkipSpace();
                if (m_Pos >= m_Text.Length)
                {
                    Fail("unexpected end of the document");
                }
                char c = m_Text[m_Pos];
                if (c == '{')
                {
                    return ParseObject(depth);
                }
                if (c == '[')
                {
                    return ParseArray(depth);
                }
                if (c == '"')
                {
                    return ParseString();
                }
                if (c == '-' || (c >= '0' && c <= '9'))
                {
                    return ParseNumber();
                }
                if (Match("true"))
                {
                    return true;
                }
                if (Match("false"))
                {
                    return false;
                }
                if (Match("null"))
                {
                    return null;
                }
                if (Match("NaN"))
                {
                    return new Number { text = "NaN" };
                }
                if (Match("Infinity"))
                {
                    return new Number { text = "Infinity" };
                }
                Fail("invalid value");
                return null;
            }

            private List<KeyValuePair<string, object>> ParseObject(int depth)
            {
                List<KeyValuePair<string, object>> result = new List<KeyValuePair<string, object>>();
                m_Pos++;
                SkipSpace();
                if (Peek() == '}')
                {
                    m_Pos++;
                    return result;
                }
                while (true)
                {
                    SkipSpace();
                    if (Peek() != '"')
                    {
                        Fail("expected a member name");
                    }
                    string key = ParseString();
                    SkipSpace();
                    if (Peek() != ':')
                    {
                        Fail("expected ':'");
                    }
                    m_Pos++;
                    result.Add(new KeyValuePair<string, object>(key, ParseValue(depth + 1)));
                    SkipSpace();
                    char c = Peek();
                    m_Pos++;
                    if (c == '}')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        Fail("expected ',' or '}'");
                    }
                }
            }

            private List<object> ParseArray(int depth)
            {
                List<object> result = new List<object>();
                m_Pos++;
                SkipSpace();
                if (Peek() == ']')
                {
                    m_Pos++;
                    return result;
                }
                while (true)
                {
                    result.Add(ParseValue(depth + 1));
                    SkipSpace();
                    char c = Peek();
                    m_Pos++;
                    if (c == ']')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        Fail("expected ',' or ']'");
                    }
                }
            }

            private string ParseString()
            {
                StringBuilder sb = new StringBuilder();
                m_Pos++;
                while (true)
                {
                    if (m_Pos >= m_Text.Length)
                    {
                        Fail("unterminated string");
                    }
                    char c = m_Text[m_Pos++];
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (m_Pos >= m_Text.Length)
                    {
                        Fail("unterminated string");
                    }
                    char e = m_Text[m_Pos++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code = 0;
                            if (m_Pos + 4 > m_Text.Length || !int.TryParse(m_Text.Substring(m_Pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            {
                                Fail("invalid \\u escape");
                            }
                            sb.Append((char)code);
                            m_Pos += 4;
                            break;
                        default:
                            Fail("invalid escape");
                            break;
                    }
                }
            }

            private Number ParseNumber()
            {
                int start = m_Pos;
                if (Peek() == '-')
                {
                    m_Pos++;
                    if (Match("Infinity"))
                    {
                        return new Number { text = "-Infinity" };
                    }
                }
                while (m_Pos < m_Text.Length && "0123456789.eE+-".IndexOf(m_Text[m_Pos]) >= 0)
                {
                    m_Pos++;
                }
                string text = m_Text.Substring(start, m_Pos - start);
                double unused;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out unused))
                {
                    Fail("invalid number");
                }
                return new Number { text = text };
            }

            private bool Match(string word)
            {
                if (string.CompareOrdinal(m_Text, m_Pos, word, 0, word.Length) == 0)
                {
                    m_Pos += word.Length;
                    return true;
                }
                return false;
            }

            private char Peek()
            {
                return m_Pos < m_Text.Length ? m_Text[m_Pos] : '\0';
            }

            private void SkipSpace()
            {
                while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
                {
                    m_Pos++;
                }
            }

            private void Fail(string what)
            {
                throw new ArgumentException("JSON parse error: " + what + " (at character " + m_Pos + ").");
            }
        }
    }
}
