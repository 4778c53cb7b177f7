/*
 * Spawns one firefly for each child spawn point and registers each one with the shared event
 * controller. CreateSwarm shifts the swarm to the controller's pattern x offset, gathers the
 * points and starts a coroutine that creates the fireflies in batches. A point without a prefab
 * override takes a firefly from the controller's pool; a point with an override instantiates that
 * prefab under the spawned-object holder. Each firefly is configured from its point and added to
 * the controller's total and list. Disabling the swarm stops any batches still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyfishSwarm : MonoBehaviour
{
    public FireflyEventController _controller;

    /// <summary>
    /// Filled by CreateSwarm, in child order, and read by CreateFireflies.
    /// </summary>
    FireflySpawnPoint[] _individualSpawnPositions;
    private void OnDisable()
    {
        StopAllCoroutines();    
    }

    public void CreateSwarm()
    {
        _individualSpawnPositions = GetComponentsInChildren<FireflySpawnPoint>();
        // Only x moves. The spawn points are children, so their world positions already include
        // the offset when the fireflies are placed.
        transform.position = new Vector2(_controller.xOffsetPositionOfPatterns, transform.position.y);
        // With no spawn points under the swarm, no coroutine is started.
        if (_individualSpawnPositions != null && _individualSpawnPositions.Length != 0)
        {
            StartCoroutine(CreateFireflies());
        }
    }

    /// <summary>
    /// Relies on CreateSwarm having filled _individualSpawnPositions first. The prefab passed in is
    /// only instantiated when the point has an override.
    /// </summary>
    public IEnumerator CreateFireflies()
    {
        int i = 0;
        int yieldinterval = 0;
        foreach(FireflySpawnPoint fireflySpawn in _individualSpawnPositions)
        {
            if (fireflySpawn.FireflyPrefabOverride != null)
            {
                CreateFirefly(fireflySpawn.FireflyPrefabOverride, fireflySpawn);
            }
            else
            {
                CreateFirefly(_controller.fireflyPrefabDefault, fireflySpawn);
            }
            // yieldinterval goes 0, 1, 2 over three fireflies. On the third it is set to -1, and
            // the increment brings it back to 0, so one fixed-update wait follows every third
            // firefly. With 7 points, it waits after the 3rd and the 6th.
            if(yieldinterval == 2)
            {
                yieldinterval = -1;
                yield return new WaitForFixedUpdate();
            }
            yieldinterval++;
            i++;
        }
        yield return null;
    }

    /// <summary>
    /// Returns null when the new object has no FireflyCollectible. In that case nothing is counted
    /// or activated.
    /// </summary>
    private FireflyCollectible CreateFirefly(GameObject prefab, FireflySpawnPoint point)
    {
        GameObject newFirefly = null;
        FireflyCollectible firefly = null;
        bool isObjectPooled = false;
        // The pooled path ignores the prefab argument; only the position is set on the reused
        // object.
        if (point.FireflyPrefabOverride == null)
        {
            newFirefly = _controller.objectPool.GetPooledObject();
            newFirefly.transform.position = point.transform.position;
            isObjectPooled = true;
        }
        else
        {
            newFirefly = Instantiate(prefab, point.transform.position, Quaternion.identity, _controller._spawnedObjectHolder.transform);
            RenderingLayerMaskUpdater.SetupFor(newFirefly.gameObject);
        }

        if (newFirefly != null)
        {
            firefly = newFirefly.GetComponent<FireflyCollectible>();
        }
            
        if (firefly != null)
        {
            _controller.FireflyTotal += 1;
            _controller.FireFlyList.Add(firefly);
            firefly.gameObject.layer = (int)_controller.layerToSpawnOn;
            firefly.boatTransform = _controller.LowestBoatDeckPoint;
            firefly._fireflyEventController = _controller;
            firefly._yMovement = point.Ymovement;
            firefly._enteredMovementCooldown = point.movementCooldown;
            firefly.IsCrazyFirefly = point._isCrazyFirefly;
            firefly.IsPrefabOveridden = point.FireflyPrefabOverride == null ? false : true;
            // Only pooled fireflies get this check. If their animator is set to play automatically
            // but is not playing, the default clip is started by hand.
            if (isObjectPooled && firefly._tk2dAnimator != null)
            {
                if(!firefly._tk2dAnimator.Playing && firefly._tk2dAnimator.playAutomatically)
                {
                    firefly._tk2dAnimator.Play(firefly._tk2dAnimator.DefaultClip);
                }
            }
            // The point's multiplier is used only when the point opts in; otherwise the
            // controller's swarm default applies.
            if (point.useMovementOverride)
            {
                firefly._speedMult = point.movementMultiplierOverride;
            }
            else
            {
                firefly._speedMult = _controller.swarmSpeedDefault;
            }
            if (point.overrideDirectionVector)
            {
                firefly._yMovement = point.Ymovement;
            }

            // The pointer is a separate object under the spawned-object holder. Its
            // OutOfScreenPointer is searched for even when inactive, aimed at this firefly,
            // switched on, and kept on the firefly as Pointer.
            if (point._usePointer)
            {
                GameObject pointer = Instantiate(_controller.resourceJellyfishPointer, point.transform.position, Quaternion.identity, _controller._spawnedObjectHolder.transform);
                RenderingLayerMaskUpdater.SetupFor(pointer.gameObject);
                OutOfScreenPointer outInstance = pointer.GetComponentInChildren<OutOfScreenPointer>(true);
                outInstance._pointOn = firefly.gameObject;
                outInstance.gameObject.SetActive(true);
                firefly.Pointer = pointer;
            }

            // Activated only after all fields are set, so the firefly starts fully configured.
            newFirefly.SetActive(true);
            return firefly;
        }
        return null;
    }
}
