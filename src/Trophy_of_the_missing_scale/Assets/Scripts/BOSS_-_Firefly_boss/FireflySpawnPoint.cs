/*
 * Settings for one firefly spawn point; the component only holds data and runs no code of its own.
 */
using UnityEngine;

public class FireflySpawnPoint : MonoBehaviour
{
    [Tooltip("Spawned here instead of the swarm's pooled firefly")]
    public GameObject FireflyPrefabOverride;
    public float Ymovement;
    public float movementCooldown;
    public bool _isCrazyFirefly;
    public bool useMovementOverride;
    public float movementMultiplierOverride = 1f;
    public bool overrideDirectionVector;
    public bool _usePointer;
}
