/*
 * Base input source for characters, used by subclasses and by scripts that drive a character
 * without a device. Virtual presses, releases and directions are stored with both the render frame
 * and a fixed-step counter, so queries made from Update and from FixedUpdate each see an edge
 * exactly once, one step after it was recorded. ExecuteCommands plays a timed list of direction
 * and button commands through the same virtual input, forcing useVirtualInput on for the run and
 * restoring the earlier value when the list ends or is stopped. The base queries report nothing
 * unless useVirtualInput is set and the component is enabled.
 */
using UnityEngine;
using System.Collections;
using Rewired;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BaseController : MonoBehaviour
{
	public ActionDelegate<System.Action> SwitchedToKeyboardAndMouse = new ActionDelegate<System.Action>();
	public ActionDelegate<System.Action> SwitchedToController = new ActionDelegate<System.Action>();

	private Vector2 _virtualDirection = Vector2.zero;
	private Vector2 _fixedVirtualDirection = Vector2.zero;
	private Vector2 _queuedDirection = Vector2.zero;
	/// <summary>
	/// Start well in the past so a direction queued on the first frames is not held back.
	/// </summary>
	private int _directionFrame = -10;
	private int _fixedDirectionFrame = -10;

	//Similar inputs to what the player has, but can be used for A.I. and other purposes
	private class PressData
    {
		public int lastFramePressed;
		public int lastFixedFramePressed;
		public float lastPressTime;

		public int lastFrameReleased;
		public int lastFixedFrameReleased;
		public float lastReleaseTime;
	} 
	private Dictionary<InputType, PressData> _virtualInputs = new Dictionary<InputType, PressData>();

	//stores the last update frame that FixedUpdate has run on. Used to check if virtual axis values are triggered
	private int _fixedFrameCount;
	private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
	public bool useVirtualInput { get; set; }

    [System.Serializable]
    public struct Command
    {
		public float duration;
		public InputType input;
		public Vector2 inputDirection;
    }

	[System.Serializable]
	public struct CommandBlock
    {
		public List<Command> commands;
    }

	private Coroutine _commandExecutionCoroutine;
	public bool commandsExecuting { get; private set; }
	public CommandBlock activeCommandBlock { get; private set; }
	private bool useVirtualInputBeforeCommand;

	protected virtual void OnEnable()
	{
		StartCoroutine(FixedFrameCounter());
	}

	private IEnumerator FixedFrameCounter()
    {
		while(true)
        {
			yield return _waitForFixedUpdate;
			_fixedFrameCount++;
        }
    }

	public void PressVirtualAction(InputType input)
	{
		// Entries are created on first use, so releasing an input that was never pressed still
		// records a release.
		if(!_virtualInputs.ContainsKey(input) || _virtualInputs[input] == null)
			_virtualInputs[input] = new PressData();

		var pressData = _virtualInputs[input];

		pressData.lastFramePressed = Time.frameCount;
		pressData.lastFixedFramePressed = _fixedFrameCount;
		pressData.lastPressTime = Time.time;
	}

	public void ReleaseVirtualAction(InputType input)
	{
		if(!_virtualInputs.ContainsKey(input) || _virtualInputs[input] == null)
			_virtualInputs[input] = new PressData();

		var pressData = _virtualInputs[input];

		pressData.lastFrameReleased = Time.frameCount;
		pressData.lastFixedFrameReleased = _fixedFrameCount;
		pressData.lastReleaseTime = Time.time;
	}

	public void SetVirtualDirection(Vector2 direction)
	{
		// A direction queued on an earlier frame is promoted to the visible value before the new
		// one is queued, so two calls in the same frame keep only the second and the first is
		// never shown.
		if(Time.frameCount > _directionFrame && _virtualDirection != _queuedDirection)
			_virtualDirection = _queuedDirection;
		if(_fixedFrameCount > _fixedDirectionFrame && _fixedVirtualDirection != _queuedDirection)
			_fixedVirtualDirection = _queuedDirection;
			
		// The new value is seen from the next frame or fixed step on: set on frame 10,
		// GetRawDirection returns it from frame 11.
		_queuedDirection = direction;
		_fixedDirectionFrame = _fixedFrameCount;
		_directionFrame = Time.frameCount;
	}

	public void SetVirtualDirectionImmediate(Vector2 direction)
	{
		// All three buffers are written, so the value is visible on the current frame and in the
		// current fixed step.
		_virtualDirection = direction;
		_fixedVirtualDirection = direction;
		_queuedDirection = direction;
	}

	public virtual bool GetActionStart(InputType inputType)
	{
		if(useVirtualInput && this.enabled)
		{
			if(!_virtualInputs.ContainsKey(inputType))
				return false;

			//checks if we are calling this function from FixedUpdate or Update
			if(!Time.inFixedTimeStep) 
				return _virtualInputs[inputType].lastFramePressed == Time.frameCount - 1;

			return _virtualInputs[inputType].lastFixedFramePressed == _fixedFrameCount - 1;
		}
		return false;
	}

	public virtual bool GetAction(InputType inputType)
	{
		if(useVirtualInput && this.enabled)
		{
			if(!_virtualInputs.ContainsKey(inputType))
				return false;

			if(!Time.inFixedTimeStep) 
				return _virtualInputs[inputType].lastFramePressed > _virtualInputs[inputType].lastFrameReleased;

			// In a fixed step the press must also come from an earlier fixed step than the current
			// one.
			return _virtualInputs[inputType].lastFixedFramePressed > _virtualInputs[inputType].lastFixedFrameReleased && 
				_virtualInputs[inputType].lastFixedFramePressed < _fixedFrameCount;
		}
		return false;
	}

	public virtual bool GetActionStop(InputType inputType)
	{
		if(useVirtualInput && this.enabled)
		{
			if(!_virtualInputs.ContainsKey(inputType))
				return false;

			if(!Time.inFixedTimeStep) 
				return (_virtualInputs[inputType].lastFrameReleased - Time.frameCount) == -1;
				
			return (_virtualInputs[inputType].lastFixedFrameReleased - _fixedFrameCount) == -1;
		}
		return false;
	}

	public virtual Vector2 GetNormalizedDirection (InputType horizontalId = InputType.HORIZONTAL,InputType verticalId = InputType.VERTICAL)
	{
		if(useVirtualInput && this.enabled)
		{
			// Unity's normalized leaves a zero vector at zero, so no direction stays no direction.
			return GetRawDirection(horizontalId, verticalId).normalized;
		}
		return Vector2.zero;
	}

	public virtual Vector2 GetRawDirection (InputType horizontalId = InputType.HORIZONTAL,InputType verticalId = InputType.VERTICAL)
	{
		if(useVirtualInput && this.enabled)
		{
			if(!Time.inFixedTimeStep) 
			{
				// Same deferred promotion as in SetVirtualDirection, kept separately for Update
				// and FixedUpdate callers.
				if(Time.frameCount > _directionFrame && _virtualDirection != _queuedDirection)
					_virtualDirection = _queuedDirection;

				return _virtualDirection;
			}
			else
			{
				if(_fixedFrameCount > _fixedDirectionFrame && _fixedVirtualDirection != _queuedDirection)
					_fixedVirtualDirection = _queuedDirection;

				return _fixedVirtualDirection;
			}
		}
		return Vector2.zero;
	}

	public virtual T GetMousedOverComponent<T>(BaseRaycaster raycaster = null) where T : MonoBehaviour
	{
		if(EventSystem.current == null)
			return default(T);

		//Get the first object the EventSystem's raycaster sees
		var pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;
        var raycastResults = new List<RaycastResult>();
		// With no raycaster given, every raycaster known to the EventSystem is queried at the
		// mouse position.
		if(raycaster == null)
        	EventSystem.current.RaycastAll(pointerData, raycastResults);
		else
			raycaster.Raycast(pointerData, raycastResults);
		foreach(var result in raycastResults)
		{
			//return an object if it has the component type T (e.g. Button or ConvoSkipButton)
			T component = result.gameObject.GetComponent<T>();
			if(component != null)
			{
				// Returns the first hit in the raycast result order that carries T, or default
				// when none does or there is no EventSystem.
				return component;
			}
		}
		return default(T);
	}

	public virtual T[] GetMousedOverComponents<T>(BaseRaycaster raycaster = null) where T : MonoBehaviour
	{
		List<T> output = new List<T>();

		if(EventSystem.current == null)
			return output.ToArray();

		var pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;
        var raycastResults = new List<RaycastResult>();
		if(raycaster == null)
        	EventSystem.current.RaycastAll(pointerData, raycastResults);
		else
			raycaster.Raycast(pointerData, raycastResults);
		foreach(var result in raycastResults)
		{
			T component = result.gameObject.GetComponent<T>();
			if(component != null)
			{
				output.Add(component);
			}
		}
		return output.ToArray();
	}

	public virtual bool JoystickAvailable()
	{
		return false;
	}

	public virtual bool IsUsingKeyboardAndMouse()
	{
		return false;
	}

	public virtual bool IsPlayerControlled()
	{
		return false;
	}

	public virtual bool CanInteractWith(Interaction interaction)
	{
		return true;
	}

	public void ExecuteCommands(CommandBlock commandBlock)
	{
		//override and stop other commands if we already have some
		StopCommandExecution();

		commandsExecuting = true;
		// The earlier setting is saved so CommandRunner or StopCommandExecution can put it back.
		useVirtualInputBeforeCommand = useVirtualInput;
		useVirtualInput = true;

		activeCommandBlock = commandBlock;
		_commandExecutionCoroutine = StartCoroutine(CommandRunner(commandBlock));
	}

	public void StopCommandExecution()
    {
		if(_commandExecutionCoroutine != null)
			StopCoroutine(_commandExecutionCoroutine);
		_commandExecutionCoroutine = null;

		// Restoring only while a run is active keeps a stale saved value from overwriting
		// useVirtualInput when nothing is running.
		if(commandsExecuting)
			useVirtualInput = useVirtualInputBeforeCommand;
		commandsExecuting = false;

		activeCommandBlock = new CommandBlock();
	}

	private IEnumerator CommandRunner(CommandBlock block)
	{
        foreach(var command in block.commands)
        {
			// Commands run strictly one after another; each finishes its wait and release before
			// the next starts.
			yield return StartCoroutine(ExecuteCommand(command));
		}

		_commandExecutionCoroutine = null;
		commandsExecuting = false;
		useVirtualInput = useVirtualInputBeforeCommand;

		activeCommandBlock = new CommandBlock();
	}

	private IEnumerator ExecuteCommand(Command command)
    {
		SetVirtualDirectionImmediate(command.inputDirection);
		if(command.input != InputType.NONE)
			PressVirtualAction(command.input);
		// Real time, so the hold length ignores Time.timeScale.
		yield return new WaitForSecondsRealtime(command.duration);
		if(command.input != InputType.NONE)
			ReleaseVirtualAction(command.input);

		// One extra frame after the release lets the release be seen before the next command
		// presses again.
		yield return null;
	}
}
