// Stand-in for UnityEngine.Renderer and its kinds (Unity engine): sprite, mesh, line, trail renderers,
// sorting, materials and property blocks kept and handed back; bounds computed from the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly List<string> s_SortingLayers = new List<string> { "Default" };
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        PropertySheet m_Block = new PropertySheet();
        string m_SortingLayer = "Default";

        public bool enabled { get; set; } = true;

        public bool forceRenderingOff { get; set; }

        public int sortingOrder { get; set; }

        public uint renderingLayerMask { get; set; } = 1;

        public string sortingLayerName
        {
            get => m_SortingLayer;
            set => m_SortingLayer = value ?? "Default";
        }

        public int sortingLayerID
        {
            get => LayerId(m_SortingLayer);
            set => m_SortingLayer = LayerName(value);
        }

        internal static string LayerName(int id) => id >= 0 && id < s_SortingLayers.Count ? s_SortingLayers[id] : "Default";

        internal static int LayerId(string name)
        {
            int id = s_SortingLayers.IndexOf(name);
            if (id < 0)
            {
                s_SortingLayers.Add(name);
                id = s_SortingLayers.Count - 1;
            }
            return id;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = (Material[])(value ?? new Material[0]).Clone();
                m_Instanced = false;
            }
        }

        public Material material
        {
            get => materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Materials = System.Array.ConvertAll(m_Materials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new PropertySheet();
            if (properties != null)
            {
                m_Block.CopyFrom(properties.Sheet);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Sheet.Clear();
            dest.Sheet.CopyFrom(m_Block);
        }

        /// <summary>
        /// Line, trail and mask renderers don't override this, so in this stub their bounds are a
        /// zero-size point at the transform's position; in Unity, a line or trail renderer's bounds
        /// enclose the points it draws.
        /// </summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                var world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(m.MultiplyPoint3x4(local.center + corner));
                }
                return world;
            }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum SpriteTileMode
    {
        Continuous = 0,
        Adaptive = 1
    }

    public sealed class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Vector2 m_Size;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple)
                {
                    m_Size = value.bounds.size;
                }
            }
        }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public SpriteDrawMode drawMode { get; set; }

        public SpriteTileMode tileMode { get; set; }

        public float adaptiveModeThreshold { get; set; } = 0.5f;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Bounds LocalBounds
        {
            get
            {
                if (m_Sprite == null)
                {
                    return base.LocalBounds;
                }
                if (drawMode == SpriteDrawMode.Simple)
                {
                    Bounds b = m_Sprite.bounds;
                    return new Bounds(new Vector3(flipX ? -b.center.x : b.center.x, flipY ? -b.center.y : b.center.y, b.center.z), b.size);
                }
                return new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? base.LocalBounds;
    }

    public sealed class SpriteMask : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Owned;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                m_Owned = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_Owned)
                {
                    m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set => sharedMesh = value;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float widthMultiplier { get; set; } = 1f;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;
    }

    public sealed class Font : Object
    {
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
