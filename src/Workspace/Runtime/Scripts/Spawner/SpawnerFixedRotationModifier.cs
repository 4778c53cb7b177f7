/*
 * Replaces the spawned object's rotation with the turn that takes _baseDirection to
 * _fixedDirection, ignoring its previous rotation. With the defaults, right to down, that is a 90
 * degree clockwise turn about Z. When _rotationRandomness is positive, a random extra Z turn
 * within that many degrees either way is added.
 */
using UnityEngine;

public class SpawnerFixedRotationModifier : SpawnerModifier
{
    public Vector2 _baseDirection = Vector2.right;
    public Vector2 _fixedDirection = Vector2.down;
    [Tooltip("Apply an additional random rotation between -rotationRandomness and +rotationRandomness (in degrees)")]
    public float _rotationRandomness;

    public override void ModifySpawnedObject(GameObject spawnedObject)
    {
        Quaternion rotation = Quaternion.FromToRotation(_baseDirection, _fixedDirection);
        spawnedObject.transform.rotation = rotation;

        if (_rotationRandomness > 0)
        {
            spawnedObject.transform.Rotate(new Vector3(0, 0, 1), Mathf.Lerp(-_rotationRandomness, _rotationRandomness, Random.value));
        }
    }
}
