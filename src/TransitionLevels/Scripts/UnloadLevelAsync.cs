/*
 * Starts unloading every open scene whose name matches no entry in _levelsToKeep, then, once all
 * unloads reach 0.9 progress, enables the given objects, rebuilds pathfinding and destroys its own
 * GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;


public class UnloadLevelAsync : MonoBehaviour
{
    [Tooltip("These scenes will be kept, all others will be removed.")]
    public List<SceneField> _levelsToKeep = new List<SceneField>();
    [Tooltip("These objects will be enabled when loading is done.")]
    public GameObject[] _enableObjectsWhenUnloadingDone;

    private List<AsyncOperation> asyncOperations = new List<AsyncOperation>();

    private IEnumerator Start()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            // Matching is by scene name only, so any open scene that shares a kept name stays.
            if (!_levelsToKeep.Exists(p => p.Name == SceneManager.GetSceneAt(i).name))
            {
                AsyncOperation op = SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
                asyncOperations.Add(op);
            }
        }

        // Wait until all asynchronous scene loading/unloading processes pass 0.9
        while (asyncOperations.Find(p => p.progress < .9f) != null)
        {
            yield return null;
        }

        // Objects are enabled once every operation reports progress of 0.9 or more, which can come
        // before isDone.
        for (int i = 0; i < _enableObjectsWhenUnloadingDone.Length; i++)
        {
            _enableObjectsWhenUnloadingDone[i].SetActive(true);
        }
        GameUtil.PathfinderManager.UpdatePathfinding();
        Destroy(this.gameObject);
    }
}
