using UnityEngine;

// The settings object of a level's main scene: its name, and where the objects spawned in the level go.
public class LevelSettings : MonoBehaviour
{
    [SerializeField]
    private Transform _spawnedObjectHolder;

    public string levelName => gameObject.scene.name;

    public Transform spawnedObjectHolder
    {
        get
        {
            if (_spawnedObjectHolder == null)
            {
                _spawnedObjectHolder = new GameObject("SpawnedObjects").transform;
                _spawnedObjectHolder.SetParent(transform, false);
            }
            return _spawnedObjectHolder;
        }
    }

    public bool IsLevel(in string identifier)
    {
        return !string.IsNullOrEmpty(identifier) && (identifier == levelName || System.IO.Path.GetFileNameWithoutExtension(identifier) == levelName);
    }
}
