using System.Collections.Generic;
using UnityEngine;

// A pool of inactive copies of a prefab: GetPooledObject hands one out (making more when none is left),
// DestroyObjectPool takes it back.
public class ObjectPool : MonoBehaviour
{
    public GameObject _prefab;
    public int _initialCount = 10;

    private readonly Stack<GameObject> _pooled = new Stack<GameObject>();

    void Awake()
    {
        for (int i = 0; i < _initialCount && _prefab != null; i++)
        {
            DestroyObjectPool(Instantiate(_prefab, transform));
        }
    }

    public GameObject GetPooledObject()
    {
        while (_pooled.Count > 0)
        {
            GameObject pooled = _pooled.Pop();
            if (pooled != null)
            {
                return pooled;
            }
        }
        GameObject created = Instantiate(_prefab, transform);
        created.SetActive(false);
        return created;
    }

    public void DestroyObjectPool(GameObject pooledObject)
    {
        pooledObject.SetActive(false);
        pooledObject.transform.SetParent(transform, false);
        if (!_pooled.Contains(pooledObject))
        {
            _pooled.Push(pooledObject);
        }
    }
}
