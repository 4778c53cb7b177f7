/*
 * Opens the navigation map as a toggle-switch interaction and closes it on MAP_CLOSED or when
 * TEMP_NIGHT_STOP_BOAT is set. When an interaction starts, InteractionStartedCallback picks the
 * map controller from the closest character target and falls back to the main player controller.
 * Flag changes are listened to from enable to disable. MAP_CLOSED is subscribed only between
 * interaction start and end.
 */
using UnityEngine;
using UnityEngine.Events;

public class NavMapInteractionResponse : ToggleSwitchInteractionResponse, IFlagListener
{
	public LastInteractingCharacterTarget _target;

    private PlayerController _controller;

    public UnityEvent OnMapClosed;

	private void OnEnable()
	{
		InteractionStarted += InteractionStartedCallback;	
		GameFlagManager.GetInstance().AddFlagListener(this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		GameFlagManager.GetInstance().RemoveFlagListener(this);
	}

	protected override void OnInteractionStart()
	{
		// If the night flag is already set, the map is refused: the interaction ends,
		// MAP_CLOSED_BY_NIGHT fires, a hint shows, and base start never runs.
		if(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_NIGHT_STOP_BOAT))
		{
			InteractEnd();
			GameUtil.EventManager.FireEvent(GameEventType.MAP_CLOSED_BY_NIGHT, null);
			GameUtil.DynamicHintSystem.ActivateHint(HintType.PROJECTOR_CANT_START);
			return;
		}

		base.OnInteractionStart();
		GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_CLOSED, OnMapClose);
		
	}

	private void InteractionStartedCallback()
	{
		// The closest target is searched with no distance limit. A controller that is not a
		// PlayerController casts to null, so the main player controller is used instead.
		if (_target.GetClosestTarget(transform, float.MaxValue).GetComponent<Character>() != null)
		{
			if (_target.GetClosestTarget(transform, float.MaxValue).GetComponent<Character>())
			{
				_controller =_target.GetClosestTarget(transform, float.MaxValue).GetComponent<Character>()._controller as PlayerController;
			}
			if (_controller != null)
			{
				GameUtil.NavSystem.SetNavMapController(_controller);
			}
			else
			{
				GameUtil.NavSystem.SetNavMapController(GameUtil.MainPlayerController);
			}
		}
	}

	protected override void OnInteractionEnd()
	{
		base.OnInteractionEnd();
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_CLOSED, OnMapClose);
	}

	protected virtual void OnMapClose(GameEventType gameEventType, IGameEventParams eventParams)
	{
		OnMapClosed.Invoke();
		InteractEnd();
	}

	public void FlagChanged(GameFlag flag, bool hasFlag)
	{
		if(flag == GameFlag.TEMP_NIGHT_STOP_BOAT)
		{
			// The flag closes the map only while an interaction is running.
			if(hasFlag && running)
			{
				InteractEnd();
				GameUtil.EventManager.FireEvent(GameEventType.MAP_CLOSED_BY_NIGHT, null);
			}

		}
	}

	public bool IsTemporary()
	{
		return true;
	}
}
