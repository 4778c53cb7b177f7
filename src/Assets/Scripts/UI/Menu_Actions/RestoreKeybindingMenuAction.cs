/*
 * Menu action that resets one player's keyboard or joystick bindings to their starting maps and
 * blanks that player's stored binding XML strings. It then refreshes every binding button label
 * and raises ControllerBindingsChanged.
 */
using UnityEngine;
using Rewired;

public class RestoreKeybindingMenuAction : BaseMenuAction
{
	public GameObject _bindingButtonHolder;

	public ControllerType _controllerType;

	public ChangeKeyboardLayoutMenuAction _changeKeyboardLayout;

	protected override void Awake()
	{
		base.Awake();

		// When no layout action is assigned, the first one found under the parent's subtree is
		// used.
		if (_changeKeyboardLayout == null)
		{
			_changeKeyboardLayout = transform.parent.GetComponentInChildren<ChangeKeyboardLayoutMenuAction>();
		}
	}

	public override void Activate()
	{
		// The player id comes from the first active ChangeKeyboardBindingMenuAction under
		// _bindingButtonHolder, so the holder needs at least one active binding button.
		int player_id = _bindingButtonHolder.GetComponentInChildren<ChangeKeyboardBindingMenuAction>()._playerId;
		Player player = ReInput.players.GetPlayer(player_id);
		if (_controllerType == ControllerType.Keyboard)
		{
			// Only maps in the currently used keyboard layout are cleared, and ChangeKeyboardMap
			// then reapplies that layout.
			player.controllers.maps.ClearMapsInLayout(ControllerType.Keyboard, (int)_changeKeyboardLayout._usedKeyboardLayout.keyboardLayoutType, false);
			_changeKeyboardLayout.ChangeKeyboardMap();

			// Only players 0 and 1 have stored strings, so any other id has its bindings reset
			// without any change to save data.
			if (player_id == 0)
			{
				SaveManager.GetInstance().GetSaveOptions.keyboardXML = "";
				SaveManager.GetInstance().GetSaveOptions.mouseXML = "";
				SaveManager.GetInstance().GetSaveOptions.keyboardXMLUI = "";
			}
			else if (player_id == 1)
			{
				SaveManager.GetInstance().GetSaveOptions.keyboardXMLPlayer2 = "";
				SaveManager.GetInstance().GetSaveOptions.mouseXMLPlayer2 = "";
				SaveManager.GetInstance().GetSaveOptions.keyboardXMLPlayer2UI = "";
			}
		}
		else if (_controllerType == ControllerType.Joystick)
		{
			player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
			PlatformManager.Instance.InitController(player);

			if (player_id == 0)
			{
				SaveManager.GetInstance().GetSaveOptions.joystickXML = "";
				SaveManager.GetInstance().GetSaveOptions.joystickXMLUI = "";
			}
			else if (player_id == 1)
			{
				SaveManager.GetInstance().GetSaveOptions.joystickXMLPlayer2 = "";
				SaveManager.GetInstance().GetSaveOptions.joystickXMLPlayer2UI = "";
			}
		}

		// Each label is updated in its own try block, so a failing glyph is logged and the
		// remaining buttons still refresh.
		ChangeKeyboardBindingMenuAction[] change_bindings = _bindingButtonHolder.GetComponentsInChildren<ChangeKeyboardBindingMenuAction>();
		for (int i = 0; i < change_bindings.Length; ++i)
		{
			try
			{
				change_bindings[i].UpdateText();
			}
			catch (System.Exception e)
			{
				Debug.LogError("Error updating glyph of: " + change_bindings[i]._mainInputType.ToString());
				Debug.LogError(e.StackTrace);
			}
		}

		ActionDelegateOverride.Invoke(GameUtil.ControllersManager.ControllerBindingsChanged);
	}
}
