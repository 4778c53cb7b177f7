using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes a UnityEvents when starting or stopping the action.
/// </summary>
public class UnityEventsMenuAction : InteractionMenuAction
{
	/// <summary>
	/// When true, action will call ActionStarted, then ActionStopped on the same frame, returning to the menu
	/// </summary>
	[Tooltip("When true, action will call ActionStarted, then ActionStopped on the same frame, returning to the menu")]
	public bool _endImmediately;
	public UnityEvent ActionStarted;
	public UnityEvent ActionStopped;

	protected override void OnActionStart()
	{
		if (ActionStarted != null)
			ActionStarted.Invoke();

		// Stopping here works because active is already true. ActionStopped and ActionFinished
		// fire in the same frame.
		if (_endImmediately)
			StopAction();
	}

	protected override void OnActionStop()
	{
		if(ActionStopped != null)
			ActionStopped.Invoke();
	}
}
