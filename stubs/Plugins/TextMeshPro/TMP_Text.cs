// Stand-in for TMPro's TMP_Text, TextMeshProUGUI, TextMeshPro and their option enums (TextMesh Pro): the text and its
// settings are kept; the mesh and text info are regenerated from them when read after a change. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        Colors32 = 16
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";
        [SerializeField]
        TMP_FontAsset m_fontAsset;
        [SerializeField]
        float m_fontSize = 36f;
        [SerializeField]
        FontStyles m_fontStyle;
        [SerializeField]
        TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField]
        bool m_enableWordWrapping = true;
        [SerializeField]
        TextOverflowModes m_overflowMode;
        [SerializeField]
        TMP_SpriteAsset m_spriteAsset;
        readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();
        Mesh m_Mesh;
        string m_ParsedText = "";
        Bounds m_Bounds;
        Rect m_LayoutRect;
        bool m_Dirty = true;

        public virtual string text
        {
            get => m_text;
            set => Set(ref m_text, value);
        }

        public override Color color
        {
            get => base.color;
            set
            {
                m_Dirty |= base.color != value;
                base.color = value;
            }
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => Set(ref m_fontAsset, value);
        }

        public float fontSize
        {
            get => m_fontSize;
            set => Set(ref m_fontSize, value);
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => Set(ref m_fontStyle, value);
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => Set(ref m_textAlignment, value);
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => Set(ref m_enableWordWrapping, value);
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set => Set(ref m_overflowMode, value);
        }

        public TMP_SpriteAsset spriteAsset
        {
            get => m_spriteAsset;
            set => Set(ref m_spriteAsset, value);
        }

        /// <summary>
        /// Reading textInfo, bounds, mesh or GetParsedText here first regenerates everything if the
        /// text, a setting, the color or the rect size has changed since the last build. In
        /// TextMesh Pro these return whatever the last rebuild or ForceMeshUpdate left.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                Refresh();
                return m_TextInfo;
            }
        }

        public Bounds bounds
        {
            get
            {
                Refresh();
                return m_Bounds;
            }
        }

        public Mesh mesh
        {
            get
            {
                Refresh();
                return m_Mesh;
            }
        }

        void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                m_Dirty = true;
            }
        }

        Rect LayoutRect => rectTransform != null ? rectTransform.rect : default;

        void Refresh()
        {
            if (m_Dirty || m_Mesh == null || !LayoutRect.Equals(m_LayoutRect))
            {
                ForceMeshUpdate();
            }
        }

        public void ForceMeshUpdate()
        {
            if (m_Mesh == null)
            {
                m_Mesh = new Mesh();
            }
            m_LayoutRect = LayoutRect;
            m_ParsedText = TMP_TextGenerator.Generate(m_text, m_fontSize, color, m_spriteAsset, m_LayoutRect, m_textAlignment, m_enableWordWrapping, m_TextInfo, m_Mesh);
            m_Bounds = BoundsOf(m_Mesh.vertices);
            m_Dirty = false;
        }

        static Bounds BoundsOf(Vector3[] vertices)
        {
            if (vertices.Length == 0)
            {
                return default;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
            {
                b.Encapsulate(v);
            }
            return b;
        }

        public string GetParsedText()
        {
            Refresh();
            return m_ParsedText;
        }

        /// <summary>
        /// Only Colors32 is applied, copying meshInfo colors onto the mesh. TextMesh Pro also
        /// uploads vertices and UVs for their own flags and passes the mesh to its renderer, which
        /// does not happen here.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
            foreach (TMP_MeshInfo info in m_TextInfo.meshInfo)
            {
                if ((flags & TMP_VertexDataUpdateFlags.Colors32) != 0 && info.mesh != null)
                {
                    info.mesh.colors32 = (Color32[])info.colors32.Clone();
                }
            }
        }

        // The mesh a caller edited is the one shown: only its bounds matter here.
        public virtual void UpdateGeometry(Mesh mesh, int index)
        {
            if (mesh != null && mesh == m_Mesh)
            {
                m_Bounds = BoundsOf(mesh.vertices);
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
