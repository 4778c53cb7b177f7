/*
 * Turns on every GameObject in _objectsToEnable whenever any spawner in _spawners raises
 * SpawnedObject. The handler is added on enable and removed on disable, so spawns count only while
 * this component is enabled.
 */
using UnityEngine;

public class EnableOnSpawnerSpawn : MonoBehaviour
{
    public ObjectSpawner[] _spawners;
    public GameObject[] _objectsToEnable;

    void OnEnable()
    {
        foreach (ObjectSpawner spawner in _spawners)
        {
            spawner.SpawnedObject += ObjectSpawned;
        }
    }

    void OnDisable()
    {
        foreach (ObjectSpawner spawner in _spawners)
        {
            spawner.SpawnedObject -= ObjectSpawned;
        }
    }

    void ObjectSpawned()
    {
        foreach (GameObject go in _objectsToEnable)
            go.SetActive(true);
    }
}
