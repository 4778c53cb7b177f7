/*
 * Base for spawner modifiers; ModifySpawnedObject does nothing here, and subclasses override it to
 * change the object passed in.
 */
using UnityEngine;

public class SpawnerModifier : MonoBehaviour
{
    public virtual void ModifySpawnedObject(GameObject spawnedObject)
    {

    }
}
