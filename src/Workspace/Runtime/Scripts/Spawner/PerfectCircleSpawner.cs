/*
 * Places each spawned object _spawnDistance away from this object, stepping evenly around a
 * circle; _positionOnCircle counts spawns since the last enable.
 */
using UnityEngine;

public class PerfectCircleSpawner : ObjectSpawner
{
    public float _spawnDistance;
    public float _rotationModifier = 1;

    int _positionOnCircle = 0;

    protected override void OnEnable()
    {
        _positionOnCircle = 0;
        base.OnEnable();
    }

    protected override GameObject CreateObject()
    {
        Vector2 direction = Vector2.up * _spawnDistance;
        // Example: _nbElementPerSpawn 4 and _batchSpawnOnEnable 2 give 8 slots at 45 degree steps,
        // starting straight up and turning counter-clockwise about Z; _rotationModifier scales the
        // step.
        direction = Quaternion.AngleAxis(_rotationModifier * 360 * _positionOnCircle / (_nbElementPerSpawn * _batchSpawnOnEnable), Vector3.forward) * direction;

        _positionOnCircle++;
        Vector3 position = transform.position + (Vector3)direction;
        return InstantiateObject(position);
    }
}
