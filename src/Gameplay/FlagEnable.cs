/*
 * Activates the enable objects and deactivates the disable objects when every required-complete
 * flag is set and every required-incomplete flag is unset, and does the reverse otherwise. It
 * checks once in Awake unless configured to check on each enable. It can also listen for flag
 * changes, either only while enabled or, with _checkChangesEvenWhenInactive, from its first enable
 * until it is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class FlagEnable : ObjectEnabler, IFlagListener
{
    public bool _doCheckOnEachEnable;
    public bool _doCheckOnEachFlagChange;
    public bool _checkChangesEvenWhenInactive;
    public bool _onlyCheckTemporaryFlags;

    public List<SearchableGameFlag> _requiredComplete = new List<SearchableGameFlag>();
    public List<SearchableGameFlag> _requiredIncomplete = new List<SearchableGameFlag>();

    /// <summary>
    /// Set at the first listener registration. In the keep-listening mode it stops later enables
    /// from registering again and gates removal in OnDestroy.
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Used to help with some unwanted prefab changes
    /// </summary>
    [HideInInspector]
    public GameObject _enableIfInvalid;

    public List<GameObject> enableObjects { get => _enableObjects; }
    public List<GameObject> disableObjects { get => _disableObjects; }
    public Object objectEnabler { get => this; }

    /// <summary>
    /// Moves an inspector-assigned _enableIfInvalid into the disable list, without duplicating it,
    /// then clears the field.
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
        // Check flags asap unless the intended behaviour is to check on enable
        if (!_doCheckOnEachEnable)
        {
            CheckFlags();
        }
    }

    void OnEnable()
    {
        if (_doCheckOnEachFlagChange)
        {
            // The ordinary mode registers on every enable. In the keep-listening mode only the
            // first enable registers and runs a fresh check, and the listener then stays
            // registered across disables.
            if (!_checkChangesEvenWhenInactive || !_isInitialized)
            {
                _isInitialized = true;

                // If it should check even when not necessarily active, then check flags fresh when it enables
                if (_checkChangesEvenWhenInactive)
                {
                    CheckFlags();
                }

                GameFlagManager.GetInstance().AddFlagListener(this);
            }
        }

        // Skipped in keep-listening mode. There, the still-registered listener is what keeps the
        // objects current.
        if (_doCheckOnEachEnable && !_checkChangesEvenWhenInactive)
        {
            CheckFlags();
        }
    }

    void OnDisable()
    {
        if (_doCheckOnEachFlagChange && !_checkChangesEvenWhenInactive && _isInitialized)
        {
            GameFlagManager.GetInstance().RemoveFlagListener(this);
        }
    }

    void OnDestroy() 
    {

        // In keep-listening mode OnDisable leaves the listener registered, so it is removed here
        // instead.
        if (_checkChangesEvenWhenInactive && _isInitialized) 
        {
            GameFlagManager.GetInstance().RemoveFlagListener(this);
        }
    }

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // Only RESET_FLAGS or a flag named in either requirement list triggers a re-check.
        if (flag == GameFlag.RESET_FLAGS || _requiredComplete.Exists(p => p.flag == flag) || _requiredIncomplete.Exists(p => p.flag == flag))
        {
            CheckFlags();
        }
    }

    public bool IsTemporary()
    {
        return _onlyCheckTemporaryFlags;
    }

    private void CheckFlags() 
    {
        // Every requirement is checked. A single failure makes the whole set invalid, and null
        // entries in the object lists are skipped.
        bool isFlagsValid = true;

        foreach (SearchableGameFlag flag in _requiredComplete)
        {
            if (!GameFlagManager.GetInstance().HasFlag(flag))
            {
                isFlagsValid = false;
            }
        }
        foreach (SearchableGameFlag flag in _requiredIncomplete)
        {
            if (GameFlagManager.GetInstance().HasFlag(flag))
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
