/*
 * Triangulate walks a list of remaining indices ordered counter-clockwise, whatever the input
 * winding. It repeatedly tests the corner at each remaining point; when the corner is an ear, it
 * emits the triangle and removes the middle point, until two points remain. A guard of twice the
 * remaining count stops the loop when no ear turns up, as with self-intersecting or degenerate
 * input, so the result may then cover only part of the polygon.
 */
using System.Collections.Generic;
using UnityEngine;

// Splits a simple polygon (its points in order, either winding) into triangles by ear clipping; returns the
// indices of the points, three per triangle, wound like the polygon.
public class Triangulator
{
    private readonly List<Vector2> _points;

    public Triangulator(Vector2[] points)
    {
        _points = new List<Vector2>(points);
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
        int n = _points.Count;
        if (n < 3)
        {
            return indices.ToArray();
        }
        List<int> remaining = new List<int>();
        // The shoelace sum is positive for counter-clockwise points; clockwise input is walked
        // backwards.
        bool counterClockwise = Area() > 0f;
        for (int v = 0; v < n; v++)
        {
            remaining.Add(counterClockwise ? v : n - 1 - v);
        }
        int guard = 2 * n;
        for (int v = n - 1; remaining.Count > 2;)
        {
            if (guard-- <= 0)
            {
                break;
            }
            int u = v % remaining.Count;
            v = (u + 1) % remaining.Count;
            int w = (v + 1) % remaining.Count;
            if (IsEar(u, v, w, remaining))
            {
                indices.Add(remaining[u]);
                indices.Add(remaining[v]);
                indices.Add(remaining[w]);
                remaining.RemoveAt(v);
                // The guard resets after each clipped ear; if no ear is found in 2·count tries,
                // the loop gives up.
                guard = 2 * remaining.Count;
            }
        }
        if (!counterClockwise)
        {
            // Reversing the whole list flips each triangle back to the input's winding.
            indices.Reverse();
        }
        return indices.ToArray();
    }

    float Area()
    {
        float area = 0f;
        for (int p = _points.Count - 1, q = 0; q < _points.Count; p = q++)
        {
            area += _points[p].x * _points[q].y - _points[q].x * _points[p].y;
        }
        return area * 0.5f;
    }

    bool IsEar(int u, int v, int w, List<int> remaining)
    {
        Vector2 a = _points[remaining[u]], b = _points[remaining[v]], c = _points[remaining[w]];
        // The corner must turn left (cross product above 1e-6) to be convex; collinear and reflex
        // corners are not ears.
        if ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) <= 1e-6f)
        {
            return false;
        }
        for (int p = 0; p < remaining.Count; p++)
        {
            // No other remaining point may lie inside the candidate triangle or on its edges.
            if (p != u && p != v && p != w && Inside(a, b, c, _points[remaining[p]]))
            {
                return false;
            }
        }
        return true;
    }

    static bool Inside(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
    {
        float ab = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        float bc = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
        float ca = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
        // For a counter-clockwise triangle, the point is inside when it lies left of or on all
        // three edges.
        return ab >= 0f && bc >= 0f && ca >= 0f;
    }
}
