/*
 * Creates one instance of _prefab on the first enable, optionally as a child of this object. On
 * every enable it moves that instance to this object's position and activates it, and subclasses
 * can extend this step through UpdateObject.
 */
using UnityEngine;

public class BehaviourSpawnOnEnable : MonoBehaviour
{
    public GameObject _prefab;
    public bool _parentToThis;

    protected GameObject _spawnedObject;

    private void OnEnable()
    {
        if (_prefab == null)
        {
            return;
        }
        // A destroyed instance compares equal to null in Unity, so it is spawned again.
        if (_spawnedObject == null)
        {
            _spawnedObject = _parentToThis ? Instantiate(_prefab, transform) : Instantiate(_prefab);
        }
        UpdateObject();
    }

    protected virtual void UpdateObject()
    {
        _spawnedObject.transform.position = transform.position;
        _spawnedObject.SetActive(true);
    }
}
