/*
 * Loads one scene in one of three ways and then enables _enableWhenDone: through
 * LevelTransitioner.CleanLoadLevel, waiting for CurrentLevelChanged; additively with its own
 * AsyncOperation while registered as an additional loader; or, when the scene is already open, by
 * enabling the objects at once. _loadOnEnable chooses between loading on every enable and loading
 * once in Start.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


public class LoadLevelAsync : MonoBehaviour, IAdditionalLoader
{
    public SceneField _levelToLoad;
    public GameObject[] _enableWhenDone;
    public bool _useLevelTransitioner;
    public bool _loadOnEnable;
    /// <summary>
    /// Cached and reused for every poll in CheckLoadingStatus.
    /// </summary>
    private WaitForSeconds _wait = new WaitForSeconds(0.1f);

    private AsyncOperation _loading;

    private void Start()
    {
        if (!_loadOnEnable)
        {
            LoadLevel();
        }
    }

    private void OnEnable()
    {
        if (_loadOnEnable)
        {
            LoadLevel();
        }
    }

    private void LoadLevel()
    {
        if (_useLevelTransitioner)
        {
            LevelTransitioner.GetInstance().CurrentLevelChanged += CurrentLevelChanged;
            LevelTransitioner.GetInstance().CleanLoadLevel(_levelToLoad);

        }
        else if (!GameUtil.IsSceneLoaded(_levelToLoad))
        {
            // The loader is registered only on this path, the only one that sets _loading, which
            // IsAdditionalLoadingDone checks.
            if (LevelTransitioner.GetInstance())
            {
                LevelTransitioner.GetInstance().AddAdditionalLoader(this);
            }
            _loading = SceneManager.LoadSceneAsync(_levelToLoad, LoadSceneMode.Additive);
            StartCoroutine(CheckLoadingStatus());
        }
        else
        {
            EnableObjects();
        }

        // Raised on every path, including when the scene was already open.
        if (_levelToLoad.Name.Contains("Station_") || _levelToLoad.Name.Contains("Building_"))
        {
            ActionDelegateOverride.Invoke(GameUtil.BoatManager.BoatChanged);
        }
    }

    private void CurrentLevelChanged()
    {
        EnableObjects();
        if (LevelTransitioner.GetInstance())
        {
            LevelTransitioner.GetInstance().CurrentLevelChanged -= CurrentLevelChanged;
        }
    }

    private IEnumerator CheckLoadingStatus()
    {
        while (_loading != null && _loading.isDone == false)
        {
            yield return _wait;
        }

        EnableObjects();
    }

    private void EnableObjects()
    {
        foreach (GameObject go in _enableWhenDone)
        {
            go.SetActive(true);
        }

    }

    public bool IsAdditionalLoadingDone()
    {
        return _loading != null && _loading.isDone;
    }
}
