/*
 * Serializable plant animation tuning: a minimum and maximum scale, lerp speeds for scale and
 * rotation, and a rotation angle.
 */
using System;

[Serializable]
public struct PlantAnimation
{
	public float minPlantScale;

	public float maxPlantScale;

	public float plantLerpScaleSpeed;

	public float plantLerpRotationSpeed;

	public float plantRotationAngle;
}
