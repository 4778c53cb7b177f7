/*
 * Spawns copies of _objectToSpawn at the spawner's position under a holder object, and can recycle
 * finished copies through a pool. Each spawned object carries a NotifyOnDone whose OnDoneNotify
 * calls ObjectDone. ObjectDone drops the object from _spawnedObjects and, when pooling and the
 * object is reusable, stores it in _pooledObjects. The live count in _spawnedObjects enforces
 * _maxNumObject, where 0 means no limit. Subclasses change placement, creation and cleanup through
 * the virtual methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
    public GameObject _objectToSpawn;
    public GameObject _spawnedObjectHolder;
    public int _nbElementPerSpawn = 1;
    public int _batchSpawnOnEnable;
    public int _maxNumObject;
    public bool _poolObjects;
    public SpawnerModifier _modifier;
    protected List<NotifyOnDone> _spawnedObjects = new List<NotifyOnDone>();
    /// <summary>
    /// _pooledObjects is used as a stack: the last object returned is the first one reused.
    /// </summary>
    private List<GameObject> _pooledObjects = new List<GameObject>();
	
    protected virtual void OnEnable()
    {
        // Example: _batchSpawnOnEnable 3 and _nbElementPerSpawn 2 request up to 6 objects, fewer
        // if the maximum is reached.
        for (int i = 0; i < this._batchSpawnOnEnable; i++)
        {
            this.SpawnObject();
        }
    }
	
    protected virtual void SpawnObject()
    {
        for (int i = 0; i < this._nbElementPerSpawn; i++)
        {
            // Example: with _maxNumObject 5, 4 live objects and _nbElementPerSpawn 3, the first
            // object is created and the other two are skipped.
            if (this._maxNumObject == 0 || this.numSpawnedObjects < this._maxNumObject)
            {
                // The holder is created lazily, named after the spawner, and placed under the
                // current level's holder when a level is loaded; InstantiateObject relies on it
                // existing.
                if (this._spawnedObjectHolder == null)
                {
                    this._spawnedObjectHolder = new GameObject();
                    this._spawnedObjectHolder.name = base.transform.name + "_spawnedObjects";
                    if (LevelTransitioner.GetInstance() != null && LevelTransitioner.GetInstance().CurrentLevel != null)
                    {
                        this._spawnedObjectHolder.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
                    }
                }
                GameObject gameObject = this.CreateObject();
                if (gameObject != null)
                {
                    if (this._modifier != null)
                    {
                        this._modifier.ModifySpawnedObject(gameObject);
                    }
                    NotifyOnDone notifyOnDone = gameObject.GetComponent<NotifyOnDone>();
                    if (notifyOnDone == null)
                    {
                        notifyOnDone = this.AddNotifyDoneEvent(gameObject);
                    }
                    else
                    {
                        // Removing before adding keeps a reused object from calling ObjectDone
                        // twice per report.
                        notifyOnDone.OnDoneNotify -= this.ObjectDone;
                        notifyOnDone.OnDoneNotify += this.ObjectDone;
                    }
                    this._spawnedObjects.Add(notifyOnDone);
                    if (this.SpawnedObject != null)
                    {
                        this.SpawnedObject();
                    }
                    // An object that is inactive here is reported as done at once. Because it was
                    // added to _spawnedObjects first, ObjectDone can remove it again, and with
                    // pooling it goes back to the pool.
                    if (!gameObject.activeSelf)
                    {
                        notifyOnDone.CanBeReused();
                    }
                }
            }
        }
    }
	
    protected virtual NotifyOnDone AddNotifyDoneEvent(GameObject go)
    {
        NotifyOnDone notifyOnDone = go.AddComponent<NotifyOnDone>();
        notifyOnDone.OnDoneNotify += this.ObjectDone;
        return notifyOnDone;
    }
	
    protected virtual GameObject InstantiateObject(Vector3 spawnPoint)
    {
        GameObject gameObject;
        if (this._poolObjects && this._pooledObjects.Count > 0)
        {
            gameObject = this._pooledObjects[this._pooledObjects.Count - 1];
            this._pooledObjects.RemoveAt(this._pooledObjects.Count - 1);
            // A pooled entry destroyed in the meantime compares equal to null under Unity's rules
            // and is replaced with a fresh instance.
            if (gameObject == null)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this._objectToSpawn, spawnPoint, Quaternion.identity);
            }
            else
            {
                gameObject.transform.position = spawnPoint;
            }
        }
        else
        {
            gameObject = UnityEngine.Object.Instantiate<GameObject>(this._objectToSpawn, spawnPoint, Quaternion.identity);
        }
        gameObject.transform.parent = this._spawnedObjectHolder.transform;
        gameObject.transform.position = spawnPoint;
        RenderingLayerMaskUpdater.SetupFor(gameObject, false, false);
        // Activation revives pooled objects that were deactivated when they finished.
        gameObject.SetActive(true);
        return gameObject;
    }
	
    protected virtual GameObject CreateObject()
    {
        return this.InstantiateObject(base.transform.position);
    }
	
    private void OnDestroy()
    {
        // Unsubscribing stops spawned objects that outlive the spawner from calling back into it.
        foreach (NotifyOnDone notifyOnDone in this._spawnedObjects)
        {
            notifyOnDone.OnDoneNotify -= this.ObjectDone;
        }
    }
	
    protected virtual void ObjectDone(GameObject doneObject, bool isReusable)
    {
        // Null references and every entry on the done object are dropped; a destroyed object
        // reports false and so never enters the pool.
        this._spawnedObjects.RemoveAll((NotifyOnDone a) => ReferenceEquals(a, null) || a.gameObject == doneObject);
        if (this._poolObjects && isReusable)
        {
            this._pooledObjects.Add(doneObject);
        }
    }
	
    public int numSpawnedObjects
    {
        get
        {
            return this._spawnedObjects.Count;
        }
    }
	
    public int nbElementPerSpawn
    {
        get
        {
            return this._nbElementPerSpawn;
        }
        set
        {
            this._nbElementPerSpawn = value;
        }
    }
    public event ObjectSpawner.SpawnedObjectHandler SpawnedObject;

    public delegate void SpawnedObjectHandler();
}
