/*
 * Sets a spawned object's velocity away from this spawner, with a speed between the min and max.
 * _directionRandomness is a fraction of a full turn: 0 sends it straight outward, 0.5 spreads it
 * within 90 degrees either way, and 1 or more gives a fully random direction.
 */
using UnityEngine;

public class SpawnerVelocityModifier : SpawnerModifier
{
	public float _minVelocity = 5f;
	public float _maxVelocity = 10f;
	public float _directionRandomness;

	public override void ModifySpawnedObject(GameObject spawnedObject)
	{
		Vector2 dir;
		if(_directionRandomness < 1f)
		{
			// If the object spawns exactly on the spawner, normalizing leaves a zero vector and
			// the velocity is zero.
			dir = (Vector2)(spawnedObject.transform.position - transform.position);
			dir.Normalize();
			if (_directionRandomness > 0f)
			{
				dir = Quaternion.Euler(0f, 0f, (0.5f - Random.value) * _directionRandomness * 360f) * dir;
			}
		}
		else
		{
			dir = Random.insideUnitCircle.normalized;
		}

		spawnedObject.GetComponent<Rigidbody2D>().velocity = dir * (_minVelocity + (_maxVelocity - _minVelocity) * Random.value);
	}
}
