// Stand-in for UnityEngine.Mesh (Unity engine): vertex, index, uv and colour arrays kept in memory,
// with real bounds and normals recalculation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }

        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_Uv.Clone();
            set => m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = (Color[])(value ?? new Color[0]).Clone();
        }

        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray();
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            // No index is checked against vertexCount, whereas Unity rejects triangles that point
            // past the vertices.
            set => m_Triangles = (int[])(value ?? new int[0]).Clone();
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept and other channels are dropped, whereas Unity stores them as
            // further UV sets.
            if (channel == 0)
            {
                uv = uvs.ToArray();
            }
        }

        /// <summary>
        /// The submesh index is ignored and the whole index list is replaced, whereas Unity sets
        /// only that submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            m_Normals = normals;
        }

        internal Mesh Copy()
        {
            var copy = new Mesh { name = name + " Instance" };
            copy.m_Vertices = m_Vertices;
            copy.m_Normals = m_Normals;
            copy.m_Uv = m_Uv;
            copy.m_Colors = m_Colors;
            copy.m_Triangles = m_Triangles;
            copy.bounds = bounds;
            return copy;
        }
    }
}
