/*
 * Sets the spawned object's Rigidbody2D velocity, so that object needs a Rigidbody2D. The
 * direction is a random blend of _directionMin and _directionMax, rotated by this transform and
 * normalized, and the speed is random between _minVelocity and _maxVelocity.
 */
using UnityEngine;

public class SpawnerDirectionVelocityModifier : SpawnerModifier
{
	public float _minVelocity = 5f;
	public float _maxVelocity = 10f;
	public Vector2 _directionMin = Vector2.right;
	public Vector2 _directionMax = Vector2.right;

	public override void ModifySpawnedObject(GameObject spawnedObject)
	{
		Vector2 dir = Vector2.Lerp(_directionMin, _directionMax, Random.value);
		dir = transform.rotation * dir;
		dir.Normalize();
		spawnedObject.GetComponent<Rigidbody2D>().velocity = dir * Mathf.Lerp(_minVelocity, _maxVelocity, Random.value);
	}
}
