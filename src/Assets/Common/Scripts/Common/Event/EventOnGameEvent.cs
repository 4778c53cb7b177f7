/*
 * Invokes an inspector-set UnityEvent whenever the base class lets a matching game event through.
 */
using UnityEngine.Events;

public class EventOnGameEvent : BaseOnGameEvent
{
    public UnityEvent _unityEvent;

    protected override void EventReaction(IGameEventParams eventParams)
    {
        if (_unityEvent != null)
        {
            _unityEvent.Invoke();
        }
    }
}
