/// <summary>
/// Completes once the nav system reports the configured destination scene at the configured
/// visibility. Destination-visibility game events for that scene trigger re-checks. If the nav map
/// is not yet registered at start, a one-shot chain waits for registration and then, when needed,
/// for the destination's save data to load before notifying.
/// </summary>
public class NavigationVisibilityQuest : BaseQuest
{
	[System.Serializable]
	public class NavigationVisibilityQuestSetup
	{
		public SceneField destination;
		public NavVisibility visibility;
	}

	public NavigationVisibilityQuestSetup _questSetup = new NavigationVisibilityQuestSetup();
	private NavDestination _navDestination;

	protected override void InitiateInternal()
	{
		if (!GameUtil.NavSystem.HasNavMap())
		{
			GameUtil.NavSystem.RegisteredNavMap += NavMapRegistered;
		}

		GameUtil.EventManager.SubscribeToEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, OnGameEvent);
	}

	protected override void TerminateInternal()
	{
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, OnGameEvent);
	}

	public override bool EvaluateQuest()
	{
		return GameUtil.NavSystem.HasDestinationVisibility(_questSetup.destination, _questSetup.visibility);
	}

	private void NavMapRegistered()
	{
		_navDestination = GameUtil.NavSystem._navMap.GetDestination(_questSetup.destination);

		// A destination missing from the map, or one already loaded, notifies right away; only an
		// unloaded one defers to its Loaded event.
		if (_navDestination != null && !_navDestination.isLoaded)
		{
			_navDestination.Loaded += OnDestinationSaveLoaded;
		}
		else
		{
			NotifyQuestProgressChanged();
		}

		// Each handler in the chain removes itself after its first call, so every wait fires at
		// most once.
		GameUtil.NavSystem.RegisteredNavMap -= NavMapRegistered;
	}

	private void OnDestinationSaveLoaded()
	{
		NotifyQuestProgressChanged();

		_navDestination.Loaded -= OnDestinationSaveLoaded;
	}

	private void OnGameEvent(GameEventType gameEventType, IGameEventParams eventParams)
	{
		DestinationVisiblityGameEventParams destinationVisiblityGameEventParams = eventParams as DestinationVisiblityGameEventParams;

		if (destinationVisiblityGameEventParams == null)
		{
			return;
		}

		if (destinationVisiblityGameEventParams.destination._destinationScene == _questSetup.destination)
		{
			NotifyQuestProgressChanged();
		}
	}
}
