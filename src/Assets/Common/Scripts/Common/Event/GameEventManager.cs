/*
 * Registers itself in Awake as GameUtil.EventManager and dispatches game events by type.
 * Subscribers add and remove callbacks per event type. FireEvent invokes the ActionDelegate stored
 * for that type, passing the type and the optional params, and does nothing for types that have no
 * entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameEventManager : MonoBehaviour
{
    private void Awake()
    {
        GameUtil.EventManager = this;
    }
    
    private Dictionary<GameEventType, ActionDelegate<Action<GameEventType, IGameEventParams>>> _callbacks = new Dictionary<GameEventType, ActionDelegate<Action<GameEventType, IGameEventParams>>>();
    public Stack<Tuple<GameEventType, float, string>> _callstack = new Stack<Tuple<GameEventType, float, string>>();

    public void FireEvent(GameEventType gameEvent, IGameEventParams eventParams = null)
    {
        if (_callbacks.ContainsKey(gameEvent))
        {
            _callbacks[gameEvent].Invoke(gameEvent, eventParams);
        }
    }

    public void SubscribeToEvent(GameEventType gameEvent, Action<GameEventType, IGameEventParams> callback)
    {
        if (!_callbacks.ContainsKey(gameEvent))
        {
            // The entry is created on first subscribe so the += has a target. Entries stay in the
            // dictionary after callbacks are removed.
            _callbacks[gameEvent] = new ActionDelegate<Action<GameEventType, IGameEventParams>>();
        }

        _callbacks[gameEvent] += callback;
    }

    public void UnsubscribeToEvent(GameEventType gameEvent, Action<GameEventType, IGameEventParams> callback)
    {
        if (_callbacks.ContainsKey(gameEvent))
        {
            _callbacks[gameEvent] -= callback;
        }
    }
}
