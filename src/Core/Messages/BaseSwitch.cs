/*
 * Drives a two-state switch that activates one set of GameObjects and deactivates another, raising
 * SwitchChanged after each change. Start applies the initial state through ToggleSwitch; TurnOn
 * may start a coroutine that, after a delay in normal or game time, turns the switch off again and
 * notifies listeners.
 */
using UnityEngine;
using System.Collections;

public class BaseSwitch : MonoBehaviour
{
	public delegate void SwitchChangedHandler();
	public event SwitchChangedHandler SwitchChanged;

    public GameObject[] _enableWhenActive = null;
    public GameObject[] _enableWhenInactive = null;
    public bool _startActive = false;

	public float _autoTurnOffDelay = 0f;
	public TimeMode _timeMode = TimeMode.Normal;
    
    protected bool _isActive;
	public bool isActive
	{
		get
		{
			return _isActive;
		}
	}

	public virtual bool CanActivate()
	{
		return !_isActive;
	}
	
    public virtual bool CanBeUsed()
	{
		return false;     
	}

    protected virtual void Start()
    {
        if (_startActive == true)
			ToggleSwitch(true);
        else
			ToggleSwitch(false);
    }

	protected virtual void OnDestroy()
	{
		// Stops a pending auto turn-off by its name, matching how TurnOn started it.
		StopCoroutine("AutoTurnOff");
	}

    public virtual void ToggleSwitch(bool isOn)
    {
        if (isOn == true)
            TurnOn();
        else
            TurnOff();

        // _isActive is set after the objects change, so SwitchChanged handlers see the new state.
        _isActive = isOn;
		NotifySwitchChanged();
    }

    protected void TurnOn()
    {
        foreach (GameObject gameObjectTurnOn in _enableWhenActive)
        {
			if (gameObjectTurnOn != null)
			{
				gameObjectTurnOn.SetActive(true);
			}
        }
        foreach (GameObject gameObjectTurnOn in _enableWhenInactive)
        {
			if (gameObjectTurnOn != null)
			{
				gameObjectTurnOn.SetActive(false);
			}
        }

		// Restarting the coroutine on each turn-on resets the countdown rather than stacking
		// timers; a zero delay disables it.
		if (_autoTurnOffDelay > 0f)
		{
			StopCoroutine("AutoTurnOff");
			StartCoroutine("AutoTurnOff");
		}
    }

	IEnumerator AutoTurnOff()
	{
		if (_timeMode == TimeMode.Normal)
		{
			yield return new WaitForSeconds(_autoTurnOffDelay);
		}
		else
		{
			yield return new WaitForGameTime(_autoTurnOffDelay);
		}
		_isActive = false;
		TurnOff();
		NotifySwitchChanged();
	}

    protected void TurnOff()
    {
        foreach (GameObject gameObjectTurnOff in _enableWhenActive)
        {
			if (gameObjectTurnOff != null)
			{
				gameObjectTurnOff.SetActive(false);
			}
        }
        foreach (GameObject gameObjectTurnOff in _enableWhenInactive)
        {
			if (gameObjectTurnOff != null)
			{
				gameObjectTurnOff.SetActive(true);
			}
        }
    }

	protected void NotifySwitchChanged()
	{
		// Null when nobody has subscribed.
		if (SwitchChanged != null)
		{
			SwitchChanged();
		}
	}
}
