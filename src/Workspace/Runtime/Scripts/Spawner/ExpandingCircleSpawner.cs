/*
 * Spawns objects on a ring around this object, one every _spawnTime seconds. The ring's radius
 * grows from _startSize toward _endSize at _expandingSpeed per second. When the radius reaches the
 * end size the whole GameObject deactivates, and enabling it again restarts from the start size. A
 * stop-layer raycast from the centre can block a spawn or move it next to the hit, controlled by
 * _guaranteedSpawnRatio.
 */
using UnityEngine;

public class ExpandingCircleSpawner : ObjectSpawner
{
	public float _ringWidth = 1f;
	public float _startSize = 3f;
	public float _endSize = 10f;
	public float _expandingSpeed = 1f;
	public LayerType _stopAtLayer = LayerType.UNDEFINED;
	public float _spawnTime;

	[HideInInspector]
	public float _size;
	public float _guaranteedSpawnRatio;

	float _spawnTimer;

	protected override void OnEnable()
	{
		_size = _startSize;
		_spawnTimer = 0.0f;
		base.OnEnable();
	}

	void Update()
	{
		// Mathf.Min stops exactly at _endSize, which is what lets the equality check below become
		// true; a _startSize above _endSize snaps down on the first frame.
		_size = Mathf.Min(_size + Time.deltaTime * _expandingSpeed, _endSize);
		_spawnTimer += Time.deltaTime;
		if (_spawnTimer >= _spawnTime)
		{
			_spawnTimer -= _spawnTime;
			SpawnObject();
		}

		// The check comes after the spawn, so the frame that reaches the end size can still spawn
		// once.
		if (_size == _endSize)
			gameObject.SetActive(false);
	}

	protected override GameObject CreateObject()
	{
		// A random unit direction is scaled by the radius plus a jitter of up to half the ring
		// width either way. Example: _size 5, _ringWidth 1 and Random.value 0.9 give a distance of
		// 5.4.
		Vector3 position = transform.position + (Vector3)(Random.insideUnitCircle.normalized * (_size + (Random.value - 0.5f) * _ringWidth));
		bool canSpawn = true;
		if (position != Vector3.zero)
		{
			Vector3 startPosition = transform.position;
			Vector3 direction = position - startPosition;
			RaycastHit2D hit = new RaycastHit2D();
			if (_stopAtLayer != LayerType.UNDEFINED)
			{
				int stopAtLayerMask = 1 << (int)_stopAtLayer;
				hit = Physics2D.Raycast(startPosition, direction.normalized, direction.magnitude, stopAtLayerMask);
				if (hit.collider != null)
				{
					if (_guaranteedSpawnRatio > 0 && Random.value <= _guaranteedSpawnRatio)
						position = hit.point + hit.normal * ((Vector2)startPosition - hit.point).magnitude * Random.value;
					else
						canSpawn = false;
				}
			}

			if (canSpawn)
			{
				return InstantiateObject(position);
			}
		}
		return null;
	}
}
