/*
 * Shows or hides two lists of objects depending on whether the trigger's position is revealed on
 * the navigation map. The check runs on enable and, if chosen, on travel start, travel end and map
 * fully opened. Event subscriptions are made in Awake and dropped in OnDestroy, so those checks
 * also run while this component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleWhenVisibleOnMap : MonoBehaviour
{
    public StandaloneNavMapInfoTrigger _trigger;
    public List<GameObject> _onWhenVisible;
    public List<GameObject> _offWhenVisible;
    /// <summary>
    /// Swaps the roles of the two lists, so _onWhenVisible is shown while the position is still
    /// hidden.
    /// </summary>
    public bool _checkInverse;
    public bool _testOnEachTravelStart;
    public bool _testOnEachTravelEnded;
    public bool _testOnEachMapOpen;
    /// <summary>
    /// Each flag is read again in OnDestroy to choose which handlers to unsubscribe.
    /// </summary>
    private void Awake()
    {
        if(_testOnEachTravelStart)
            GameUtil.EventManager.SubscribeToEvent(GameEventType.TRAVEL_STARTED, TravelStarted);
        if (_testOnEachTravelEnded)
            GameUtil.EventManager.SubscribeToEvent(GameEventType.TRAVEL_ENDED, TravelEnded);
        if (_testOnEachMapOpen)
            GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_COMPLETELY_OPENED, MapOpened);
    }
    private void OnEnable()
    {
        ToggleGameobjects();
    }

    private void OnDestroy()
    {
        if (_testOnEachTravelStart)
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.TRAVEL_STARTED, TravelStarted);
        if (_testOnEachMapOpen)
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_COMPLETELY_OPENED, MapOpened);
        if (_testOnEachTravelEnded)
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.TRAVEL_ENDED, TravelEnded);
    }

    public void ToggleGameobjects()
    {
        // Without a navigation map, no object is changed and every list keeps its current state.
        if (GameUtil.NavSystem._navMap != null)
        {
            // The trigger's world position is tested, not this object's, so the trigger can sit
            // elsewhere.
            var isVisible = GameUtil.NavSystem._navMap._revealHandler.IsPositionVisible(_trigger.transform.position);

            if (!_checkInverse)
            {
                foreach (GameObject gameObject in _onWhenVisible)
                {
                    gameObject.SetActive(isVisible);
                }
                foreach (GameObject gameObject in _offWhenVisible)
                {
                    gameObject.SetActive(!isVisible);
                }
            }
            else
            {
                foreach (GameObject gameObject in _onWhenVisible)
                {
                    gameObject.SetActive(!isVisible);
                }
                foreach (GameObject gameObject in _offWhenVisible)
                {
                    gameObject.SetActive(isVisible);
                }
            }
        }
    }

    private void TravelStarted(GameEventType gameEvent, IGameEventParams eventParams)
    {
        ToggleGameobjects();
    }
    private void TravelEnded(GameEventType gameEvent, IGameEventParams eventParams)
    {
        ToggleGameobjects();
    }

    private void MapOpened(GameEventType gameEvent, IGameEventParams eventParams)
    {
        ToggleGameobjects();
    }

}
