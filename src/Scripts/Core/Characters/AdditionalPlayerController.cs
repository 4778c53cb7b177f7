/*
 * Chooses, on every call, whether this character's input comes from the player's own devices or
 * from _backupController, by checking for a joystick or a saved keyboard, mouse or joystick
 * binding. Update shows or hides the linked objects and the backup controller's GameObject to
 * match, and tracks co-op game flags while TEMP_STELLA_ON_BOAT is set. Each input override repeats
 * the same check, so a controller connected or removed mid-game takes effect on the next query.
 */
using UnityEngine;
using Rewired;

public class AdditionalPlayerController : PlayerController
{
	/// <summary>
	/// Seconds, measured with Time.time, that co-op must stay active before COOP_CONTROLLER_TIMEOUT
	/// is added.
	/// </summary>
	const float CoopControllerTimeout = 60;
	public BaseController _backupController;

	public GameObject[] _enableIfPlayerControlled;
	public GameObject[] _disableIfPlayerControlled;

	private float _timeCoopModeStarted;

	protected override void Update()
	{
		base.Update();
		bool hasController = HasController();
		for(int i = 0; i < _enableIfPlayerControlled.Length; i++)
		{
			_enableIfPlayerControlled[i].SetActive(hasController);
		}
		for(int i = 0; i < _disableIfPlayerControlled.Length; i++)
		{
			_disableIfPlayerControlled[i].SetActive(!hasController);
		}
		_backupController.gameObject.SetActive(!hasController);
		
		
		// The start time is pushed forward on every frame without a controller or without the boat
		// flag, so the timeout only counts an unbroken co-op stretch: for example, active from
		// t=100 means the flag is added on the first frame past t=160.
		if(!HasController() || !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT)) 
		{
			_timeCoopModeStarted = Time.time;
		}
		else
		{
			// Any button on this Rewired player, or any nonzero direction, counts as having played
			// co-op.
			if(ReInput.players.GetPlayer(_playerId).GetAnyButton() || GetNormalizedDirection() != Vector2.zero)
				GameFlagManager.GetInstance().AddFlag(GameFlag.HAS_PLAYED_COOP, false); 
		}
		if(Time.time - _timeCoopModeStarted > CoopControllerTimeout && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT))
		{
			GameFlagManager.GetInstance().AddFlag(GameFlag.COOP_CONTROLLER_TIMEOUT, false); 
		}
	}

	private bool HasController() 
	{	
		// The loop only picks the entry whose index equals _playerId, so the binding stays null
		// when _playerId is outside the saved list.
		SaveOptions.PlayerControllersBinding bindingForPlayer = null;
		for(int i = 0; i < SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Count; i++) 
		{
			if(i == _playerId) 
			{
				bindingForPlayer = SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[_playerId];
			}
		}
		bool hasMouseAndKeyBind = false;
		if(bindingForPlayer != null) 
		{
			hasMouseAndKeyBind = bindingForPlayer._hasKeyboard || bindingForPlayer._hasMouse || bindingForPlayer._joystick != System.Guid.Empty;
		}
		// A joystick assigned to the Rewired player is enough on its own; otherwise the saved
		// binding must name a keyboard, a mouse or a non-empty joystick GUID.
		return ReInput.players.GetPlayer(_playerId).controllers.joystickCount > 0 | hasMouseAndKeyBind;
	}

	public override bool GetActionStart(InputType inputType)
	{
		if(HasController())
		{
			return base.GetActionStart(inputType);
		}
		else
		{
			// Without a device the backup controller answers; a missing backup gives false or
			// zero.
			return _backupController != null && _backupController.GetActionStart(inputType);
		}
	}

	public override bool GetAction(InputType inputType)
	{
		if(HasController())
		{
			return base.GetAction(inputType);
		}
		else
		{
			return _backupController != null && _backupController.GetAction(inputType);
		}
	}

	public override bool GetActionStop(InputType inputType)
	{
		if(HasController())
		{
			return base.GetActionStop(inputType);
		}
		else
		{
			return _backupController != null && _backupController.GetActionStop(inputType);
		}
	}

	public override Vector2 GetNormalizedDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
	{
		if(HasController())
		{
			return base.GetNormalizedDirection(horizontalId, verticalId);
		}
		else
		{
			if(_backupController != null)
				return _backupController.GetNormalizedDirection(horizontalId, verticalId);
		}
		return Vector2.zero;
	}

	public override Vector2 GetRawDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
	{
		if(HasController())
		{
			return base.GetRawDirection(horizontalId, verticalId);
		}
		else
		{
			if(_backupController != null)
				return _backupController.GetRawDirection(horizontalId, verticalId);
		}
		return Vector2.zero;
	}

	public override bool IsPlayerControlled()
	{
		return HasController();
	}

	public override bool JoystickAvailable()
	{
		// Unlike HasController, this counts only assigned joysticks and ignores saved keyboard or
		// mouse bindings.
		return ReInput.players.GetPlayer(_playerId).controllers.joystickCount > 0;
	}
}
