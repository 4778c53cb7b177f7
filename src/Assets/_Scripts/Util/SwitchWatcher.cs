using UnityEngine;

/*
	Sets objects active if the given switch states are met
*/

public class SwitchWatcher : MonoBehaviour
{
	// Objects that will be enabled when conditions are met
	public GameObject[]						_enableWhenConditionMet;

	/// <summary>
	/// When set, once the objects are on, switch changes are ignored, so the objects stay on.
	/// </summary>
	public bool								_canOnlyEnable;

	// If true, the script will turn off after the first time objects are enabled.
	public bool								_enableOnce;

	// If the list of switches is on/off, this will activate
	public BaseSwitch[]						_requiredOn;
	public BaseSwitch[]						_requiredOff;

	private bool							_objectsEnabled;

	/// <summary>
	/// Each subscription here is undone in OnDisable. Both arrays must be non-null, with no null
	/// entries.
	/// </summary>
	void OnEnable()
	{
		foreach (BaseSwitch s in _requiredOn)
		{
			s.SwitchChanged += RequiredSwitchChanged;
		}

		foreach (BaseSwitch s in _requiredOff)
		{
			s.SwitchChanged += RequiredSwitchChanged;
		}

		// Evaluates at once, so the objects are correct before any switch changes.
		ToggleObjectsBasedOnConditions();
	}

	void OnDisable()
	{
		foreach (BaseSwitch s in _requiredOn)
		{
			s.SwitchChanged -= RequiredSwitchChanged;
		}

		foreach (BaseSwitch s in _requiredOff)
		{
			s.SwitchChanged -= RequiredSwitchChanged;
		}
	}

	void RequiredSwitchChanged()
	{
		if (!_objectsEnabled)
		{
			// If objects are off, check if the conditions are met
			ToggleObjectsBasedOnConditions();
		}
		else if(!_canOnlyEnable)
		{
			// If conditions are met and objects are enabled, turn them off
			ToggleObjectsBasedOnConditions();
		}
	}

	bool AreConditionMet()
	{
		// If we don't have all of the active switches
		foreach (BaseSwitch s in _requiredOn)
		{
			if (!s.isActive)
			{
				return false;
			}
		}

		// If we don't have all of the inactive switches
		foreach (BaseSwitch s in _requiredOff)
		{
			if (s.isActive)
			{
				return false;
			}
		}

		return true;
	}

	void ToggleObjectsBasedOnConditions()
	{
		// With both lists empty the conditions always count as met.
		_objectsEnabled = AreConditionMet();
		foreach (var go in _enableWhenConditionMet)
		{
			if (go != null)
			{
				go.SetActive(_objectsEnabled);
			}
		}

		if(_enableOnce && _objectsEnabled)
		{
			// Turning the component off runs OnDisable, which unsubscribes from every switch.
			enabled = false;
		}
	}
}
