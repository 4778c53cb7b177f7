// Stand-in for UnityEngine.Collider2D and its Box, Circle, Capsule, Edge and Polygon kinds, and PlatformEffector2D
// (Unity engine): shapes placed in the world by their transform, with the per-collider queries and contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        Vector2 m_Offset;
        bool m_ShapesValid;
        Matrix4x4 m_ShapesMatrix;
        List<Shape2D> m_Shapes;
        internal (Vector2 min, Vector2 max) m_Box;

        protected Collider2D()
        {
            Physics2D.Register(this);
        }

        public bool isTrigger { get; set; }

        public bool usedByEffector { get; set; }

        public Vector2 offset
        {
            get => m_Offset;
            set => Changed(ref m_Offset, value);
        }

        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;

        internal bool IsLive => !m_Destroyed && m_Enabled && gameObject != null && gameObject.activeInHierarchy && gameObject.scene.isLoaded;

        internal void Changed<T>(ref T field, T value)
        {
            field = value;
            m_ShapesValid = false;
        }

        internal abstract void AddShapes(Matrix4x4 m, List<Shape2D> shapes);

        // The world shapes, kept until the transform's matrix or a shape value changes.
        internal List<Shape2D> WorldShapes()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            if (!m_ShapesValid || !m.Equals(m_ShapesMatrix))
            {
                m_Shapes = new List<Shape2D>();
                AddShapes(m, m_Shapes);
                m_ShapesMatrix = m;
                m_ShapesValid = true;
                m_Box = Physics2D.Box(m_Shapes);
            }
            return m_Shapes;
        }

        internal static Vector2 Point(Matrix4x4 m, Vector2 local) => m.MultiplyPoint3x4(local);

        public Bounds bounds
        {
            get
            {
                if (WorldShapes().Count == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var (min, max) = m_Box;
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z), max - min);
            }
        }

        public bool OverlapPoint(Vector2 point) => WorldShapes().Any(s => Geometry2D.Distance(s.P, point, out _, out _) <= s.R);

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            List<Shape2D> mine = WorldShapes();
            Rigidbody2D body = attachedRigidbody;
            return Physics2D.Fill(Physics2D.Overlapping(mine, contactFilter, c => c != this && (body == null || c.attachedRigidbody != body) && !Physics2D.GetIgnoreCollision(this, c)), results);
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            Rigidbody2D body = attachedRigidbody;
            Vector2 origin = bounds.center;
            List<Shape2D> mine = WorldShapes().Select(s => new Shape2D(s.R, s.P.Select(p => p - origin).ToArray())).ToList();
            return Physics2D.Fill(Physics2D.CastAll(mine, origin, direction, distance, contactFilter, c => c != this && (body == null || c.attachedRigidbody != body) && !Physics2D.GetIgnoreCollision(this, c)), results);
        }

        internal IEnumerable<(Collider2D other, Vector2 normal, bool trigger)> Contacts(ContactFilter2D filter) =>
            Physics2D.ContactsOf(this).Where(c => filter.Passes(c.other, c.trigger, c.normal));

        public int GetContacts(ContactFilter2D contactFilter, Collider2D[] colliders) => Physics2D.Fill(Contacts(contactFilter).Select(c => c.other), colliders);

        public int GetContacts(ContactFilter2D contactFilter, ContactPoint2D[] contacts) =>
            Physics2D.Fill(Contacts(contactFilter).Select(c => new ContactPoint2D { m_Collider = c.other, m_Normal = c.normal }), contacts);

        public bool IsTouching(ContactFilter2D contactFilter) => Contacts(contactFilter).Any();

        public bool IsTouchingLayers(int layerMask = -1) => Physics2D.ContactsOf(this).Any(c => (layerMask & (1 << c.other.gameObject.layer)) != 0);
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set => Changed(ref m_Size, value);
        }

        internal override void AddShapes(Matrix4x4 m, List<Shape2D> shapes)
        {
            Vector2 h = size / 2f;
            shapes.Add(new Shape2D(0f, Point(m, offset - h), Point(m, offset + new Vector2(h.x, -h.y)), Point(m, offset + h), Point(m, offset + new Vector2(-h.x, h.y))));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;

        public float radius
        {
            get => m_Radius;
            set => Changed(ref m_Radius, value);
        }

        internal override void AddShapes(Matrix4x4 m, List<Shape2D> shapes)
        {
            Vector3 scale = transform.lossyScale;
            shapes.Add(new Shape2D(radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)), Point(m, offset)));
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set => Changed(ref m_Size, value);
        }

        internal override void AddShapes(Matrix4x4 m, List<Shape2D> shapes)
        {
            // The capsule is always vertical here, with its radius from size.x and scale.x only;
            // Unity also has a horizontal direction, where the radius comes from size.y.
            float r = size.x / 2f, h = Mathf.Max(0f, size.y / 2f - r);
            shapes.Add(new Shape2D(r * Mathf.Abs(transform.lossyScale.x), Point(m, offset + Vector2.up * h), Point(m, offset - Vector2.up * h)));
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => Changed(ref m_Points, value == null || value.Length < 2 ? m_Points : (Vector2[])value.Clone());
        }

        public int pointCount => m_Points.Length;

        internal override void AddShapes(Matrix4x4 m, List<Shape2D> shapes)
        {
            for (int i = 0; i + 1 < m_Points.Length; i++)
            {
                shapes.Add(new Shape2D(0f, Point(m, offset + m_Points[i]), Point(m, offset + m_Points[i + 1])));
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(0f, 0.5f), new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => Changed(ref m_Points, (Vector2[])(value ?? Array.Empty<Vector2>()).Clone());
        }

        internal override void AddShapes(Matrix4x4 m, List<Shape2D> shapes)
        {
            if (m_Points.Length > 0)
            {
                Geometry2D.Polygon(m_Points.Select(p => Point(m, offset + p)).ToList(), shapes);
            }
        }
    }

    public class PlatformEffector2D : Behaviour
    {
        public bool useOneWay { get; set; } = true;

        public bool useColliderMask { get; set; } = true;

        public float surfaceArc { get; set; } = 180f;

        public float sideArc { get; set; }
    }
}
