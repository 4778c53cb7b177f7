using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When every _requiredComplete flag is set and every _requiredIncomplete flag is clear for
/// _spirit, _enableObjects are activated and _disableObjects deactivated; otherwise the reverse.
/// </summary>
public class StatusFlagEnable : ObjectEnabler, IStatusFlagListener
{
    public List<StatusFlag> _requiredComplete = new List<StatusFlag>();
    public List<StatusFlag> _requiredIncomplete = new List<StatusFlag>();

    public bool _doCheckOnEachEnable = true;
    public bool _doCheckOnEachFlagChange = true;

    public bool _autoSpiritType;
    public SpiritType _spirit;

    public bool _checkChangesEvenWhenInactive;
    private bool _isInitialized;

    //Has been deprecated. I'm keeping it here to be backwards compatible with the scenes that use it.
    [HideInInspector]
    public GameObject _enableIfInvalid;

    /// <summary>
    /// Moves the legacy _enableIfInvalid reference into _disableObjects once, without adding a
    /// duplicate.
    /// </summary>
    private void OnValidate()
    {
        if (GameUtil.ShouldCancelOnValidate(this, gameObject))
            return;

        //If not empty, move it into the disable array.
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
        if (_autoSpiritType)
        {
            // With _autoSpiritType set, a SpiritManager must exist on this object or a parent.
            _spirit = GetComponentInParent<SpiritManager>()._type;
        }
        //We still need to add the flag listener in OnEnable because of this.
        if (!_doCheckOnEachEnable)
        {
            CheckFlags();
        }
    }

    void OnEnable()
    {
        if (_doCheckOnEachFlagChange)
        {
            //If we can't preserve listener while inactive, then it's dead. So we gotta check.
            //Or if we're not initialized. A bit redundant maybe but just to be safe.
            if (!_checkChangesEvenWhenInactive || !_isInitialized)
            {
                // With _checkChangesEvenWhenInactive, this runs only on the first enable, so the
                // listener stays registered across disables until OnDestroy.
                _isInitialized = true;
                if (_checkChangesEvenWhenInactive)
                {
                    CheckFlags(); //It's dead because we were inactive, so we check right now.
                }
                SpiritsStateManager.GetInstance().AddFlagListener(this);
            }
        }
        //If it's true, then it's already alive. So we wanna avoid checking again here if possible.
        if (_doCheckOnEachEnable && !_checkChangesEvenWhenInactive)
        {
            CheckFlags();
        }
    }

    void OnDisable()
    {
        // Listeners meant to survive inactivity are removed only in OnDestroy.
        if (_doCheckOnEachFlagChange && !_checkChangesEvenWhenInactive && _isInitialized)
        {
            SpiritsStateManager.GetInstance().RemoveFlagListener(this);
        }
    }

    void OnDestroy()
    {
        if (_checkChangesEvenWhenInactive && _isInitialized)
        {
            SpiritsStateManager.GetInstance().RemoveFlagListener(this);
        }
    }

    public void StatusFlagChanged(SpiritType spirit, StatusFlag flag, bool hasFlag)
    {
        if (spirit == _spirit)
        {
            // Ignores changes for other spirits and for flags in neither list.
            if (_requiredComplete.Exists(p=> p == flag) || _requiredIncomplete.Exists(p=> p == flag))
            {
                CheckFlags();
            }
        }
    }

    /// <summary>
    /// Every flag is checked. Two empty lists count as passing, which activates _enableObjects.
    /// </summary>
    private void CheckFlags()
    {
        bool allRequiredPassed = true; //Has to well..everything has to be true.
        foreach (var flag in _requiredComplete)
        {
            if (!SpiritsStateManager.GetInstance().HasFlag(_spirit, flag))
            {
                allRequiredPassed = false;
            }
        }

        foreach (var flag in _requiredIncomplete)
        {
            if (SpiritsStateManager.GetInstance().HasFlag(_spirit, flag))
            {
                allRequiredPassed = false;
            }
        }

        //Make sure to activate the objects that should stay true once it passes.
        foreach (var obj in _enableObjects)
        {
            if(obj != null)
            {
                obj.SetActive(allRequiredPassed);
            }
        }

        //Make sure to de-activate the objects that should stay false once it passes.
        foreach (var obj in _disableObjects)
        {
            if(obj != null)
            {
                obj.SetActive(!allRequiredPassed);
            }
        }
    }

}
