/*
 * Wraps one configurable controller input, either a button action or one direction of a stick
 * axis, and turns it into a value or a gated yes/no read. GetInput reads the value from a
 * BaseController. GetInputPositive and GetInputNegative pass it through a frame block and then a
 * time-based cooldown before reporting a press. Some of this state belongs to each instance: the
 * last local time, the frame block and the full-press flag. The rest is static and shared by every
 * instance: the last input per controller and the last use per lock object. FullPress tracks its
 * press across calls, so the positive read is meant to be polled each frame.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ConfigurableInput
{
	public enum Type
	{
		Axis,
		Action
	}

	public enum ActionType
	{
		FirstFrameDown,
		AnyFrameDown,
		FirstFrameUp,
		AnyFrameUp,
		FullPress
	}

	public enum AxisDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	public enum CooldownType
	{
		None,
		GlobalButtonAction,
		Local,
		Repeating,
		Shared
	}

	/// <summary>
	/// Record of the most recent input registered for a controller and when it fired, in unscaled
	/// seconds; Empty holds a null input and a timestamp of -1.
	/// </summary>
	public struct LastGlobalInputDefine
	{
		public ConfigurableInput input;

		public float timeStamp;

		public static LastGlobalInputDefine Empty = new LastGlobalInputDefine(null, -1f);

		public LastGlobalInputDefine(ConfigurableInput input)
		{
			this.input = input;
			timeStamp = Time.unscaledTime;
		}

		public LastGlobalInputDefine(ConfigurableInput input, float time)
		{
			this.input = input;
			timeStamp = time;
		}
	}

	public Type type;

	public CooldownType cooldownType;

	public GameObject lockObject;

	/// <summary>
	/// Together with frameCooldownStart, blocks the gated reads for a number of frames after
	/// SetFramesCooldown; both start at 0, so nothing is blocked until it is called.
	/// </summary>
	private int frameCooldownValue;

	private int frameCooldownStart;

	public InputType action;

	public ActionType activeTime;

	[Tooltip("Decide the orientation and positive direction. For example if you choose Down, it's a vertical axis with down being positive")]
	public AxisDirection direction;

	[Tooltip("If false, only 1, 0, and -1 can be potential values. If true, different angles of the stick will result in different values between -1 and 1")]
	public bool continuous;

	/// <summary>
	/// Set when a FullPress action starts. It is cleared on a counted release and whenever a
	/// positive read is rejected, so a release only counts if no blocked call came between press
	/// and release.
	/// </summary>
	private bool qualified;

	/// <summary>
	/// Last registered input per controller, shared by all instances and used by the
	/// GlobalButtonAction and Repeating cooldowns; entries are added on first read and never
	/// removed here.
	/// </summary>
	private static Dictionary<BaseController, LastGlobalInputDefine> _lastGlobalInputs = new Dictionary<BaseController, LastGlobalInputDefine>();

	/// <summary>
	/// Last use time per lock object, so every Shared input with the same lockObject waits out one
	/// common window.
	/// </summary>
	private static Dictionary<GameObject, float> _sharedInputCooldowns = new Dictionary<GameObject, float>();

	/// <summary>
	/// Starts far in the past so the first Local or Repeating check passes.
	/// </summary>
	private float lastLocalInputTime = -1000f;

	public InputType inputType
	{
		get
		{
			if (type == Type.Action)
			{
				return action;
			}
			if (type == Type.Axis)
			{
				if (direction == AxisDirection.Up || direction == AxisDirection.Down)
				{
					return InputType.VERTICAL;
				}
				return InputType.HORIZONTAL;
			}
			return InputType.NONE;
		}
	}

	/// <summary>
	/// Held states (AnyFrameDown, AnyFrameUp) and axes still become the controller's last input but
	/// keep the old timestamp; re-stamping them on every held frame would keep GlobalButtonAction
	/// inputs on that controller blocked.
	/// </summary>
	private bool CanRegisterGlobalCooldownTime()
	{
		if (activeTime == ActionType.AnyFrameDown || activeTime == ActionType.AnyFrameUp || type == Type.Axis)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Actions give 1 or 0, and AnyFrameUp gives 1 on every frame the action is not held. Axes give
	/// the stick component, negated for Down and Left so the chosen direction is positive. They use
	/// the raw direction when continuous and the normalized one otherwise.
	/// </summary>
	public float GetInput(BaseController controller)
	{
		float inputValue = 0f;
		if (type == Type.Action)
		{
			switch (activeTime)
			{
			case ActionType.FirstFrameDown:
				if (controller.GetActionStart(action))
				{
					inputValue = 1f;
				}
				break;
			case ActionType.AnyFrameDown:
				if (controller.GetAction(action))
				{
					inputValue = 1f;
				}
				break;
			case ActionType.FirstFrameUp:
				if (controller.GetActionStop(action))
				{
					inputValue = 1f;
				}
				break;
			case ActionType.AnyFrameUp:
				if (!controller.GetAction(action))
				{
					inputValue = 1f;
				}
				break;
			case ActionType.FullPress:
				if (controller.GetActionStop(action))
				{
					inputValue = 1f;
				}
				break;
			}
		}
		else if (type == Type.Axis)
		{
			if (continuous)
			{
				switch (direction)
				{
				case AxisDirection.Up:
					inputValue = controller.GetRawDirection(InputType.VERTICAL, InputType.VERTICAL).y;
					break;
				case AxisDirection.Down:
					inputValue = -controller.GetRawDirection(InputType.VERTICAL, InputType.VERTICAL).y;
					break;
				case AxisDirection.Right:
					inputValue = controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
					break;
				case AxisDirection.Left:
					inputValue = -controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
					break;
				}
			}
			else
			{
				switch (direction)
				{
				case AxisDirection.Up:
					inputValue = controller.GetNormalizedDirection(InputType.VERTICAL, InputType.VERTICAL).y;
					break;
				case AxisDirection.Down:
					inputValue = -controller.GetNormalizedDirection(InputType.VERTICAL, InputType.VERTICAL).y;
					break;
				case AxisDirection.Right:
					inputValue = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
					break;
				case AxisDirection.Left:
					inputValue = -controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
					break;
				}
			}
		}
		return inputValue;
	}

	/// <summary>
	/// Clamps to [-1, 1] and rounds, so a continuous 0.7 gives 1 and -0.3 gives 0.
	/// </summary>
	public int GetInputInt(BaseController controller)
	{
		return Mathf.RoundToInt(Mathf.Clamp(GetInput(controller), -1f, 1f));
	}

	public bool GetInputPositive(BaseController controller, bool triggerCooldown = true)
	{
		// Seeds the entry so the indexer reads below cannot miss; Empty's -1 timestamp puts the
		// first global check well in the past.
		if (!_lastGlobalInputs.ContainsKey(controller))
		{
			_lastGlobalInputs.Add(controller, LastGlobalInputDefine.Empty);
		}
		// Every rejection here and in the switch also clears qualified, cancelling a FullPress in
		// progress.
		if (IsOnFrameCooldown())
		{
			qualified = false;
			return false;
		}
		switch (cooldownType)
		{
		// Blocked while any input on this controller was stamped within the UI input window.
		case CooldownType.GlobalButtonAction:
			if (Time.unscaledTime - _lastGlobalInputs[controller].timeStamp < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				qualified = false;
				return false;
			}
			break;
		case CooldownType.Local:
			if (Time.unscaledTime - lastLocalInputTime < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				qualified = false;
				return false;
			}
			break;
		// Blocked only when this instance fired within the window and is still the controller's
		// last input, so repeating one input is slowed but alternating between two is not.
		case CooldownType.Repeating:
			if (Time.unscaledTime - lastLocalInputTime < GameConst.TIME_BETWEEN_UI_INPUTS && _lastGlobalInputs[controller].input == this)
			{
				qualified = false;
				return false;
			}
			break;
		// With no lockObject a Shared input never fires.
		case CooldownType.Shared:
			if (lockObject is null)
			{
				qualified = false;
				return false;
			}
			if (_sharedInputCooldowns.ContainsKey(lockObject) && Time.unscaledTime - _sharedInputCooldowns[lockObject] < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				qualified = false;
				return false;
			}
			break;
		}
		// FullPress fires on release only if qualified was set at press start. Example: a start on
		// frame 10 sets it; the release on frame 20 returns true and clears it. A release with no
		// start seen returns false.
		if (type == Type.Action && activeTime == ActionType.FullPress)
		{
			if (controller.GetActionStart(action))
			{
				qualified = true;
			}
			if (controller.GetActionStop(action) && qualified)
			{
				qualified = false;
				// With triggerCooldown false the press is still reported, but no timestamp or
				// last-input record changes.
				if (triggerCooldown)
				{
					if (CanRegisterGlobalCooldownTime())
					{
						_lastGlobalInputs[controller] = new LastGlobalInputDefine(this);
					}
					else
					{
						_lastGlobalInputs[controller] = new LastGlobalInputDefine(this, _lastGlobalInputs[controller].timeStamp);
					}
					if (cooldownType == CooldownType.Shared && !(lockObject is null))
					{
						_sharedInputCooldowns[lockObject] = Time.unscaledTime;
					}
					lastLocalInputTime = Time.unscaledTime;
				}
				return true;
			}
			return false;
		}
		if (GetInput(controller) > 0f)
		{
			if (!triggerCooldown)
			{
				return true;
			}
			if (CanRegisterGlobalCooldownTime())
			{
				_lastGlobalInputs[controller] = new LastGlobalInputDefine(this);
			}
			else
			{
				_lastGlobalInputs[controller] = new LastGlobalInputDefine(this, _lastGlobalInputs[controller].timeStamp);
			}
			if (cooldownType == CooldownType.Shared && !(lockObject is null))
			{
				_sharedInputCooldowns[lockObject] = Time.unscaledTime;
			}
			lastLocalInputTime = Time.unscaledTime;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mirror of GetInputPositive for values below zero, so only axes can fire it, since actions
	/// read 0 or 1. It has no FullPress path, always registers cooldowns and leaves qualified
	/// alone.
	/// </summary>
	public bool GetInputNegative(BaseController controller)
	{
		if (!_lastGlobalInputs.ContainsKey(controller))
		{
			_lastGlobalInputs.Add(controller, LastGlobalInputDefine.Empty);
		}
		if (IsOnFrameCooldown())
		{
			return false;
		}
		switch (cooldownType)
		{
		case CooldownType.GlobalButtonAction:
			if (Time.unscaledTime - _lastGlobalInputs[controller].timeStamp < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				return false;
			}
			break;
		case CooldownType.Local:
			if (Time.unscaledTime - lastLocalInputTime < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				return false;
			}
			break;
		case CooldownType.Repeating:
			if (Time.unscaledTime - lastLocalInputTime < GameConst.TIME_BETWEEN_UI_INPUTS && _lastGlobalInputs[controller].input == this)
			{
				return false;
			}
			break;
		case CooldownType.Shared:
			if (lockObject is null)
			{
				return false;
			}
			if (_sharedInputCooldowns.ContainsKey(lockObject) && Time.unscaledTime - _sharedInputCooldowns[lockObject] < GameConst.TIME_BETWEEN_UI_INPUTS)
			{
				return false;
			}
			break;
		}
		if (GetInput(controller) < 0f)
		{
			if (CanRegisterGlobalCooldownTime())
			{
				_lastGlobalInputs[controller] = new LastGlobalInputDefine(this);
			}
			else
			{
				_lastGlobalInputs[controller] = new LastGlobalInputDefine(this, _lastGlobalInputs[controller].timeStamp);
			}
			if (cooldownType == CooldownType.Shared && !(lockObject is null))
			{
				_sharedInputCooldowns[lockObject] = Time.unscaledTime;
			}
			lastLocalInputTime = Time.unscaledTime;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stamps the controller with a null input at the current time. This blocks its
	/// GlobalButtonAction inputs for one window but not its Repeating ones, which no input matches.
	/// A null controller is ignored.
	/// </summary>
	public static void ForceGlobalCooldown(BaseController controller)
	{
		if (!(controller is null))
		{
			_lastGlobalInputs[controller] = new LastGlobalInputDefine(null);
		}
	}

	/// <summary>
	/// Example: SetFramesCooldown(1) on frame 100 blocks the rest of frame 100; frame 101 passes
	/// because 101 - 100 &gt;= 1.
	/// </summary>
	public void SetFramesCooldown(int frames = 1)
	{
		frameCooldownValue = frames;
		frameCooldownStart = Time.frameCount;
	}

	private bool IsOnFrameCooldown()
	{
		if (Time.frameCount - frameCooldownStart >= frameCooldownValue)
		{
			return false;
		}
		return true;
	}
}
