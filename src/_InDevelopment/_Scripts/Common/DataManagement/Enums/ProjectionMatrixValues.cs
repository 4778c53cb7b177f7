/*
 * Serializable holder for a Vector2 scale plus six bounds named left, right, bottom, top, near and
 * far.
 */
using System;
using UnityEngine;

[Serializable]
public struct ProjectionMatrixValues
{
	public Vector2 scale;

	public float left;

	public float right;

	public float bottom;

	public float top;

	public float near;

	public float far;
}
