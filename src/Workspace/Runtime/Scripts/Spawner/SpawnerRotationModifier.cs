/*
 * Turns the spawned object so that _baseDirection points at the target closest to it, then adds an
 * optional random Z turn. The direction is a Vector3 difference, so a Z offset between the object
 * and the target also shapes the rotation.
 */
using UnityEngine;

public class SpawnerRotationModifier : SpawnerModifier
{
	public ObjectTarget _target;
	public Vector2 _baseDirection = Vector2.right;
	[Tooltip("Apply an additional random rotation between -rotationRandomness and +rotationRandomness (in degrees)")]
	public float _rotationRandomness;

	public override void ModifySpawnedObject(GameObject spawnedObject)
	{
		GameObject target = _target.GetClosestTarget(spawnedObject.transform, float.MaxValue);
		Quaternion rotation = Quaternion.FromToRotation(_baseDirection, target.transform.position - spawnedObject.transform.position);
		spawnedObject.transform.rotation = rotation;

		if(_rotationRandomness > 0)
		{
			spawnedObject.transform.Rotate(new Vector3(0, 0, 1), Mathf.Lerp(-_rotationRandomness, _rotationRandomness, Random.value));
		}
	}
}
