/*
 * Lets a menu button rebind one game action, plus optional companion actions, to a keyboard key,
 * mouse element or joystick element through Rewired, and shows the current binding as text or a
 * glyph. Activate starts a three-state cycle driven by Update: it disables the UI EventSystem and
 * waits 0.15 s. It then polls the device each frame until a press or the back action arrives,
 * writes the new element into the player's controller maps, and re-enables the EventSystem after
 * another 0.15 s. When the chosen element is already used by a checked action, the two bindings
 * are swapped within the same map. Any binding change redraws every tagged rebind button through
 * UpdateText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One instance handles one visible binding; _controllerType decides whether it polls the keyboard
/// and mouse or a joystick, and which maps it reads when drawing its label.
/// </summary>
public class ChangeKeyboardBindingMenuAction : BaseMenuAction
{
	public ControllerType _controllerType;

	/// <summary>
	/// Lets data serialized under the name inputType load into this field; its integer value is
	/// used as the Rewired action id whose binding is shown and replaced.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("inputType")]
	public InputType _mainInputType;

	/// <summary>
	/// Extra actions that receive the same polled element each time the main action is rebound,
	/// each written to its own map entry; conflicts with these are treated like conflicts with the
	/// main action in IsConflictingAction.
	/// </summary>
	public List<InputType> _otherInputTypesToRebind = new List<InputType>();
	/// <summary>
	/// When either flag is set, lookups pick the element map whose axis contribution is Positive or
	/// Negative, so one axis action can have one button per direction; Positive wins if both are
	/// set.
	/// </summary>
	public bool _isPositiveAxis;
	public bool _isNegativeAxis;

	[Tooltip("Change a sprite size when using sprite with TextMeshPro. Must be in percentage (%)")]
	public string _spriteRelativeSize = "100%";
	public TextMeshProUGUI _uiText;
	public Image _image;
	public Image _mouseImage;

	public int _playerId;
	private Player _player;
	private Controller _controller;

	/// <summary>
	/// 0 idle, 1 waiting for input, 2 input handled and waiting to re-enable the EventSystem.
	/// </summary>
	private int _pollState;
	/// <summary>
	/// Real time at which polling may begin, 0.15 s after Activate; it is also the phase reference
	/// for the flashing icon.
	/// </summary>
	private float _pollStartTime;
	private float _restoreEventSystemTime;
	private EventSystem _eventSystem;
	/// <summary>
	/// _imageFull is the image color at Awake and _imageTransparent the same color at half alpha,
	/// e.g. alpha 1 becomes 0.5; Update blends between them while polling.
	/// </summary>
	private Color _imageFull;
	private Color _imageTransparent;

	public bool UsingKeyboardAndMouse()
	{
		return _controllerType == ControllerType.Mouse || _controllerType == ControllerType.Keyboard;
	}

	protected override void Awake()
	{
		base.Awake();

		// Falls back to the first TextMeshProUGUI under this object when none is assigned.
		if (_uiText == null)
		{
			_uiText = GetComponentInChildren<TextMeshProUGUI>();
		}

		_player = ReInput.players.GetPlayer(_playerId);

		// Cached here and used without null checks by Activate and RestoreEventSystem, so an
		// EventSystem must be current when Awake runs.
		_eventSystem = EventSystem.current;

		if (_image != null)
		{
			_imageFull = _image.color;
			_imageTransparent = new Color(_imageFull.r, _imageFull.g, _imageFull.b, _imageFull.a / 2f);
		}
	}

	/// <summary>
	/// Refetches the player, subscribes to controller assignment so glyphs follow a newly assigned
	/// controller, records the current controller and redraws the label; OnDisable removes the same
	/// handler.
	/// </summary>
	void OnEnable()
	{
		if (ReInput.players != null)
		{
			_player = ReInput.players.GetPlayer(_playerId);
		}
		else
		{
			Debug.LogWarning("Rewired.ReInput.players is NULL");
		}

		if (GameUtil.ControllersManager != null)
		{
			GameUtil.ControllersManager.AssignedControllerToPlayerZero += OnControllerConnected;
		}
		else
		{
			Debug.LogWarning("GameUtil.ControllersManager is NULL");
		}

		SetController();

		UpdateText();
	}

	/// <summary>
	/// Disabling mid-poll still re-enables the EventSystem and resets the state, so UI input is not
	/// left switched off.
	/// </summary>
	void OnDisable()
	{
		RestoreEventSystem();
		_pollState = 0;

		if (GameUtil.ControllersManager != null)
		{
			GameUtil.ControllersManager.AssignedControllerToPlayerZero -= OnControllerConnected;
		}
		else
		{
			Debug.LogWarning("GameUtil.ControllersManager is NULL");
		}
	}

	/// <summary>
	/// Enters state 1. The EventSystem is switched off so the press used to pick a binding does not
	/// also navigate or submit the menu, and polling is delayed 0.15 s so input still held from
	/// activating the button is not read straight away.
	/// </summary>
	public override void Activate()
	{
		_pollState = 1;
		_pollStartTime = Time.realtimeSinceStartup + 0.15f;
		_eventSystem.enabled = false;
	}

	void Update()
	{
		if (_pollState == 1)
		{
			//flash the binding icon while we're waiting
			if (UsingKeyboardAndMouse() && _mouseImage != null && _mouseImage.gameObject.activeSelf)
			{
				// At activation the PingPong argument is 0, giving the start color; it reaches 1
				// after 0.5 s and returns to 0 at 1 s, so the icon pulses once per second between
				// black and 70% white.
				_mouseImage.color = Color.Lerp(Color.black, Color.white * 0.7f, Mathf.PingPong(2.0f * (Time.realtimeSinceStartup + 0.15f - _pollStartTime), 1.0f));
			}
			else if (_controllerType == ControllerType.Joystick || _controllerType == ControllerType.Keyboard)
			{
				if (_image != null)
				{
					_image.color = Color.Lerp(_imageFull, _imageTransparent, Mathf.PingPong(2.0f * (Time.realtimeSinceStartup + 0.15f - _pollStartTime), 1.0f));
				}
			}

			// Polling starts only once the 0.15 s delay has passed, while the flash above runs
			// from the moment of activation.
			if (_pollStartTime < Time.realtimeSinceStartup)
			{
				ControllerMap keyboardButtonMap = null;
				ControllerMap mouseButtonMap = null;
				ControllerMap keyboardAxisMap = null;
				ControllerMap mouseAxisMap = null;

				ControllerMap joystickButtonMap = null;
				ControllerMap joystickAxisMap = null;

				bool cancelPolling = false;

				// The player's first assigned joystick is preferred over the globally last active
				// one; category 1 holds UI inputs and category 0 the rest, matching IsUIInput.
				if (_controllerType == ControllerType.Joystick)
				{
					Joystick joystick = (Joystick)ReInput.controllers.GetLastActiveController(ControllerType.Joystick);
					if (_player.controllers.joystickCount > 0)
					{
						joystick = _player.controllers.Joysticks[0];
					}
					if (joystick != null)
					{
						joystickAxisMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, joystick.id, 1);
						joystickButtonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, joystick.id, 0);
					}
				}
				else if (_controllerType == ControllerType.Keyboard || _controllerType == ControllerType.Mouse)
				{
					// Both devices' maps are fetched because a keyboard-mode button also accepts a
					// mouse press, and moving a binding between the two must clear the other
					// device's entry.
					keyboardButtonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 0);
					keyboardAxisMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 1);
					mouseButtonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 0);
					mouseAxisMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 1);
				}

				// Reading the back action here ends polling in every mode; later branches only
				// ever set the flag to true, so it cannot be cleared again this frame.
				cancelPolling = GameUtil.MainPlayerController.GetActionStart(GameUtil.GetLocalizedBackButton());

				// Only Keyboard and Joystick have polling branches; a Mouse-typed button ends
				// polling only through the back action.
				if (_controllerType == ControllerType.Keyboard)
				{
					ControllerPollingInfo polledInput = PollKeyboardForInput();

					if (polledInput.controllerType == ControllerType.Keyboard)
					{
						//if they pressed escape cancel polling
						if (polledInput.keyboardKey == KeyCode.Escape)
						{
							cancelPolling = true;
						}
						else if (polledInput.keyboardKey != KeyCode.None)
						{
							// Each action is written to the category 1 map when it is a UI input
							// and to category 0 otherwise; the companion actions follow the main
							// one with the same key.
							ReassignKeyboardButton(_mainInputType, polledInput, IsUIInput(_mainInputType) ? keyboardAxisMap : keyboardButtonMap, IsUIInput(_mainInputType) ? mouseAxisMap : mouseButtonMap);
							foreach (InputType otherInputType in _otherInputTypesToRebind)
							{
								ReassignKeyboardButton(otherInputType, polledInput, IsUIInput(otherInputType) ? keyboardAxisMap : keyboardButtonMap, IsUIInput(otherInputType) ? mouseAxisMap : mouseButtonMap);
							}
							cancelPolling = true;
						}
					}
					else if (polledInput.controllerType == ControllerType.Mouse)
					{
						// Mouse presses are accepted only for element identifier ids above 1, so
						// ids 0 and 1 never become bindings here.
						if (polledInput.success && polledInput.elementIdentifierId > 1)
						{
							ReassignMouseButton(_mainInputType, polledInput, IsUIInput(_mainInputType) ? keyboardAxisMap : keyboardButtonMap, IsUIInput(_mainInputType) ? mouseAxisMap : mouseButtonMap);
							foreach (InputType otherInputType in _otherInputTypesToRebind)
							{
								ReassignMouseButton(otherInputType, polledInput, IsUIInput(otherInputType) ? keyboardAxisMap : keyboardButtonMap, IsUIInput(otherInputType) ? mouseAxisMap : mouseButtonMap);
							}
							cancelPolling = true;
						}
					}
				}
				else if (_controllerType == ControllerType.Joystick)
				{
					ControllerPollingInfo polledInput = PollJoystickForInput();
					// Only a successful poll ends joystick polling; when every element is filtered
					// out in PollJoystickForInput, polling continues next frame.
					if (polledInput.success)
					{
						ReassignJoystickButton(_mainInputType, polledInput, IsUIInput(_mainInputType) ? joystickAxisMap : joystickButtonMap);
						foreach (InputType otherInputType in _otherInputTypesToRebind)
						{
							ReassignJoystickButton(otherInputType, polledInput, IsUIInput(otherInputType) ? joystickAxisMap : joystickButtonMap);
						}
						cancelPolling = true;
					}
				}

				if (cancelPolling == true)
				{
					// State 2 keeps the EventSystem off for another 0.15 s, so it is not
					// re-enabled in the same frame as the press just handled.
					_pollState = 2;
					_restoreEventSystemTime = Time.realtimeSinceStartup + 0.15f;

					//restore mouse image to white
					if (UsingKeyboardAndMouse() && _mouseImage != null && _mouseImage.gameObject.activeSelf)
					{
						_mouseImage.color = Color.white;
					}
					else if (_controllerType == ControllerType.Joystick || _controllerType == ControllerType.Keyboard)
					{
						if (_image != null)
						{
							_image.color = _imageFull;
						}

					}
					// Text color, icons and label are reset whether a binding was made or polling
					// was cancelled.
					_uiText.color = Color.white;

					UpdateText();
				}
			}
		}
		else if (_pollState == 2)
		{
			if (Time.realtimeSinceStartup > _restoreEventSystemTime)
			{
				RestoreEventSystem();
				_pollState = 0;
			}
		}
	}

	/// <summary>
	/// Builds an assignment from the polled key with no modifiers, reusing the current entry's
	/// action, axis contribution and element map id so ReplaceOrCreateElementMap overwrites that
	/// entry instead of adding one. Type is Button for a button entry and KeyboardKey otherwise. If
	/// the action has no current keyboard entry, nothing changes and no notification is sent.
	/// </summary>
	private void ReassignKeyboardButton(InputType changingInputType, ControllerPollingInfo polledInput, ControllerMap keyboardMap, ControllerMap mouseMap)
	{
		ActionElementMap actionElementMap = GetKeyboardActionElementMap(changingInputType);

		if (actionElementMap == null)
		{
			return;
		}

		ElementAssignment existingAssignment = new ElementAssignment(
			polledInput.keyboardKey,
			ModifierKeyFlags.None,
			actionElementMap.actionId,
			actionElementMap.axisContribution
		);

		existingAssignment.elementMapId = actionElementMap.id;
		existingAssignment.type = actionElementMap.elementType == ControllerElementType.Button ? ElementAssignmentType.Button : ElementAssignmentType.KeyboardKey;
		// A null or empty result means no swap is needed.
		IEnumerable<ElementAssignmentConflictInfo> conflicts = FindAllConflicts(existingAssignment, keyboardMap);

		if (conflicts != null && conflicts.Count() > 0)
		{
			SwapAssignments(existingAssignment, actionElementMap, keyboardMap, conflicts);
		}
		else
		{
			keyboardMap.ReplaceOrCreateElementMap(existingAssignment);

			//in cae there is a mouse binding for this action
			if( mouseMap != null)
				mouseMap.DeleteElementMap(actionElementMap.id);

			Debug.Log("Assign: " + ((InputType)existingAssignment.actionId).ToString() + " to " + existingAssignment.elementIdentifierId.ToString());
		}

		// Called after the maps are updated, whether or not a swap was done.
		GameUtil.ControllersManager.ControllerBindingsChangedInMenu();
	}

	/// <summary>
	/// Mirrors ReassignKeyboardButton for a mouse element: an axis element keeps the polled pole as
	/// its range (Negative pole gives AxisRange.Negative, anything else Positive), while a button
	/// uses the element id alone. Without a conflict, the keyboard entry with the same element map
	/// id is deleted so the action moves from key to mouse.
	/// </summary>
	private void ReassignMouseButton(InputType changingInputType, ControllerPollingInfo polledInput, ControllerMap keyboardMap, ControllerMap mouseMap)
	{
		ActionElementMap actionElementMap = GetMouseActionElementMap(changingInputType);

		if (actionElementMap == null)
		{
			return;
		}
		ElementAssignment existingAssignment;
		if (polledInput.elementType == ControllerElementType.Axis)
		{
			existingAssignment = new ElementAssignment(
				polledInput.elementIdentifierId,
				polledInput.axisPole == Pole.Negative ? AxisRange.Negative : AxisRange.Positive,
				actionElementMap.actionId,
				actionElementMap.axisContribution
			);
		}
		else
		{
			existingAssignment = new ElementAssignment(
				polledInput.elementIdentifierId,
				actionElementMap.actionId,
				actionElementMap.axisContribution
			);
		}

		existingAssignment.elementMapId = actionElementMap.id;
		existingAssignment.type = actionElementMap.elementType == ControllerElementType.Button ? ElementAssignmentType.Button : ElementAssignmentType.KeyboardKey;
		IEnumerable<ElementAssignmentConflictInfo> conflicts = FindAllConflicts(existingAssignment, mouseMap);

		if (conflicts != null && conflicts.Count() > 0)
		{
			SwapAssignments(existingAssignment, actionElementMap, mouseMap, conflicts);
		}
		else
		{
			mouseMap.ReplaceOrCreateElementMap(existingAssignment);
			keyboardMap.DeleteElementMap(actionElementMap.id);

			Debug.Log("Assign: " + ((InputType)existingAssignment.actionId).ToString() + " to " + existingAssignment.elementIdentifierId.ToString());
		}

		GameUtil.ControllersManager.ControllerBindingsChangedInMenu();
	}

	/// <summary>
	/// Same flow for the joystick map only; unlike the keyboard and mouse paths it does not set
	/// assignment.type and clears no other device's map.
	/// </summary>
	private void ReassignJoystickButton(InputType changingInputType, ControllerPollingInfo polledInput, ControllerMap joystickMap)
	{
		ActionElementMap actionElementMap = GetJoystickActionElementMap(changingInputType);

		if (actionElementMap == null) { return; }

		ElementAssignment existingAssignment = default;

		if (polledInput.elementType == ControllerElementType.Axis)
		{
			existingAssignment = new ElementAssignment(
				polledInput.elementIdentifierId, 
				polledInput.axisPole == Pole.Negative ? AxisRange.Negative : AxisRange.Positive, 
				actionElementMap.actionId,
				actionElementMap.axisContribution
			);
		}
		else
		{
			existingAssignment = new ElementAssignment(
				polledInput.elementIdentifierId,
				actionElementMap.actionId,
				actionElementMap.axisContribution
			);
		}

		existingAssignment.elementMapId = actionElementMap.id;
		IEnumerable<ElementAssignmentConflictInfo> conflicts = FindAllConflicts(existingAssignment, joystickMap);

		if (conflicts != null && conflicts.Count() > 0)
		{
			SwapAssignments(existingAssignment, actionElementMap, joystickMap, conflicts);
		}
		else
		{
			joystickMap.ReplaceOrCreateElementMap(existingAssignment);
			Debug.Log("Assign: " + ((InputType)existingAssignment.actionId).ToString() + " to " + existingAssignment.elementIdentifierId.ToString());
		}

		GameUtil.ControllersManager.ControllerBindingsChangedInMenu();
	}

	/// <summary>
	/// Returns null, meaning no conflicts, when the new action is a debug camera action or not on
	/// the checked list for this map's device. Otherwise it takes Rewired's conflicts for the
	/// element and keeps those whose action is also checked, not debug and accepted by
	/// IsConflictingAction. Copying into a List lets callers count and iterate the result more than
	/// once without re-running the filter.
	/// </summary>
	IEnumerable<ElementAssignmentConflictInfo> FindAllConflicts(ElementAssignment assignment, ControllerMap map)
	{
		if (!ShouldCheckConflict((InputType)assignment.actionId, map.controllerType) || IsDebugInput((InputType)assignment.actionId))
		{
			return null;
		}

		ElementAssignmentConflictCheck conflictCheck = assignment.ToElementAssignmentConflictCheck();
		IEnumerable<ElementAssignmentConflictInfo> conflicts = map.ElementAssignmentConflicts(conflictCheck);

		return new List<ElementAssignmentConflictInfo>(System.Linq.Enumerable.Where(
			conflicts, p => ShouldCheckConflict((InputType)p.actionId, map.controllerType) && !IsDebugInput((InputType)p.actionId) && IsConflictingAction(assignment, p)));
	}

    /// <summary>
    /// A conflict with a different action always counts. A conflict with this button's own main or
    /// companion actions counts only for an axis-side button, e.g. moving the positive side of
    /// HORIZONTAL onto the key holding its negative side swaps the two sides; for a plain button it
    /// is ignored and the entry is simply replaced.
    /// </summary>
    bool IsConflictingAction(ElementAssignment assignment, ElementAssignmentConflictInfo other)
    {
		if( other.actionId == (int)_mainInputType || _otherInputTypesToRebind.Contains((InputType)other.actionId) )
        {
			//check if both controls are either positive or negative
            if (_isPositiveAxis || _isNegativeAxis)
            {
                return true;
            }
            return false;
        }
        return true;
    }

	/// <summary>
	/// For each conflict it finds that action's entry with the conflict's element map id in the
	/// same map and rewrites it to the element the rebound action held before, keeping that entry's
	/// axis range and contribution; then the new assignment is written. Example: INTERACT on E and
	/// ACTION_ACCEPT on Space; moving INTERACT to Space leaves ACTION_ACCEPT on E.
	/// </summary>
	void SwapAssignments(ElementAssignment newAssignment, ActionElementMap activeActionMap, ControllerMap conflictMap, IEnumerable<ElementAssignmentConflictInfo> conflicts)
	{
		if (conflicts.Count() > 0)
		{
			foreach (ElementAssignmentConflictInfo conflict in conflicts)
			{
				Debug.Log(conflict);
				List<ActionElementMap> oldMap = new List<ActionElementMap>();
				conflictMap.GetElementMapsWithAction(conflict.actionId, oldMap);

				foreach (ActionElementMap map in oldMap)
				{
					if (conflict.elementMapId == map.id)
					{
						ElementAssignment assignment = default;

						// Keyboard entries are keyed by key code, mouse and joystick entries by
						// element identifier id; axis elements also carry the conflicting entry's
						// range.
						if (conflictMap.controllerType == ControllerType.Keyboard)
						{
							assignment = new ElementAssignment(
								activeActionMap.keyCode,
								ModifierKeyFlags.None,
								conflict.actionId,
								map.axisContribution
							);
							assignment.elementMapId = conflict.elementMapId;
							assignment.type = activeActionMap.elementType == ControllerElementType.Button ? ElementAssignmentType.Button : ElementAssignmentType.KeyboardKey;
						}
						else if (conflictMap.controllerType == ControllerType.Mouse)
						{
							if (activeActionMap.elementType == ControllerElementType.Axis)
							{
								assignment = new ElementAssignment(
								activeActionMap.elementIdentifierId,
								map.axisRange,
								conflict.actionId,
								map.axisContribution
							);
							}
							else
							{
								assignment = new ElementAssignment(
								activeActionMap.elementIdentifierId,
								conflict.actionId,
								map.axisContribution
							);
							}
							assignment.elementMapId = conflict.elementMapId;
							assignment.type = activeActionMap.elementType == ControllerElementType.Button ? ElementAssignmentType.Button : ElementAssignmentType.KeyboardKey;
						}
						else if (conflictMap.controllerType == ControllerType.Joystick)
						{
							if (activeActionMap.elementType == ControllerElementType.Axis)
							{
								assignment = new ElementAssignment(
								activeActionMap.elementIdentifierId,
								map.axisRange,
								conflict.actionId,
								map.axisContribution
							);
							}
							else
							{
								assignment = new ElementAssignment(
								activeActionMap.elementIdentifierId,
								conflict.actionId,
								map.axisContribution
							);
							}
							assignment.elementMapId = conflict.elementMapId;
						}

						conflictMap.ReplaceOrCreateElementMap(assignment);
						Debug.Log("Conflict: " + ((InputType)assignment.actionId).ToString() + " to " + assignment.elementIdentifierId.ToString());
					}
				}

				// Runs once per conflict and targets category 0 of the other device.
				if (conflictMap.controllerType == ControllerType.Keyboard)
				{
					//we know that the map of new item has been deleted already so we only need the opposite immputs
					_player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 0).DeleteElementMap(activeActionMap.id);
				}
				else if (conflictMap.controllerType == ControllerType.Mouse)
				{
					//we know that the map of new item has been deleted already so we only need the opposite immputs
					_player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 0).DeleteElementMap(activeActionMap.id);
				}
			}

			newAssignment.axisContribution = activeActionMap.axisContribution;

			conflictMap.ReplaceOrCreateElementMap(newAssignment);
			Debug.Log("Assign: " + ((InputType)newAssignment.actionId).ToString() + " to " + newAssignment.elementIdentifierId.ToString());

			// Swaps change other actions' bindings too, so every rebind button redraws, not only
			// this one.
			UpdateAllBindingTexts();
		}
	}

	/// <summary>
	/// Selects category 1 for these six UI actions and category 0 for the rest whenever a map is
	/// picked.
	/// </summary>
	private bool IsUIInput(InputType inputType)
	{
		if (inputType == InputType.UI_CANCEL || inputType == InputType.UI_PAUSE || inputType == InputType.UI_APPLY
			|| inputType == InputType.UI_SUBMIT || inputType == InputType.UI_HORIZONTAL || inputType == InputType.UI_VERTICAL)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Debug camera actions are excluded on both sides of the conflict check, so they never trigger
	/// or take part in a swap.
	/// </summary>
	private bool IsDebugInput(InputType inputType)
	{
		if (inputType == InputType.CAMERA_DEBUG_ZOOM || inputType == InputType.CAMERA_DEBUG_CHANGE_TARGET || inputType == InputType.CAMERA_DEBUG_REMOVE_TARGET
			|| inputType == InputType.CAMERA_DEBUG_HORIZONTAL || inputType == InputType.CAMERA_DEBUG_VERTICAL || inputType == InputType.CAMERA_DEBUG_SAVE
			|| inputType == InputType.CAMERA_DEBUG_LOAD)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Decides which actions take part in swapping, per device: twelve movement, interaction and UI
	/// actions on every device, four more on joysticks and one more on keyboard or mouse. Any other
	/// action can share an element with them without a swap.
	/// </summary>
	private bool ShouldCheckConflict(InputType inputType, ControllerType controllerType)
	{
		if (controllerType == ControllerType.Joystick)
		{
			if (inputType == InputType.OPEN_INVENTORY || inputType == InputType.MUSIC_NOTE_BOT || inputType == InputType.MUSIC_NOTE_MID || inputType == InputType.MUSIC_NOTE_TOP)
			{
				return true;
			}
		}

		if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
		{
			if (inputType == InputType.OPEN_REQUEST_LOG)
			{
				return true;
			}
		}

		if (inputType == InputType.VERTICAL
			|| inputType == InputType.HORIZONTAL
			|| inputType == InputType.INTERACT
			|| inputType == InputType.ACTION_ACCEPT
			|| inputType == InputType.ACTION_ACCEPT_ALTERNATIVE
			|| inputType == InputType.ACTION_CANCEL
			|| inputType == InputType.UI_VERTICAL
			|| inputType == InputType.UI_HORIZONTAL
			|| inputType == InputType.UI_SUBMIT
			|| inputType == InputType.UI_CANCEL
			|| inputType == InputType.UI_COMMIT_TRADE
			|| inputType == InputType.UI_APPLY)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Reselecting this button puts UI focus back on it after polling, so navigation continues from
	/// here.
	/// </summary>
	private void RestoreEventSystem()
	{
		_eventSystem.enabled = true;
		_eventSystem.SetSelectedGameObject(gameObject);
	}

	/// <summary>
	/// Finds active objects tagged RebindingButton and redraws each one that has this component;
	/// inactive buttons are skipped and redraw on their next OnEnable.
	/// </summary>
	public static void UpdateAllBindingTexts()
	{
		var bindingTexts = GameObject.FindGameObjectsWithTag("RebindingButton");
		foreach (GameObject gameObject in bindingTexts)
		{
			ChangeKeyboardBindingMenuAction menuAction = gameObject.GetComponent<ChangeKeyboardBindingMenuAction>();
			if (menuAction != null)
			{
				menuAction.UpdateText();
			}
		}
	}

	/// <summary>
	/// Returns early without a text component. For keyboard or mouse, a mouse binding sets the name
	/// and mouse sprite first, and a keyboard binding, if any, overrides the name and key sprite.
	/// For joysticks the label is a sprite tag from CheckForJoystickSprite and the image uses the
	/// glyph manager's sprite. The last block decides which of text, key image and mouse image stay
	/// visible.
	/// </summary>
	public void UpdateText()
	{
		if (_uiText == null)
		{
			return;
		}

		string displayName = "UNKNOWN";
		Sprite displaySpriteMouse = null;
		Sprite displaySprite = null;

		bool isActionElementButtons = false;

		bool isMouseKey = false;

		ActionElementMap actionMouse = null;
		ActionElementMap actionKeyboard = null;

		if (_controllerType == ControllerType.Keyboard || _controllerType == ControllerType.Mouse)
		{
			actionMouse = GetMouseActionElementMap(_mainInputType);
			if (actionMouse != null)
			{
				displayName = GameUtil.GlyphsManager.GetLocalizedKeyName(actionMouse);
				displaySpriteMouse = GameUtil.GlyphsManager.SelectMouseButtonSprite(actionMouse.elementIdentifierId);
				// With a mouse binding the key image gets the sprite returned for KeyCode.A.
				displaySprite = GameUtil.GlyphsManager.SelectKeyboardButtonSprite(KeyCode.A, out isActionElementButtons);
			}
			actionKeyboard = GetKeyboardActionElementMap(_mainInputType);
			{
				if (actionKeyboard != null)
				{
					displayName = GameUtil.GlyphsManager.GetLocalizedKeyName(actionKeyboard);
					displaySprite = GameUtil.GlyphsManager.SelectKeyboardButtonSprite(actionKeyboard.keyCode, out isActionElementButtons);
					// Set when a keyboard binding exists; it keeps the mouse-image branch below
					// from running.
					isMouseKey = true;
				}
			}
			_uiText.text = displayName;
		}
		else if (_controllerType == ControllerType.Joystick)
		{
			ActionElementMap action = GetJoystickActionElementMap(_mainInputType);
			GlyphsManager.Glyph glyph = default;

			if (action != null)
			{
				if (action.elementIdentifierName != null)
				{
					displayName = CheckForJoystickSprite(action);
				}
				if (displayName == "")
				{
					displayName = action.elementIdentifierName == null ? "UNKNOWN" : action.elementIdentifierName;
				}
				// Axis-side buttons pass true and the entry's contribution to the glyph lookup.
				if (_isPositiveAxis || _isNegativeAxis)
				{
					glyph = GameUtil.GlyphsManager.GetGlyph(_player.id, _mainInputType, action.axisRange, true, action.axisContribution);
				}
				else
				{
					glyph = GameUtil.GlyphsManager.GetGlyph(_player.id, _mainInputType, action.axisRange);
				}
			}

			if (glyph != null)
			{
				displaySprite = glyph.sprite;
				// The sprite asset is set on the text too, so the <sprite=N> tag in the label
				// indexes that asset.
				_uiText.spriteAsset = glyph.spriteAsset;
			}

			_uiText.text = displayName;
		}

		if (_image != null)
		{
			if (displaySprite != null)
			{
				_image.sprite = displaySprite;
			}
			_image.SetNativeSize();
			_image.gameObject.SetActive(true);

			// A mouse binding with no keyboard binding: the mouse image replaces the text.
			if (displaySpriteMouse != null && !isMouseKey)
			{
				_uiText.enabled = false;
				if (_mouseImage != null)
				{
					_mouseImage.sprite = displaySpriteMouse;
					_mouseImage.gameObject.SetActive(true);
				}
			}
			else if (_controllerType == ControllerType.Joystick)
			{
				//disable the image if we don't have a glyph to show and try showing the text
				if (displaySprite == null)
				{
					_uiText.enabled = true;
					_image.gameObject.SetActive(false);
				}
				else
				{
					_uiText.enabled = false;
				}
			}
			else
			{
				// The flag comes from the glyph manager's key sprite lookup; when set, the key
				// image alone shows the binding.
				if (isActionElementButtons)
				{
					_uiText.enabled = false;
				}
				else
				{
					_uiText.enabled = true;
				}

				if (_mouseImage != null)
				{
					_mouseImage.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Turns an element name into a TextMeshPro sprite tag. Words are joined without spaces and
	/// lone "+" or "-" tokens dropped, so "Left Stick X" becomes "LeftStickX", which is looked up
	/// in GameUtil's sprite id tables. On the STADIA platform type the table is chosen from the
	/// current controller's name or hardware GUID, with the last table as fallback; elsewhere one
	/// table is tried, then another. A name found in no table gives sprite index 0.
	/// </summary>
	private string CheckForJoystickSprite(ActionElementMap joystickAction)
	{
		//replace sprites
		string action = joystickAction.elementIdentifierName;
		//element identifiers can have names that are in one of the following formats;
		//buttons: "Button :1", "Button LeftHand.Point", "LeftHand.Grip"
		//axis: "Left Stick X", "Right Stick Y"
		//hats:  "D-Pad Left"
		string[] iconElements = action.Split(' ');
		action = "";

		//join the words of the name, dropping "+" and "-"
		for (int i = 0; i < iconElements.Length; ++i)
		{
			if (!iconElements[i].Equals("+") && !iconElements[i].Equals("-"))
			{
				action += iconElements[i];
			}
		}
		int iconId = 0;
		//read through the joystick button sprite mapping and grab the correct sprite index
		if (GameUtil.GetPlatformType() == PlatformType.STADIA)
		{
			string joystick = string.Empty;
			string guid = string.Empty;

			// _controller comes from SetController; without one both strings stay empty and the
			// fallback table is used.
			if (_controller != null)
			{
				guid = _controller.hardwareTypeGuid.ToString();
				joystick = _controller.name;
			}

			// Sony DualShock 4 – 05c4 and 09cc = cd9718bf-a87a-44bc-8716-60a0def28a9f
			// Google Stadia Controller – cadc4137-a139-4baa-bcbc-faddb8fd03b1
			// Nintendo Pro Controller – 7bf3154b-9db8-4d52-950f-cd0eed8a5819

			if (joystick.Contains("Sony") || guid == "cd9718bf-a87a-44bc-8716-60a0def28a9f")
			{
				if (GameUtil.PS4SpriteIdsMapping.ContainsKey(action))
				{
					GameUtil.PS4SpriteIdsMapping.TryGetValue(action, out iconId);
				}
			}
			else if (joystick.Contains("Stadia") || guid == "cadc4137-a139-4baa-bcbc-faddb8fd03b1")
			{
				if (GameUtil.StadiaSpriteIdsMapping.ContainsKey(action))
				{
					GameUtil.StadiaSpriteIdsMapping.TryGetValue(action, out iconId);
				}

			}
			else if (joystick.Contains("Nintendo") || guid == "7bf3154b-9db8-4d52-950f-cd0eed8a5819")
			{
				if (GameUtil.NintendoSpriteIdsMapping.ContainsKey(action))
				{
					GameUtil.NintendoSpriteIdsMapping.TryGetValue(action, out iconId);
				}

			}
			else
			{
				if (GameUtil.XboxSpriteIdsMapping.ContainsKey(action))
				{
					GameUtil.XboxSpriteIdsMapping.TryGetValue(action, out iconId);
				}
			}
		}
		else
		{			
			if (GameUtil.PS4SpriteIdsMapping.ContainsKey(action))
			{
				GameUtil.PS4SpriteIdsMapping.TryGetValue(action, out iconId);
			}
			else if (GameUtil.XboxSpriteIdsMapping.ContainsKey(action))
			{
				GameUtil.XboxSpriteIdsMapping.TryGetValue(action, out iconId);
			}
		}
		
		//size tag added since we are not resizing from the texture asset. 
		return "<size=" + _spriteRelativeSize + ">" + "<sprite=" + iconId + ">" + "</size>";
	}

	/// <summary>
	/// Reads the player's category 0 mouse map. An axis-side button returns the first entry whose
	/// contribution matches its side, or null if none does; any other button returns the first
	/// entry for the action.
	/// </summary>
	private ActionElementMap GetMouseActionElementMap(InputType inputType)
	{
		ControllerMap joystickMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 0);
		if (joystickMap != null)
		{
			ActionElementMap[] actionMaps = joystickMap.GetElementMapsWithAction((int)inputType);

			if (actionMaps != null && actionMaps.Length > 0)
			{
				if (_isPositiveAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Positive);
					if (actionMap != null) return actionMap;
				}
				else if (_isNegativeAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Negative);
					if (actionMap != null) return actionMap;
				}
				else
				{
					return (actionMaps[0]);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same selection as the mouse lookup, but from category 1 for UI inputs and category 0
	/// otherwise; when the chosen map has no entry for the action it tries the button entries of
	/// the category 1 map.
	/// </summary>
	private ActionElementMap GetKeyboardActionElementMap(InputType inputType)
	{
		ControllerMap keyboardButtonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 0);
		ControllerMap keyboardAxisMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 1);

		ControllerMap keyboardMap = IsUIInput(inputType) ? keyboardAxisMap : keyboardButtonMap;

		if (keyboardButtonMap != null)
		{
			ActionElementMap[] actionMaps = keyboardMap.GetElementMapsWithAction((int)inputType);
			
			if (actionMaps != null && actionMaps.Length > 0)
			{
				if (_isPositiveAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Positive);
					if (actionMap != null) return actionMap;
				}
				else if (_isNegativeAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Negative);
					if (actionMap != null) return actionMap;
				}
				else
				{
					return (actionMaps[0]);
				}
			}
			else
			{
				ControllerMap buttonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 1);
				if (keyboardButtonMap != null)
				{
					ActionElementMap[] buttonActionMaps = buttonMap.GetButtonMapsWithAction((int)inputType);

					if (buttonActionMaps != null && buttonActionMaps.Length > 0)
					{
						return buttonActionMaps[0];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Picks the joystick the same way Update does and the map by IsUIInput. Axis-side buttons only
	/// match entries with element identifier id above 3. When the map has no entry for the action,
	/// a new Button ActionElementMap built from the action id and the map's entry count is
	/// returned, so callers still get an object to read from.
	/// </summary>
	private ActionElementMap GetJoystickActionElementMap(InputType inputType)
	{
		ControllerMap joystickButtonMap = null;
		ControllerMap joystickAxisMap = null;
		ControllerMap joystickMap = null;

		Joystick joystick = (Joystick)ReInput.controllers.GetLastActiveController(ControllerType.Joystick);
		if (_player.controllers.joystickCount > 0)
		{
			joystick = _player.controllers.Joysticks[0];
		}

		if (joystick != null)
		{
			joystickAxisMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, joystick.id, 1);
			joystickButtonMap = _player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, joystick.id, 0);

			joystickMap = IsUIInput(inputType) ? joystickAxisMap : joystickButtonMap;
		}

		if (joystickMap != null)
		{
			ActionElementMap[] actionMaps = joystickMap.GetElementMapsWithAction((int)inputType);

			if (actionMaps != null && actionMaps.Length > 0)
			{
				if (_isPositiveAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Positive && p.elementIdentifierId > 3);
					if (actionMap != null) return actionMap;
				}
				else if (_isNegativeAxis)
				{
					ActionElementMap actionMap = actionMaps.FirstOrDefault(p => p.axisContribution == Pole.Negative && p.elementIdentifierId > 3);
					if (actionMap != null) return actionMap;
				}
				else
				{
					return (actionMaps[0]);
				}
			}
			else
			{
				return (new ActionElementMap((int)inputType, ControllerElementType.Button, joystickMap.elementMapCount));
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the first key down other than AltGr; the None check keeps the earliest match. With no
	/// key down it falls back to the first mouse element, then the first mouse button, and the
	/// returned controllerType tells Update which branch to run.
	/// </summary>
	private ControllerPollingInfo PollKeyboardForInput()
	{
		ControllerPollingInfo polledInput = default;

		IList<ControllerPollingInfo> keys = ReInput.controllers.Keyboard.PollForAllKeysDown();

		foreach (ControllerPollingInfo key in keys)
		{
			if (key.keyboardKey != KeyCode.AltGr && polledInput.keyboardKey == KeyCode.None)
			{
				polledInput = key;
			}
		}

		if (polledInput.success == false)
		{
			polledInput = ReInput.controllers.Mouse.PollForFirstElementDown();
		}

		if (polledInput.success == false)
		{
			polledInput = ReInput.controllers.Mouse.PollForFirstButtonDown();
		}

		return polledInput;
	}

	/// <summary>
	/// Reads the globally last active joystick, not the player's first one used for map lookup. Of
	/// the elements down, ids 0 to 3 are skipped, ids 4 and 5 count only on their positive pole and
	/// higher ids always count; the last qualifying element wins, and with none the default value
	/// is returned.
	/// </summary>
	private ControllerPollingInfo PollJoystickForInput()
	{
		ControllerPollingInfo polledInput = default;
		Joystick joystick = (Joystick)ReInput.controllers.GetLastActiveController(ControllerType.Joystick);

		if (joystick != null)
		{
			IEnumerable<ControllerPollingInfo> joystickElements = joystick.PollForAllElementsDown();
			if (joystickElements.Count() > 0)
			{
				foreach (var element in joystickElements)
				{
					if (element.elementIdentifierId > 3)
						if(element.elementIdentifierId > 5 || element.axisPole == Pole.Positive)
							polledInput = element;
				}
			}
		}

		Debug.Log(string.Format("polledInput.elementIdentifier {0}", polledInput.elementIdentifier));
		Debug.Log(string.Format("polledInput.axisPole {0}", polledInput.axisPole));

		return polledInput;
	}

	/// <summary>
	/// Handles AssignedControllerToPlayerZero: the new controller is stored for sprite table choice
	/// and every rebind button is redrawn.
	/// </summary>
	private void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		SetController(args);
		UpdateAllBindingTexts();
	}

	/// <summary>
	/// Without event args the player's last active controller is used, as in OnEnable.
	/// </summary>
	private void SetController(ControllerStatusChangedEventArgs args = null)
	{
		if (args == null)
		{
			Player player = ReInput.players.GetPlayer(_playerId);
			_controller = player.controllers.GetLastActiveController();
		}
		else
		{
			_controller = args.controller;
		}
	}
}
