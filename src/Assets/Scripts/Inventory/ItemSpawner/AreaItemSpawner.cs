/*
 * Spawns an item pickup at a random point inside the _area collider.
 */
using UnityEngine;

public class AreaItemSpawner : ItemSpawner
{
	public Collider2D _area;

	private const int MAX_ITER = 20;

	public override ItemPickup Spawn(ItemData item, int quantity = 1)
	{
		ItemPickup p = CreateItemPickup(item, quantity);
		p.transform.position = GetRandomPointInCollider(_area);

		return p;
	}

	Vector3 GetRandomPointInCollider(Collider2D col)
	{
		// Draws points in the collider's bounding box, up to MAX_ITER (20) tries, and keeps the
		// first point the collider actually contains.
		for (int iter = 0; iter < MAX_ITER; iter++)
		{
			float xVal = Random.Range(col.bounds.min.x, col.bounds.max.x);
			float yVal = Random.Range(col.bounds.min.y, col.bounds.max.y);
			Vector3 sample = new Vector3(xVal, yVal, col.transform.position.z);

			if (col.OverlapPoint(sample))
			{
				return sample;
			}
		}
		// After 20 misses the pickup is placed at the world origin.
		return Vector3.zero;
	}
}
