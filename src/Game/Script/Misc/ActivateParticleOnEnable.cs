/*
 * After the base spawn update, plays every ParticleSystem on the spawned object and its active
 * children.
 */
using UnityEngine;

public class ActivateParticleOnEnable : BehaviourSpawnOnEnable
{
    protected override void UpdateObject()
    {
        base.UpdateObject();

        var particles = _spawnedObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in particles)
        {
            particle.Play();
        }
    }
}
