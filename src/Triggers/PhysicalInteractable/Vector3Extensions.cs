using UnityEngine;

// The plane part of a world position, for the 2D pathfinding.
public static class Vector3Extensions
{
    public static Vector2 XY(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }
}
