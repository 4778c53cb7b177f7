/*
 * Spawns at the target that ObjectTarget reports as closest to this object, optionally led ahead
 * along its Rigidbody2D velocity, plus a random offset within _randomRadius. Update spawns on a
 * fixed interval only while _spawnTime is positive. SetSpawnTime changes the interval at runtime,
 * and setting it to 0 or below stops timed spawning.
 */
using UnityEngine;

public class OnTargetObjectSpawner : ObjectSpawner
{
    public ObjectTarget _target;
    public float _leadTime;
    public float _randomRadius;
    public float _spawnTime;
	public float _maxLeadVelocity = 10f;

	float _spawnTimer;

    protected override void OnEnable()
    {
        base.OnEnable();
		_spawnTimer = 0f;
    }

    void Update()
    {
		if(_spawnTime > 0)
		{
			_spawnTimer += Time.deltaTime;
			if(_spawnTimer >= _spawnTime)
			{
				_spawnTimer -= _spawnTime;
				SpawnObject();
			}
		}
    }

    protected override GameObject CreateObject()
    {
        GameObject target = _target.GetClosestTarget(transform, float.MaxValue);
        Vector2 position = (Vector2)target.transform.position;

        // The lead is the movement direction times the speed capped at _maxLeadVelocity, times
        // _leadTime. Example: speed 20, cap 10 and lead 0.5 put the point 5 units ahead; a
        // negative lead time puts it behind.
        if (_leadTime != 0)
        {
			Rigidbody2D rigidbody = target.GetComponent<Rigidbody2D>();
			if(rigidbody != null)
				position += rigidbody.velocity.normalized * Mathf.Min(_maxLeadVelocity, rigidbody.velocity.magnitude) * _leadTime;
        }
        return InstantiateObject(position + _randomRadius * Random.insideUnitCircle);
    }

    public void SetSpawnTime(float spawnTime)
    {
        _spawnTime = spawnTime;
    }
}
