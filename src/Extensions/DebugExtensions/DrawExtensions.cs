/*
 * Draws an X of two crossing diagonals in the XY plane around a point; shorter overloads default
 * the duration to one second and the color to red.
 */
using UnityEngine;

namespace DebugExtensions.Drawing
{
	public static class DebugExtensions
	{
		public static void DebugDrawX(this UnityEngine.Object obj, Vector3 position, float size, Color color, float duration)
		{
			Vector3 offset = new Vector3(size, size, 0);
			Debug.DrawLine(position - offset, position + offset, color, duration);
			// Mirrors the offset to (size, -size) so the second diagonal crosses the first.
			offset.y = -size;
			Debug.DrawLine(position - offset, position + offset, color, duration);
		}

		public static void DebugDrawX(this UnityEngine.Object obj, Vector3 position, float size, Color color)
		{
			obj.DebugDrawX(position, size, color, 1f);
		}

		public static void DebugDrawX(this UnityEngine.Object obj, Vector3 position, float size)
		{
			obj.DebugDrawX(position, size, Color.red, 1f);
		}
	}
}
