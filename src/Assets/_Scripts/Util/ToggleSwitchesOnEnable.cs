/*
 * On enable, sets each switch on or off, or flips it from its current isActive state, with
 * force-on winning over force-off. With _onlyToggleOnce the component disables itself, so later
 * enables of the object do nothing.
 */
using UnityEngine;

public class ToggleSwitchesOnEnable : MonoBehaviour
{
	public BaseSwitch[] _switches;
	public bool _forceToggleOn;
	public bool _forceToggleOff;
	public bool _onlyToggleOnce;

	void OnEnable()
	{
		foreach (var networkedSwitch in _switches)
		{
			if (_forceToggleOn)
			{
				networkedSwitch.ToggleSwitch(true);
			}
			else if (_forceToggleOff)
			{
				networkedSwitch.ToggleSwitch(false);
			}
			else
			{
				if (networkedSwitch.isActive)
				{
					// Toggle off
					networkedSwitch.ToggleSwitch(false);
				}
				else
				{
					// Toggle On
					networkedSwitch.ToggleSwitch(true);
				}
			}
		}

		if (_onlyToggleOnce)
		{
			enabled = false;
		}
	}
}
