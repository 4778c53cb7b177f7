/*
 * Represents a navigable object that records whether the boat has reached it. While enabled it
 * listens for NAV_OBJECT_REACHED and fires its own configured event only when the event's
 * parameters name this instance. TRAVEL_STARTED or Terminate clear the reached state, which
 * isActive reports.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class NavObject : BlockableNavEntity
{
    public SceneField _navObjectScene;
    public float _offsetInUnit = 0f;
    public GameEventType _eventWhenReached = GameEventType.NONE;
    public GameEventType _eventWhenSceneLoaded = GameEventType.NONE;
    public BoatPositionType _centerOn = BoatPositionType.MIDDLE;
    [Tooltip("If the destination location is within the trigger, will place the nav object at the end of the travel")]
    public bool _placeAtEndOfTravelIfPossible = false;
    public bool _forceReloadSceneAfterSleep = false;

    private bool _hasBeenReached = false;

    void OnEnable()
    {
        GameUtil.EventManager.SubscribeToEvent(GameEventType.NAV_OBJECT_REACHED, OnObjectReached);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.TRAVEL_STARTED, OnTravelStarted);

        UpdateStateObjects();
    }

    void OnDisable()
    {
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.NAV_OBJECT_REACHED, OnObjectReached);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.TRAVEL_STARTED, OnTravelStarted);
    }

    void OnObjectReached(GameEventType eventType, IGameEventParams eventParams)
    {
        // Every nav object receives every reach event, so the reference check filters it down to
        // this instance.
        var eventsParam = eventParams as NavObjectReachedGameEventParams;
        if (eventsParam.navObject == this)
        {
            _hasBeenReached = true;
            GameUtil.EventManager.FireEvent(_eventWhenReached);
        }
        
    }

    void OnTravelStarted(GameEventType eventType, IGameEventParams eventParams)
    {
        _hasBeenReached = false;
    }

    /// <summary>
    /// True from the moment this object is reached until the next travel start or a Terminate call.
    /// </summary>
    public override bool isActive
    {
        get
        {
            return _hasBeenReached;
        }
    }

    public override void Terminate()
    {
        _hasBeenReached = false;
    }
}
