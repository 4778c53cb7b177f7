/*
 * Instantiates each manager prefab and keeps the copy across scene loads; every Awake creates new
 * copies.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PersistentObjectSpawnManagers : MonoBehaviour
{
    public GameObject[] _managers;

    void Awake()
    {
        foreach (GameObject manager in _managers)
        {
            DontDestroyOnLoad(Instantiate(manager));
        }
    }
}
