/*
 * Shows or hides lists of objects according to whether one Rewired player currently has a joystick
 * or a keyboard. The check runs on enable and again whenever any controller connects or
 * disconnects. The event handlers are registered only while the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class PlayerControllerToggle : MonoBehaviour
{
	public int _playerId;

	public bool _toggleIfHasJoystick;
	public bool _toggleIfHasKeyboard;

	public List<GameObject> _joystickToggleOn;
	public List<GameObject> _joystickToggleOff;
	public List<GameObject> _keyboardToggleOn;
	public List<GameObject> _keyboardToggleOff;

	void OnEnable()
	{
		ReInput.ControllerConnectedEvent += ControllerConnectedEvent;
		ReInput.ControllerDisconnectedEvent += ControllerDisconnectedEvent;
		Toggle ();
	}

	void Toggle()
	{
		Player player = ReInput.players.GetPlayer (_playerId);

		// An unknown player id leaves every object as it was.
		if (player != null)
		{
			// Each flag gates its own pair of lists: On objects are active when the player has
			// that device, and Off objects when it does not.
			if (_toggleIfHasJoystick)
			{
				bool has_joystick = (player.controllers.joystickCount > 0);
				for (int i = 0; i < _joystickToggleOn.Count; ++i)
				{
					_joystickToggleOn [i].SetActive (has_joystick);
				}
				for (int i = 0; i < _joystickToggleOff.Count; ++i)
				{
					_joystickToggleOff [i].SetActive (!has_joystick);
				}
			}
			if (_toggleIfHasKeyboard)
			{
				for (int i = 0; i < _keyboardToggleOn.Count; ++i)
				{
					_keyboardToggleOn [i].SetActive (player.controllers.hasKeyboard);
				}
				for (int i = 0; i < _keyboardToggleOff.Count; ++i)
				{
					_keyboardToggleOff [i].SetActive (!player.controllers.hasKeyboard);
				}
			}
		}
	}

	void ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
	{
		Toggle ();
	}

	void ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
	{
		Toggle ();
	}

	void OnDisable()
	{
		ReInput.ControllerConnectedEvent -= ControllerConnectedEvent;
		ReInput.ControllerDisconnectedEvent -= ControllerDisconnectedEvent;
	}
}
