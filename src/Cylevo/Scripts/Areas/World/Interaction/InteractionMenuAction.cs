using UnityEngine;
using System;
using Sirenix.Serialization;

/// <summary>
/// Base class for actions that occur in InteractionMenuResponses. When these actions are started, they may implement logic to handle the player input or visual UI.
/// They also may execute logic but still allow the player to continue to interact with the menu.
/// </summary>
public abstract class InteractionMenuAction : MonoBehaviour
{
	/// <summary>
	/// When true, only input handled from within the menu action is processed.
	/// </summary>
	[Tooltip("When true, only input handled from within the menu action is processed.")]
	public bool IgnoreMenuInput;
	public bool CloseMenuWhenFinished;
	public bool CanCancel = true;

	public InteractionMenuResponse parentMenu
	{
		get;
		set;
	}

	public ActionDelegate<Action> ActionFinished = new ActionDelegate<Action>();

	public bool active
	{
		get;
		private set;
	}

	private bool canActivate = true;
	public bool CanActivate
	{
		get
		{
			return canActivate;
		}
		set
		{
			canActivate = value;
		}
	}

	/// <summary>
	/// The active flag makes start and stop run once each. It is set before OnActionStart so a
	/// StopAction called from inside it goes through.
	/// </summary>
	public void StartAction()
	{
		if(!active)
		{
			active = true;
			OnActionStart();
		}
	}

	public void StopAction()
	{
		if (active)
		{
			// The flag is cleared before the callbacks, so a StopAction re-entered from
			// OnActionStop or ActionFinished does nothing.
			active = false;
			OnActionStop();
			ActionDelegateOverride.Invoke(ActionFinished);
		}
	}

	protected abstract void OnActionStart();
	protected abstract void OnActionStop();
}
