/*
 * Additively loads every listed scene not yet open, enables the given objects, then destroys its
 * own GameObject. In async mode all loads start together with activation held back, and the scenes
 * are then activated one at a time in list order.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class LoadMultipleLevel : MonoBehaviour
{
    public SceneField[] _levelsToLoad;
    [Tooltip("These objects will be enabled when loading is done.")]
    public GameObject[] _enableObjectsWhenLoadingDone;
    public bool _isAsync = true;

    private List<AsyncOperation> asyncOperations = new List<AsyncOperation>();

    // Use this for initialization
    IEnumerator Start()
    {
        if (_isAsync)
        {
            for (int i = 0; i < _levelsToLoad.Length; i++)
            {
                if (!GameUtil.IsSceneLoaded(_levelsToLoad[i]))
                {
                    AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_levelsToLoad[i], UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    // With activation disabled, Unity holds a load's progress at 0.9, which the
                    // wait below relies on.
                    op.allowSceneActivation = false;
                    asyncOperations.Add(op);
                }
            }

            // Wait until all asynchronous scene loading processes pass 0.9
            while (asyncOperations.Find(p => p.progress < .9f) != null)
            {
                yield return null;
            }

            // Allow scene loading processes to finish one at a time.
            for (int i = 0; i < asyncOperations.Count; i++)
            {
                // Each scene is activated and fully loaded, plus an end-of-frame wait, before the
                // next is allowed, so scenes activate in list order.
                asyncOperations[i].allowSceneActivation = true;
                while (!asyncOperations[i].isDone)
                {
                    yield return null;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            for (int i = 0; i < _levelsToLoad.Length; i++)
            {
                if (!GameUtil.IsSceneLoaded(_levelsToLoad[i]))
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(_levelsToLoad[i], UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
            }
        }


        for (int i = 0; i < _enableObjectsWhenLoadingDone.Length; i++)
        {
            _enableObjectsWhenLoadingDone[i].SetActive(true);
        }

        // Removed after the objects are enabled, so the sequence runs once.
        Destroy(gameObject);
    }
}
