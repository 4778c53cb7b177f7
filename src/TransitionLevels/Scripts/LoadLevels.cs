/*
 * Loads the first entry of _levelsToLoad as the main level through LevelTransitioner, then, once
 * MainLevelReady fires, adds the other entries additively one after another and enables
 * _enableWhenDone. As an additional loader it holds the transition until LoadingDone sets _isDone.
 * An empty list skips loading and finishes at once.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


public class LoadLevels : MonoBehaviour, IAdditionalLoader
{
    public List<SceneField> _levelsToLoad = new List<SceneField>();
    public List<GameObject> _enableWhenDone = new List<GameObject>();
    public bool _loadAsync;

    private bool _isDone;

    private void Start()
    {
        _isDone = false;
        if (_levelsToLoad.Count > 0)
        {
            LevelTransitioner.GetInstance().MainLevelReady += MainLevelReady;
            LevelTransitioner.GetInstance().AddAdditionalLoader(this);
            LevelTransitioner.GetInstance().CleanLoadLevel(_levelsToLoad[0]);
        }
        else
        {
            LoadingDone();
        }
    }

    private void MainLevelReady()
    {
        StartCoroutine(LoadLevelsCoroutine());
        LevelTransitioner.GetInstance().MainLevelReady -= MainLevelReady;
    }

    private IEnumerator LoadLevelsCoroutine()
    {
        // Starts at 1 because entry 0 is the main level; yielding the AsyncOperation waits for
        // each scene before the next one starts.
        for (int i = 1; i < _levelsToLoad.Count; i++)
        {
            if (_loadAsync)
            {
                yield return SceneManager.LoadSceneAsync(_levelsToLoad[i], LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.LoadScene(_levelsToLoad[i], LoadSceneMode.Additive);
                yield return null;
            }
        }
        LoadingDone();
    }

    private void LoadingDone()
    {
        foreach (GameObject go in _enableWhenDone)
        {
            if (go)
            {
                go.SetActive(true);
            }
        }
        _isDone = true;
    }

    public bool IsAdditionalLoadingDone()
    {
        return _isDone;
    }
}
