// Stand-in for UnityEngine.U2D sprite shapes (Unity engine): the spline's control points and tangents
// kept and handed back; the shape's mesh is not generated.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode
    {
        Linear = 0,
        Continuous = 1,
        Broken = 2
    }

    public class Spline
    {
        struct ControlPoint
        {
            public Vector3 position, leftTangent, rightTangent;
            public ShapeTangentMode mode;
            public float height;
        }

        readonly List<ControlPoint> m_Points = new List<ControlPoint>();

        public void Clear() => m_Points.Clear();

        public int GetPointCount() => m_Points.Count;

        /// <summary>
        /// Accepts a point at any position here, whereas Unity's Spline throws when the new point
        /// lies too close to a neighbouring point.
        /// </summary>
        public void InsertPointAt(int index, Vector3 point) => m_Points.Insert(index, new ControlPoint { position = point, height = 1f });

        public Vector3 GetPosition(int index) => m_Points[index].position;

        public void SetPosition(int index, Vector3 point) => Edit(index, (ref ControlPoint p) => p.position = point);

        public Vector3 GetLeftTangent(int index) => m_Points[index].leftTangent;

        public void SetLeftTangent(int index, Vector3 tangent) => Edit(index, (ref ControlPoint p) => p.leftTangent = tangent);

        public Vector3 GetRightTangent(int index) => m_Points[index].rightTangent;

        public void SetRightTangent(int index, Vector3 tangent) => Edit(index, (ref ControlPoint p) => p.rightTangent = tangent);

        public ShapeTangentMode GetTangentMode(int index) => m_Points[index].mode;

        public void SetTangentMode(int index, ShapeTangentMode mode) => Edit(index, (ref ControlPoint p) => p.mode = mode);

        public void SetHeight(int index, float value) => Edit(index, (ref ControlPoint p) => p.height = value);

        delegate void Change(ref ControlPoint point);

        void Edit(int index, Change change)
        {
            ControlPoint p = m_Points[index];
            change(ref p);
            m_Points[index] = p;
        }
    }

    [RequireComponent(typeof(SpriteShapeRenderer))]
    public class SpriteShapeController : MonoBehaviour
    {
        public Spline spline { get; } = new Spline();

        public bool isDirty { get; set; }

        public int splineDetail { get; set; } = 16;

        public SpriteShapeRenderer spriteShapeRenderer => GetComponent<SpriteShapeRenderer>();
    }

    public class SpriteShapeRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }
}
