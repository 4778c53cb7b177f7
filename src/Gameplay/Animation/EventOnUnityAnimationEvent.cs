/*
 * Dispatches string-keyed callbacks: EventCallback invokes, in list order, every listed UnityEvent
 * whose key equals the given string, so entries with duplicate keys all fire.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventOnUnityAnimationEvent : MonoBehaviour
{
    public List<EventDefine> _events;

    public void EventCallback(string requiredInfo) 
    {
        foreach (EventDefine eventDefine in _events)
        {
            if (eventDefine.requiredInfo == requiredInfo) 
            {
                eventDefine.ev.Invoke();
            }
        }
    }

    [System.Serializable]
    public class EventDefine 
    {
        public string requiredInfo;
        public UnityEvent ev;
    }
}
