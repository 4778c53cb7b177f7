/*
 * Menu entry that opens the keyboard or gamepad rebinding panel for one player, chosen by the
 * controller type the ControllersManager reports for _playerId. Activate runs the base action
 * first, then reads the assignation, passes _playerId to the helper components of the chosen panel
 * and shows it. AssignationChanged disables the button and tints its text when that player has no
 * controller. On PS4 the whole entry is hidden at Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;
using TMPro;

public class RebindKeyboardOrJoystickMenuAction : ApplyControllersAssignationMenuAction
{
	public int _playerId;

	public GameObject _keyboardRebinding;
	public GameObject _gamepadRebinding;
	public LocalizedUIText _howToRebindGamepad;

	public ChangeKeyboardLayoutMenuAction _changeKeyboardLayout;

	protected override void Awake()
	{
		if (GameUtil.GetPlatformType(false) == PlatformType.PS4)
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			// On PS4 this line is never reached, so base.Awake never runs there.
			base.Awake();
		}
	}

	protected override void AssignationChanged()
	{
		base.AssignationChanged();
		// This runs after the base update, so the disabled state is applied last when the player's
		// type is NONE.
		if (GameUtil.ControllersManager.GetCurrentAssignation()[_playerId] == ControllersManager.ControllerType.NONE)
		{
			_button.enabled = false;
			_button.GetComponentInChildren<TMP_Text>().color = _buttonTextDisabledColor;
		}
	}

	private Dictionary<int, ControllersManager.ControllerType> currentAssignation;
	public override void Activate()
	{
		base.Activate();

		// The dictionary is keyed by player id, so a _playerId with no entry throws
		// KeyNotFoundException here.
		currentAssignation = GameUtil.ControllersManager.GetCurrentAssignation();

		GameObject rebinding_object = null;
		if (currentAssignation[_playerId] == ControllersManager.ControllerType.GAMEPAD)
		{
			rebinding_object = _gamepadRebinding;
			if (_howToRebindGamepad != null)
			{
				_howToRebindGamepad.forcedPlayerId = _playerId;
			}
		}
		else if (currentAssignation[_playerId] == ControllersManager.ControllerType.KEYBOARD)
		{
			rebinding_object = _keyboardRebinding;
			if (_changeKeyboardLayout != null)
			{
				_changeKeyboardLayout._playerId = _playerId;
			}
		}

		// Any type other than GAMEPAD or KEYBOARD, NONE included, leaves rebinding_object null, so
		// no panel opens.
		if (rebinding_object == null)
		{
			return;
		}

		// The true argument also reaches inactive children, so hidden binding buttons get the
		// player id before the panel is shown.
		ChangeKeyboardBindingMenuAction[] actions = rebinding_object.GetComponentsInChildren<ChangeKeyboardBindingMenuAction>(true);
		for (int i = 0; i < actions.Length; ++i)
		{
			actions[i]._playerId = _playerId;
		}

		if (_playerId == 0)
		{
			// Player 0 is given keyboard and mouse id 0 only when neither player 0 nor player 1
			// already holds a keyboard.
			if (!ReInput.players.GetPlayer(_playerId).controllers.hasKeyboard
			    && !ReInput.players.GetPlayer(1).controllers.hasKeyboard)
			{
				ReInput.players.GetPlayer(_playerId).controllers.AddController(ControllerType.Keyboard, 0, false);
				ReInput.players.GetPlayer(_playerId).controllers.AddController(ControllerType.Mouse, 0, false);
			}
		}
		
		// The panel is activated last, after every binding button under it has its player id.
		rebinding_object.SetActive(true);
	}
}
