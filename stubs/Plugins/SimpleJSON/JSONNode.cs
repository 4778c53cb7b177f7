// Stand-in for SimpleJSON (SimpleJSON.JSONNode): a small JSON parser; the scripts parse a reply and read an int by key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        /// <summary>
        /// A missing key gives null in this stub; SimpleJSON's object node returns a placeholder
        /// node for a missing key instead.
        /// </summary>
        public virtual JSONNode this[string key] => null;

        internal virtual double Number => 0;

        public static implicit operator int(JSONNode node)
        {
            return node == null ? 0 : (int)node.Number;
        }

        /// <summary>
        /// Throws FormatException on text left after the root value; SimpleJSON's parser ignores
        /// such trailing text.
        /// </summary>
        public static JSONNode Parse(string json)
        {
            int i = 0;
            JSONNode node = Reader.Value(json, ref i);
            Reader.SkipSpace(json, ref i);
            if (i != json.Length)
            {
                throw new FormatException("JSON: unexpected text at " + i);
            }
            return node;
        }

        sealed class ObjectNode : JSONNode
        {
            internal readonly Dictionary<string, JSONNode> m_Items = new Dictionary<string, JSONNode>();

            public override JSONNode this[string key] => m_Items.TryGetValue(key, out JSONNode node) ? node : null;
        }

        sealed class ArrayNode : JSONNode
        {
            internal readonly List<JSONNode> m_Items = new List<JSONNode>();
        }

        sealed class StringNode : JSONNode
        {
            readonly string m_Value;

            internal StringNode(string value)
            {
                m_Value = value;
            }

            internal override double Number => double.TryParse(m_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        sealed class NumberNode : JSONNode
        {
            readonly double m_Value;

            internal NumberNode(double value)
            {
                m_Value = value;
            }

            internal override double Number => m_Value;
        }

        sealed class BoolNode : JSONNode
        {
            readonly bool m_Value;

            internal BoolNode(bool value)
            {
                m_Value = value;
            }

            internal override double Number => m_Value ? 1 : 0;
        }

        sealed class NullNode : JSONNode
        {
        }

        static class Reader
        {
            internal static void SkipSpace(string s, ref int i)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                {
                    i++;
                }
            }

            static void Expect(string s, ref int i, char c)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length || s[i] != c)
                {
                    throw new FormatException("JSON: expected '" + c + "' at " + i);
                }
                i++;
            }

            internal static JSONNode Value(string s, ref int i)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length)
                {
                    throw new FormatException("JSON: unexpected end");
                }
                char c = s[i];
                if (c == '{')
                {
                    var node = new ObjectNode();
                    i++;
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == '}')
                    {
                        i++;
                        return node;
                    }
                    while (true)
                    {
                        SkipSpace(s, ref i);
                        if (i >= s.Length || s[i] != '"')
                        {
                            throw new FormatException("JSON: expected a key at " + i);
                        }
                        string key = String(s, ref i);
                        Expect(s, ref i, ':');
                        node.m_Items[key] = Value(s, ref i);
                        SkipSpace(s, ref i);
                        if (i < s.Length && s[i] == ',')
                        {
                            i++;
                            continue;
                        }
                        Expect(s, ref i, '}');
                        return node;
                    }
                }
                if (c == '[')
                {
                    var node = new ArrayNode();
                    i++;
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ']')
                    {
                        i++;
                        return node;
                    }
                    while (true)
                    {
                        node.m_Items.Add(Value(s, ref i));
                        SkipSpace(s, ref i);
                        if (i < s.Length && s[i] == ',')
                        {
                            i++;
                            continue;
                        }
                        Expect(s, ref i, ']');
                        return node;
                    }
                }
                if (c == '"')
                {
                    return new StringNode(String(s, ref i));
                }
                if (Word(s, ref i, "true"))
                {
                    return new BoolNode(true);
                }
                if (Word(s, ref i, "false"))
                {
                    return new BoolNode(false);
                }
                if (Word(s, ref i, "null"))
                {
                    return new NullNode();
                }
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
                {
                    i++;
                }
                if (start == i || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    throw new FormatException("JSON: unexpected character at " + start);
                }
                return new NumberNode(number);
            }

            static bool Word(string s, ref int i, string word)
            {
                if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
                {
                    return false;
                }
                i += word.Length;
                return true;
            }

            static string String(string s, ref int i)
            {
                var sb = new StringBuilder();
                i++;
                while (i < s.Length && s[i] != '"')
                {
                    char c = s[i++];
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (i >= s.Length)
                    {
                        break;
                    }
                    char e = s[i++];
                    switch (e)
                    {
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            i += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
                if (i >= s.Length)
                {
                    throw new FormatException("JSON: unterminated string");
                }
                i++;
                return sb.ToString();
            }
        }
    }
}
