/*
 * Gathers scene-load requests per spirit during a level transition. Before the second additional
 * level load, it loads each requested spirit's scene additively and then calls the requesters
 * back. It registers itself as an additional loader, so the transition can poll
 * IsAdditionalLoadingDone. Requests are cleared after the level unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpiritLoader : MonoBehaviour, IAdditionalLoader
{
    // SpiritType, Requester List
    private Dictionary<int, List<Action<SpiritType, bool> > > _loadRequests = new Dictionary<int, List<Action<SpiritType, bool> > >();
    /// <summary>
    /// The highest priority requested so far for each spirit.
    /// </summary>
    private Dictionary<int, int> _usedLoadPriority = new Dictionary<int, int>();

    private bool _isDoneLoading = false;

    IEnumerator Start()
    {
        GameUtil.SpiritLoader = this;
        LevelTransitioner.GetInstance().BeforeSecondAdditionalLevelLoad += StartSpiritsLoad;
        LevelTransitioner.GetInstance().AfterLevelUnload += ClearRequests;
        yield return null;
    }

    /// <summary>
    /// Returns false and records nothing for released spirits. The first request for a spirit, or
    /// one with a strictly higher priority than any before it, goes to the front of the list;
    /// others are appended. With priorities 1 then 2, the second callback moves to the front and is
    /// the only one told true.
    /// </summary>
    public bool AddSpiritLoadRequest(SpiritType spirit, LoadSpiritPriority priority = LoadSpiritPriority.DEFAULT, Action<SpiritType, bool> onDone = null)
    {
        if(SpiritsStateManager.GetInstance().HasFlag(spirit, StatusFlag.RELEASED))
        {
            // Do not request load for placed spirits
            return false;
        }

        int spiritInt = (int)spirit;

        bool addAtBeginning = true;

        if (!_usedLoadPriority.ContainsKey(spiritInt))
        {
            _usedLoadPriority.Add(spiritInt, (int)priority);
        }
        else
        {
            if(_usedLoadPriority[spiritInt] >= (int)priority)
            {
                addAtBeginning = false;
            }
            else
            {
                _usedLoadPriority[spiritInt] = (int)priority;
            }
        }

        if (!_loadRequests.ContainsKey(spiritInt))
        {
            _loadRequests.Add(spiritInt, new List<Action<SpiritType, bool>>());
        }
       
        if (addAtBeginning)
        {
            _loadRequests[spiritInt].Insert(0, onDone);
        }
        else
        {
            _loadRequests[spiritInt].Add(onDone);
        }

        return true;
    }

    private void StartSpiritsLoad()
    {
        // Stops any earlier load coroutine so it cannot set _isDoneLoading for this pass.
        StopAllCoroutines();

        _isDoneLoading = false;

        LevelTransitioner.GetInstance().AddAdditionalLoader(this);

        StartCoroutine(StartLoading());
    }

    private void ClearRequests()
    {
        _usedLoadPriority.Clear();
        _loadRequests.Clear();
    }

    /// <summary>
    /// Starts every scene load at once, waits for each to finish, then waits one more frame before
    /// calling back. Within each spirit's list, only the callback at index 0 receives true.
    /// </summary>
    private IEnumerator StartLoading()
    {
        List<AsyncOperation> asyncLoads = new List<AsyncOperation>();

        foreach (var spiritInt in _loadRequests.Keys)
        {
            AsyncOperation asyncOp = SceneManager.LoadSceneAsync(GameUtil.DataManager.GetSpiritData((SpiritType)spiritInt).general._spiritScene, LoadSceneMode.Additive);
            asyncLoads.Add(asyncOp);
        }

        for (int i = 0; i < asyncLoads.Count; i++)
        {
            while (!asyncLoads[i].isDone)
            {
                yield return null;
            }
        }
        yield return null;

        foreach (var spiritInt in _loadRequests.Keys)
        {
            for (int i = 0; i < _loadRequests[spiritInt].Count; i++)
            {
                if (_loadRequests[spiritInt][i] != null)
                {
                    _loadRequests[spiritInt][i].Invoke((SpiritType)spiritInt, i == 0);
                }
            }
        }

        _isDoneLoading = true;
    }

    /// <summary>
    /// Stays false from StartSpiritsLoad until every callback has run.
    /// </summary>
    bool IAdditionalLoader.IsAdditionalLoadingDone()
    {
        return _isDoneLoading;
    }
}
