/*
 * Subscribes to one game event type while enabled and passes each matching event to the virtual
 * EventReaction. _registeredEventType records the type actually subscribed, so unsubscribing uses
 * it even after _eventType has changed. NONE means nothing is subscribed.
 */
using UnityEngine;

public class BaseOnGameEvent : MonoBehaviour
{
    public GameEventType _eventType;
    public bool _requiresInfo;
    public string _requiredInfo;

    private GameEventType _registeredEventType;

    protected virtual void OnEnable()
    {
        if (_eventType != GameEventType.NONE)
        {
            GameUtil.EventManager.SubscribeToEvent(_eventType, OnEventCallback);
        }
        _registeredEventType = _eventType;
    }
    
    private void OnDisable()
    {
        if (_registeredEventType != GameEventType.NONE)
        {
            GameUtil.EventManager.UnsubscribeToEvent(_registeredEventType, OnEventCallback);
        }
        _registeredEventType = GameEventType.NONE;
    }

    /// <summary>
    /// At runtime, moves the subscription from the recorded type to the current _eventType.
    /// </summary>
    private void OnValueChanged()
    {
        if (Application.isPlaying)
        {
            if (_registeredEventType != GameEventType.NONE)
            {
                GameUtil.EventManager.UnsubscribeToEvent(_registeredEventType, OnEventCallback);
            }
            
            if (_eventType != GameEventType.NONE)
            {
                GameUtil.EventManager.SubscribeToEvent(_eventType, OnEventCallback);
            }
            _registeredEventType = _eventType;
        }
    }

    private void OnEventCallback(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (_requiresInfo)
        {
            // With _requiresInfo set, only GenericGameEventParams whose info equals _requiredInfo
            // get through; null or other payloads are dropped.
            if (!(eventParams is GenericGameEventParams) || (eventParams as GenericGameEventParams).info != _requiredInfo)
            {
                return;
            }
        }
        EventReaction(eventParams);
    }

    protected virtual void EventReaction(IGameEventParams eventParams)
    {
        
    }
}
