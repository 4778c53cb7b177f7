// Stand-in internals for Unity's 2D physics (Unity engine): world shapes as convex hulls with a radius, and the
// distance, overlap and cast tests that the queries and the contact pass are built on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct Shape2D
    {
        public Vector2[] P;
        public float R;

        public Shape2D(float radius, params Vector2[] points)
        {
            P = Geometry2D.Hull(points);
            R = radius;
        }
    }

    internal static class Geometry2D
    {
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        // Convex hull in counter-clockwise order; one point for a circle, two for a segment.
        public static Vector2[] Hull(IList<Vector2> points)
        {
            var p = new List<Vector2>(points);
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            if (p.Count == 1)
            {
                return p.ToArray();
            }
            var h = new Vector2[p.Count * 2];
            int k = 0;
            for (int i = 0; i < p.Count; i++)
            {
                while (k >= 2 && Cross(h[k - 1] - h[k - 2], p[i] - h[k - 2]) <= 0f)
                {
                    k--;
                }
                h[k++] = p[i];
            }
            for (int i = p.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(h[k - 1] - h[k - 2], p[i] - h[k - 2]) <= 0f)
                {
                    k--;
                }
                h[k++] = p[i];
            }
            var hull = new Vector2[k - 1];
            Array.Copy(h, hull, k - 1);
            return hull.Length == 2 && (hull[1] - hull[0]).sqrMagnitude < 1e-12f ? new[] { hull[0] } : hull;
        }

        static Vector2 OnSegment(Vector2 a, Vector2 b, Vector2 q)
        {
            Vector2 e = b - a;
            float len = e.sqrMagnitude;
            return len < 1e-12f ? a : a + e * Mathf.Clamp01(Vector2.Dot(q - a, e) / len);
        }

        static Vector2 OutwardNormal(Vector2 a, Vector2 b)
        {
            Vector2 e = (b - a).normalized;
            return new Vector2(e.y, -e.x);
        }

        // Signed distance from q to the hull (negative inside), the nearest boundary point and the outward normal there.
        public static float Distance(Vector2[] h, Vector2 q, out Vector2 closest, out Vector2 normal)
        {
            float best = float.MaxValue;
            closest = h[0];
            normal = Vector2.up;
            bool inside = h.Length >= 3;
            int edge = 0;
            for (int i = 0; i < h.Length; i++)
            {
                Vector2 a = h[i], b = h[(i + 1) % h.Length];
                if (inside && Cross(b - a, q - a) < 0f)
                {
                    inside = false;
                }
                Vector2 c = OnSegment(a, b, q);
                float d = (q - c).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    closest = c;
                    edge = i;
                }
            }
            best = Mathf.Sqrt(best);
            if (inside)
            {
                normal = OutwardNormal(h[edge], h[(edge + 1) % h.Length]);
                return -best;
            }
            if (best > 1e-7f)
            {
                normal = (q - closest) / best;
            }
            else if (h.Length >= 2)
            {
                normal = OutwardNormal(h[edge], h[(edge + 1) % h.Length]);
            }
            return best;
        }

        static Vector2[] Minkowski(Vector2[] a, Vector2[] b)
        {
            var points = new List<Vector2>(a.Length * b.Length);
            foreach (Vector2 p in a)
            {
                foreach (Vector2 s in b)
                {
                    points.Add(p - s);
                }
            }
            return Hull(points);
        }

        // How far apart two shapes are (negative when they overlap), with the normal pointing from b towards a.
        public static float Separation(Shape2D a, Shape2D b, out Vector2 normal)
        {
            float d = Distance(Minkowski(a.P, b.P), Vector2.zero, out _, out Vector2 n);
            normal = -n;
            return d - a.R - b.R;
        }

        public static Vector2 ClosestPoint(Shape2D s, Vector2 q)
        {
            float d = Distance(s.P, q, out Vector2 c, out Vector2 n);
            return d <= s.R ? q : c + n * s.R;
        }

        // Sweeps shape s (placed relative to origin) from origin along the unit direction dir, against target t.
        public static bool Cast(Shape2D s, Vector2 origin, Vector2 dir, float max, Shape2D t, out float hitT, out Vector2 normal)
        {
            Vector2[] h = Minkowski(t.P, s.P);
            float r = s.R + t.R;
            hitT = float.MaxValue;
            float d = Distance(h, origin, out _, out normal);
            if (d <= r)
            {
                hitT = 0f;
                normal = dir == Vector2.zero ? normal : -dir;
                return true;
            }
            for (int i = 0; h.Length >= 2 && i < h.Length; i++)
            {
                Vector2 a = h[i], b = h[(i + 1) % h.Length], n = OutwardNormal(a, b);
                float denom = Vector2.Dot(dir, n);
                if (denom >= 0f)
                {
                    continue;
                }
                float k = Vector2.Dot(a + n * r - origin, n) / denom;
                Vector2 e = b - a;
                float along = Vector2.Dot(origin + dir * k - a - n * r, e) / e.sqrMagnitude;
                if (k >= -1e-4f && k < hitT && along >= 0f && along <= 1f) // a shape resting on the edge (k a rounding below 0) touches it
                {
                    hitT = Mathf.Max(k, 0f);
                    normal = n;
                }
            }
            for (int i = 0; r > 0f && i < h.Length; i++)
            {
                Vector2 m = origin - h[i];
                float b = Vector2.Dot(m, dir), disc = b * b - (m.sqrMagnitude - r * r);
                float k = disc < 0f ? -1f : -b - Mathf.Sqrt(disc);
                if (k >= 0f && k < hitT)
                {
                    hitT = k;
                    normal = (origin + dir * k - h[i]) / r;
                }
            }
            return hitT <= max;
        }

        // Splits a simple polygon into convex triangles (ear clipping), or keeps it whole when it is convex.
        public static void Polygon(List<Vector2> poly, List<Shape2D> shapes)
        {
            float area = 0f;
            for (int i = 0; i < poly.Count; i++)
            {
                area += Cross(poly[i], poly[(i + 1) % poly.Count]);
            }
            if (area < 0f)
            {
                poly.Reverse();
            }
            bool convex = true;
            for (int i = 0; i < poly.Count && convex; i++)
            {
                convex = Cross(poly[(i + 1) % poly.Count] - poly[i], poly[(i + 2) % poly.Count] - poly[(i + 1) % poly.Count]) >= 0f;
            }
            if (convex || poly.Count <= 3)
            {
                shapes.Add(new Shape2D(0f, poly.ToArray()));
                return;
            }
            var left = new List<Vector2>(poly);
            for (int guard = 0; left.Count > 3 && guard < poly.Count * poly.Count; guard++)
            {
                for (int i = 0; i < left.Count; i++)
                {
                    Vector2 a = left[(i + left.Count - 1) % left.Count], b = left[i], c = left[(i + 1) % left.Count];
                    if (Cross(b - a, c - b) <= 0f || left.Exists(p => p != a && p != b && p != c && Cross(b - a, p - a) >= 0f && Cross(c - b, p - b) >= 0f && Cross(a - c, p - c) >= 0f))
                    {
                        continue;
                    }
                    shapes.Add(new Shape2D(0f, a, b, c));
                    left.RemoveAt(i);
                    break;
                }
            }
            shapes.Add(new Shape2D(0f, left.ToArray()));
        }
    }
}
