/*
 * Spawns at the position of a random object tagged _tagToSearchFor beneath _tagHolder, on a timer
 * with random extra delay. Start gathers the tagged objects once, inactive ones included, so
 * objects tagged later are never used. Each spawn then keeps only those that still exist and are
 * active in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TagSpawner : ObjectSpawner
{
	public float _spawnTime;
	public float _additionalRandomTime;
	public GameObject _tagHolder;
	public string _tagToSearchFor;

    List<GameObject> _taggedObjects = new List<GameObject>();
    
    float _spawnTimer;

	void Start()
    {
        int nbTagObjects = 0;
        if (_tagHolder != null)
        {
            // With includeInactive true this returns _tagHolder itself and inactive descendants
            // too, so the holder can be picked if it carries the tag.
            Transform[] children = _tagHolder.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in children)
            {
                if (t != null && t.CompareTag(_tagToSearchFor))
                {
                    _taggedObjects.Add(t.gameObject);
                    nbTagObjects++;
                }
            }
        }
    }

    protected override void OnEnable()
    {
        // A negative start delays the first spawn after each enable by up to _additionalRandomTime
        // seconds.
        _spawnTimer = -Random.Range(0, _additionalRandomTime);
        base.OnEnable();
    }

    void Update()
    {
        _spawnTimer += Time.deltaTime;
        if(_spawnTimer >= _spawnTime)
        {
            // Leftover time is kept and a fresh random delay is added for each cycle, with at most
            // one spawn per frame.
            _spawnTimer -= _spawnTime + Random.Range(0, _additionalRandomTime);
            SpawnObject();
        }
    }

    protected override GameObject CreateObject()
    {
        Vector3 position = FindRandomTagInChildren(_tagHolder);
        // Vector3.zero means no active tagged object was found, so nothing spawns and null is
        // returned.
        if(position != Vector3.zero)
        {
            return InstantiateObject(position);
        }
        return null;
    }

    Vector3 FindRandomTagInChildren(GameObject parent)
    {
        Vector3 position = Vector3.zero;
        if (_taggedObjects.Count > 0)
        {
            // The filter runs on every spawn, so objects turned on or off since Start are picked
            // up or skipped.
            List<GameObject> validTaggedObject = _taggedObjects.FindAll(p => { return p != null && p.activeInHierarchy; });
            if (validTaggedObject.Count > 0)
                position = validTaggedObject[Random.Range(0, validTaggedObject.Count)].transform.position;
        }
        return position;
    }
}
