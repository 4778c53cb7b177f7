/*
 * Casts a ray from the closest target toward this object and spawns just before the first
 * _stopAtLayer hit, backed off by _spawnOffset toward the target; with no hit it spawns at this
 * object's own position.
 */
using UnityEngine;

public class RaycastWorldObjectSpawner : WorldObjectSpawner
{
	public ObjectTarget _startPosition;
	public LayerMask _stopAtLayer;
	public float _spawnOffset;

	protected override Vector3 GetSpawnPosition()
	{
		Vector2 start = _startPosition.GetClosestTarget(transform, float.MaxValue).transform.position;
		Vector2 dir = (Vector2)transform.position - start;
		RaycastHit2D hit = Physics2D.Raycast(start, dir, dir.magnitude, _stopAtLayer);
		if(hit.collider == null)
		{
			return transform.position;
		}
		return hit.point - dir.normalized * _spawnOffset;
	}
}
