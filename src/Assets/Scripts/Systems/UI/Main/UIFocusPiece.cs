/*
 * Adds focus tracking to a UI piece. Focus records the controller and timestamps, sets focused,
 * calls OnFocused, then raises PieceFocused. UnFocus mirrors this but does nothing when not
 * focused. Focus has no such guard, so calling it again re-stamps the times and raises the event
 * again. While focused, each frame's UpdateAlways also runs UpdateFocused.
 */
using UnityEngine;

public class UIFocusPiece : UIPiece
{
	public bool focused
	{
		get;
		private set;
	}
	public float timeFocused
	{
		get;
		private set;
	}
	public float realTimeFocused
	{
		get;
		private set;
	}
	public float timeUnfocused
	{
		get;
		private set;
	}
	public float realtimeUnfocused
	{
		get;
		private set;
	}
	public BaseController activeController
	{
		get;
		private set;
	}

	public ActionDelegate<System.Action<BaseController>> PieceFocused = new ActionDelegate<System.Action<BaseController>>();
	public ActionDelegate<System.Action> PieceFocusLost = new ActionDelegate<System.Action>();

	public void Focus(BaseController controller)
	{
		activeController = controller;
		timeFocused = Time.time;
		realTimeFocused = Time.realtimeSinceStartup;
		focused = true;
		OnFocused();
		PieceFocused.Invoke(controller);
	}

	public void UnFocus()
	{
		if (!focused)
		{
			return;
		}
		timeUnfocused = Time.time;
		realtimeUnfocused = Time.realtimeSinceStartup;
		focused = false;
		OnFocusLost();
		PieceFocusLost.Invoke();
	}

	protected override void UpdateAlways()
	{
		base.UpdateAlways();
		if (focused)
		{
			UpdateFocused();
		}
	}

	protected virtual void OnFocused()
	{
	}

	protected virtual void OnFocusLost()
	{
	}

	protected virtual void UpdateFocused()
	{
	}
}
