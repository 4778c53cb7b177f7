/*
 * Shows or hides objects based on the flags stored in one particular save slot rather than the
 * live game state. If that save holds every required-complete flag and none of the
 * required-incomplete ones, the enable objects turn on and the disable objects turn off, and the
 * reverse otherwise. It re-evaluates in Awake and on each enable, and does not react to flag
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class FlagEnableForSpecificSaveGame : MonoBehaviour
{
    public int _saveIndex;

    public List<SearchableGameFlag> _requiredComplete = new List<SearchableGameFlag>();
    public List<SearchableGameFlag> _requiredIncomplete = new List<SearchableGameFlag>();
    public List<GameObject> _enableObjects = new List<GameObject>();
    public List<GameObject> _disableObjects = new List<GameObject>();

    /// <summary>
    /// Used to help with some unwanted prefab changes
    /// </summary>
    [HideInInspector]
    public GameObject _enableIfInvalid;

    /// <summary>
    /// Moves _enableIfInvalid into the disable list once, then clears the field.
    /// </summary>
    void OnValidate()
    {
        if (_enableIfInvalid != null)
        {
            if (!_disableObjects.Contains(_enableIfInvalid))
            {
                _disableObjects.Add(_enableIfInvalid);
            }
            _enableIfInvalid = null;
        }
    }

    void Awake()
    {
        CheckFlags();
    }

    void OnEnable()
    {
        CheckFlags();
    }

    private bool HasFlag(GameFlag flag) 
    {
        // Looks up the save at _saveIndex and its flag collection on every call, so each
        // requirement repeats the lookup.
        return SaveManager.GetInstance().GetSaveGame(_saveIndex).GetGameFlags().Contains(flag);
    }

    private void CheckFlags()
    {
        bool isFlagsValid = true;

        foreach (SearchableGameFlag flag in _requiredComplete)
        {
            if (!HasFlag(flag))
            {
                isFlagsValid = false;
            }
        }
        foreach (SearchableGameFlag flag in _requiredIncomplete)
        {
            if (HasFlag(flag))
            {
                isFlagsValid = false;
            }
        }

        foreach (GameObject go in _enableObjects)
        {
            if (go != null)
            {
                go.SetActive(isFlagsValid);
            }
        }
        foreach (GameObject go in _disableObjects)
        {
            if (go != null)
            {
                go.SetActive(!isFlagsValid);
            }
        }
    }
}
