// Stand-in for TMPro's TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo and TMP_MeshInfo (TextMesh Pro), and the mesh
// generation that fills them: rich-text tags parsed, one character info per parsed character, a monospace quad per visible one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Color32 color;
    }

    public struct TMP_LinkInfo
    {
        internal string m_Id;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => m_Id ?? "";
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Vector2[] uvs0;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                TMP_MeshInfo m = meshInfo[i];
                copy[i] = new TMP_MeshInfo
                {
                    vertexCount = m.vertexCount,
                    vertices = (Vector3[])m.vertices.Clone(),
                    uvs0 = (Vector2[])m.uvs0.Clone(),
                    colors32 = (Color32[])m.colors32.Clone()
                };
            }
            return copy;
        }
    }

    // Glyph metrics are fractions of the point size: every character advances 0.6 em, lines are 1.2 em apart.
    internal sealed class TMP_TextGenerator
    {
        const float k_Advance = 0.6f, k_Ascent = 0.8f, k_Descent = 0.2f, k_LineHeight = 1.2f;

        /// <summary>
        /// Tags named here are accepted and removed from the parsed text but change nothing in the
        /// layout. TextMesh Pro applies them, so bold, italic, margins, offsets and the rest have
        /// no effect here.
        /// </summary>
        static readonly string[] s_StyleTags =
        {
            "b", "i", "u", "s", "mark", "sup", "sub", "nobr", "font", "font-weight", "material", "align", "cspace", "mspace", "voffset",
            "indent", "line-height", "line-indent", "pos", "margin", "rotate", "style", "gradient", "width", "space", "page"
        };
        static readonly Regex s_Attribute = new Regex("([\\w-]+)\\s*=\\s*\"?([^\"\\s]*)\"?");

        struct Glyph
        {
            public char c;
            public float size;
            public Color32 color;
        }

        readonly List<Glyph> m_Glyphs = new List<Glyph>();
        readonly List<TMP_LinkInfo> m_Links = new List<TMP_LinkInfo>();
        readonly Stack<Color32> m_Colors = new Stack<Color32>();
        readonly Stack<float> m_Sizes = new Stack<float>();
        readonly float m_FontSize;
        readonly TMP_SpriteAsset m_Sprites;
        Color32 m_Color;
        float m_Size;
        int m_Alpha = -1, m_Case, m_LinkStart = -1;
        string m_LinkId;
        bool m_NoParse;

        TMP_TextGenerator(float fontSize, Color32 color, TMP_SpriteAsset sprites)
        {
            m_FontSize = m_Size = fontSize;
            m_Color = color;
            m_Sprites = sprites;
        }

        static bool IsVisible(char c) => !char.IsWhiteSpace(c) && c != '\u200B';

        // Fills info and mesh from text laid out in rect; returns the parsed text (tags removed).
        internal static string Generate(string text, float fontSize, Color32 color, TMP_SpriteAsset sprites, Rect rect, TextAlignmentOptions alignment,
            bool wrap, TMP_TextInfo info, Mesh mesh)
        {
            var gen = new TMP_TextGenerator(fontSize, color, sprites);
            gen.Parse(text ?? "");
            gen.Layout(rect, alignment, wrap, color.a, info, mesh);
            var parsed = new StringBuilder(gen.m_Glyphs.Count);
            foreach (Glyph g in gen.m_Glyphs)
            {
                parsed.Append(g.c);
            }
            return parsed.ToString();
        }

        void Parse(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length && (text[i + 1] == 'n' || text[i + 1] == 't'))
                {
                    c = text[++i] == 'n' ? '\n' : '\t';
                }
                else if (c == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i && Tag(text.Substring(i + 1, close - i - 1)))
                    {
                        i = close;
                        continue;
                    }
                }
                Add(m_Case > 0 ? char.ToUpperInvariant(c) : m_Case < 0 ? char.ToLowerInvariant(c) : c);
            }
            if (m_LinkStart >= 0)
            {
                EndLink();
            }
        }

        void Add(char c)
        {
            Color32 col = m_Color;
            if (m_Alpha >= 0)
            {
                col.a = (byte)m_Alpha;
            }
            m_Glyphs.Add(new Glyph { c = c, size = m_Size, color = col });
        }

        void EndLink()
        {
            m_Links.Add(new TMP_LinkInfo { m_Id = m_LinkId, linkTextfirstCharacterIndex = m_LinkStart, linkTextLength = m_Glyphs.Count - m_LinkStart });
            m_LinkStart = -1;
        }

        bool Tag(string tag)
        {
            bool end = tag.StartsWith("/");
            if (end)
            {
                tag = tag.Substring(1);
            }
            int sep = tag.IndexOfAny(new[] { '=', ' ' });
            string name = (sep < 0 ? tag : tag.Substring(0, sep)).Trim().ToLowerInvariant();
            string value = sep < 0 ? "" : tag.Substring(sep + 1).Trim().Trim('"');
            if (m_NoParse)
            {
                return m_NoParse = !(end && name == "noparse");
            }
            switch (name)
            {
                case "noparse":
                    m_NoParse = !end;
                    return true;
                case "color":
                    if (end)
                    {
                        if (m_Colors.Count > 0)
                        {
                            m_Color = m_Colors.Pop();
                        }
                        return true;
                    }
                    if (!TryColor(value, out Color32 col))
                    {
                        return false;
                    }
                    m_Colors.Push(m_Color);
                    m_Color = col;
                    return true;
                case "alpha":
                    if (end)
                    {
                        m_Alpha = -1;
                        return true;
                    }
                    if (value.Length != 3 || value[0] != '#' || !int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int alpha))
                    {
                        return false;
                    }
                    m_Alpha = alpha;
                    return true;
                case "size":
                    if (end)
                    {
                        m_Size = m_Sizes.Count > 0 ? m_Sizes.Pop() : m_FontSize;
                        return true;
                    }
                    return TrySize(value);
                case "link":
                    if (end)
                    {
                        if (m_LinkStart >= 0)
                        {
                            EndLink();
                        }
                        return true;
                    }
                    if (m_LinkStart >= 0)
                    {
                        EndLink();
                    }
                    m_LinkId = value;
                    m_LinkStart = m_Glyphs.Count;
                    return true;
                case "sprite":
                    return !end && Sprite(tag);
                case "br":
                    Add('\n');
                    return true;
                // Small caps become plain uppercase at the current size. TextMesh Pro draws the
                // letters that were lowercase as smaller capitals.
                case "uppercase":
                case "allcaps":
                case "smallcaps":
                    m_Case = end ? 0 : 1;
                    return true;
                case "lowercase":
                    m_Case = end ? 0 : -1;
                    return true;
                default:
                    return Array.IndexOf(s_StyleTags, name) >= 0;
            }
        }

        bool TrySize(string value)
        {
            string number = value.TrimEnd('%').Replace("em", "").Replace("px", "");
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                return false;
            }
            m_Sizes.Push(m_Size);
            m_Size = value.EndsWith("%") ? m_FontSize * v / 100f : value.EndsWith("em") ? m_FontSize * v
                : value.StartsWith("+") || value.StartsWith("-") ? m_FontSize + v : v;
            return true;
        }

        // A sprite is one visible character, U+E000 plus its index in the sprite asset.
        bool Sprite(string tag)
        {
            int index = 0;
            foreach (Match m in s_Attribute.Matches(tag))
            {
                string key = m.Groups[1].Value.ToLowerInvariant(), v = m.Groups[2].Value;
                if ((key == "index" || key == "sprite") && int.TryParse(v, out int i))
                {
                    index = i;
                }
                else if (key == "name" && m_Sprites != null)
                {
                    index = Math.Max(0, m_Sprites.IndexOf(v));
                }
            }
            m_Glyphs.Add(new Glyph { c = (char)(0xE000 + index), size = m_Size, color = new Color32(255, 255, 255, m_Color.a) });
            return true;
        }

        static bool TryColor(string value, out Color32 color)
        {
            color = default;
            string hex = value.StartsWith("#") ? value.Substring(1) : NamedColor(value.ToLowerInvariant());
            if (hex == null)
            {
                return false;
            }
            if (hex.Length == 3 || hex.Length == 4)
            {
                var doubled = new StringBuilder();
                foreach (char ch in hex)
                {
                    doubled.Append(ch, 2);
                }
                hex = doubled.ToString();
            }
            if (hex.Length == 6)
            {
                hex += "FF";
            }
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint u))
            {
                return false;
            }
            color = new Color32((byte)(u >> 24), (byte)(u >> 16), (byte)(u >> 8), (byte)u);
            return true;
        }

        static string NamedColor(string name)
        {
            switch (name)
            {
                case "red": return "FF0000";
                case "lightblue": return "ADD8E6";
                case "blue": return "0000FF";
                case "grey": return "808080";
                case "black": return "000000";
                case "green": return "00FF00";
                case "white": return "FFFFFF";
                case "orange": return "FF8000";
                case "purple": return "A020F0";
                case "yellow": return "FFFF00";
                default: return null;
            }
        }

        void Layout(Rect rect, TextAlignmentOptions alignment, bool wrap, byte baseAlpha, TMP_TextInfo info, Mesh mesh)
        {
            int n = m_Glyphs.Count;
            var starts = new List<int> { 0 };
            float x = 0f;
            int lastSpace = -1, start = 0;
            for (int k = 0; k < n; k++)
            {
                char c = m_Glyphs[k].c;
                if (c == '\n')
                {
                    starts.Add(start = k + 1);
                    x = 0f;
                    continue;
                }
                float w = m_Glyphs[k].size * k_Advance;
                if (wrap && rect.width > 0f && !char.IsWhiteSpace(c) && x + w > rect.width && k > start)
                {
                    starts.Add(start = lastSpace >= start ? lastSpace + 1 : k);
                    x = 0f;
                    for (int j = start; j < k; j++)
                    {
                        x += m_Glyphs[j].size * k_Advance;
                    }
                }
                x += w;
                if (char.IsWhiteSpace(c))
                {
                    lastSpace = k;
                }
            }
            starts.Add(n);

            int lines = starts.Count - 1;
            var widths = new float[lines];
            var sizes = new float[lines];
            float total = 0f;
            int visible = 0;
            for (int l = 0; l < lines; l++)
            {
                float run = 0f;
                for (int k = starts[l]; k < starts[l + 1]; k++)
                {
                    Glyph g = m_Glyphs[k];
                    sizes[l] = Math.Max(sizes[l], g.size);
                    run += g.c == '\n' ? 0f : g.size * k_Advance;
                    if (IsVisible(g.c))
                    {
                        visible++;
                        widths[l] = run;
                    }
                }
                if (sizes[l] == 0f)
                {
                    sizes[l] = m_FontSize;
                }
                total += sizes[l] * k_LineHeight;
            }

            int a = (int)alignment;
            // Only the top, middle and bottom rows and the left, center and right columns are
            // placed as TextMesh Pro places them. Its baseline, midline and capline rows all land
            // at the middle here, and justified and flush text starts at the left edge.
            float top = (a & 1024) != 0 ? rect.yMin + total : (a & (512 | 2048 | 4096 | 8192)) != 0 ? rect.center.y + total / 2f : rect.yMax;
            var chars = new TMP_CharacterInfo[n];
            var vertices = new Vector3[visible * 4];
            var uvs = new Vector2[visible * 4];
            var colors = new Color32[visible * 4];
            int vi = 0;
            for (int l = 0; l < lines; l++)
            {
                float pen = (a & (2 | 32)) != 0 ? rect.center.x - widths[l] / 2f : (a & 4) != 0 ? rect.xMax - widths[l] : rect.xMin;
                float baseline = top - sizes[l];
                for (int k = starts[l]; k < starts[l + 1]; k++)
                {
                    Glyph g = m_Glyphs[k];
                    Color32 col = g.color;
                    col.a = Math.Min(col.a, baseAlpha);
                    bool vis = IsVisible(g.c);
                    chars[k] = new TMP_CharacterInfo { isVisible = vis, vertexIndex = vis ? vi : Math.Max(0, vi - 4), color = col };
                    float w = g.c == '\n' ? 0f : g.size * k_Advance;
                    if (vis)
                    {
                        float y0 = baseline - g.size * k_Descent, y1 = baseline + g.size * k_Ascent;
                        vertices[vi] = new Vector3(pen, y0);
                        vertices[vi + 1] = new Vector3(pen, y1);
                        vertices[vi + 2] = new Vector3(pen + w, y1);
                        vertices[vi + 3] = new Vector3(pen + w, y0);
                        // Each quad maps the whole 0 to 1 UV square because there is no font
                        // atlas. TextMesh Pro points the UVs at the glyph's place in its atlas.
                        uvs[vi] = new Vector2(0f, 0f);
                        uvs[vi + 1] = new Vector2(0f, 1f);
                        uvs[vi + 2] = new Vector2(1f, 1f);
                        uvs[vi + 3] = new Vector2(1f, 0f);
                        colors[vi] = colors[vi + 1] = colors[vi + 2] = colors[vi + 3] = col;
                        vi += 4;
                    }
                    pen += w;
                }
                top -= sizes[l] * k_LineHeight;
            }

            info.characterInfo = chars;
            info.linkInfo = m_Links.ToArray();
            info.linkCount = m_Links.Count;
            info.meshInfo = new[] { new TMP_MeshInfo { mesh = mesh, vertexCount = vi, vertices = vertices, uvs0 = uvs, colors32 = colors } };
            mesh.vertices = (Vector3[])vertices.Clone();
            mesh.uv = (Vector2[])uvs.Clone();
            mesh.colors32 = (Color32[])colors.Clone();
        }
    }
}
