/*
 * Spawns _spawnAmount copies of a prefab at random points inside a collider, as children of this
 * object, each with a random speed and a random pause after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_ExocetCutsceneMiniSpawner : MonoBehaviour
{
    public GameObject _objectToSpawn;
    public Collider2D _col;

    public int _spawnAmount;
    public Vector2 _MinMaxSecondsBetweenSpawns;
    public Vector2 _MinMaxSpeed;

    public void StartSpawnRoutine()
    {
        StartCoroutine(StartSpawn());
    }

    IEnumerator StartSpawn()
    {
        for (int i = 0; i < _spawnAmount; i++)
        {
            Vector3 point = CollidersSpawner.FindRandomPointInCollider(_col);
            GameObject spawned = Instantiate(_objectToSpawn, point, _objectToSpawn.transform.rotation, gameObject.transform);
            // The speed is set right after Instantiate; the spawned object reads it in
            // FixedUpdate.
            spawned.GetComponent<FX_ExocetCutsceneMini>()._speed = Random.Range(_MinMaxSpeed.x, _MinMaxSpeed.y);
            // The random pause also follows the last spawn, before the coroutine ends.
            yield return new WaitForSeconds(Random.Range(_MinMaxSecondsBetweenSpawns.x, _MinMaxSecondsBetweenSpawns.y));
        }
    }
}
