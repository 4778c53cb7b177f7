/*
 * Keeps a do-not-disturb toggle in step with the TEMP_IGNORE_EVENTS game flag. ToggleIgnoreEvents
 * flips the flag and swaps which of the two toggle objects is shown. The event handlers,
 * subscribed only while enabled, clear the flag when the map closes outside travel or when travel
 * ends. When the map opens, they either clear the flag (not travelling) or redraw the toggle to
 * match it.
 */
using UnityEngine;

public class NavMapIgnoreEventsToggler : MonoBehaviour
{
    public GameObject _toggleOn;
    public GameObject _toggleOff;
    void OnEnable()
    {
        GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_CLOSED, OnMapClosed);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.TRAVEL_ENDED, OnTravelEnded);
    }

    void OnDisable()
    {
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_CLOSED, OnMapClosed);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.TRAVEL_ENDED, OnTravelEnded);
    }

    /// <summary>
    /// Flag present means the mode is on, so removing it shows the off object and adding it shows
    /// the on object.
    /// </summary>
    public void ToggleIgnoreEvents()
    {
        if(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IGNORE_EVENTS))
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_IGNORE_EVENTS);
            ToggleDoNotDisturbModeOn(false);
        }
        else
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_IGNORE_EVENTS, true);
                ToggleDoNotDisturbModeOn(true);

        }
       
    }
    /// <summary>
    /// Closing the map during travel keeps the flag, so ignoring events can last until TRAVEL_ENDED
    /// clears it.
    /// </summary>
    void OnMapClosed(GameEventType gameEvent, IGameEventParams gameEventParams)
    {
        if (!GameUtil.NavSystem.isTravelling)
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_IGNORE_EVENTS);
        }
        
    }

    void OnTravelEnded(GameEventType gameEvent, IGameEventParams gameEventParams)
    {
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_IGNORE_EVENTS);
    }

    /// <summary>
    /// Exactly one of the two objects is active at a time.
    /// </summary>
    void ToggleDoNotDisturbModeOn(bool on)
    {
        _toggleOn.SetActive(on);
        _toggleOff.SetActive(!on);
    }

    void OnMapOpened(GameEventType gameEvent, IGameEventParams gameEventParams)
    {
        // Skips everything, including flag clearing, if either toggle object is unassigned.
        if(_toggleOn == null || _toggleOff == null)
        {
            return;
        }
        if (!GameUtil.NavSystem.isTravelling)
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_IGNORE_EVENTS);
            ToggleDoNotDisturbModeOn(false);
        }
        else
        {
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IGNORE_EVENTS))
            {
                ToggleDoNotDisturbModeOn(true);
            }
            else
            {
                ToggleDoNotDisturbModeOn(false);
            }
        }
    }
}
