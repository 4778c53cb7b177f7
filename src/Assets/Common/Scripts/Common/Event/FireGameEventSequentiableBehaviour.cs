/*
 * Each time the object is enabled, fires _eventType with a GenericGameEventParams carrying _info.
 * StartSequence and EndSequence wrap the fire call, so the step starts and ends within the same
 * OnEnable.
 */
using System;
using UnityEngine;

public class FireGameEventSequentiableBehaviour : SequentiableBehaviour
{
    [Serializable]
    public struct FloatParam
    {
        public string name;
        public float value;
    }

    [Serializable]
    public struct ObjectParam
    {
        public string name;
        public UnityEngine.Object value;
    }

    public GameEventType _eventType;
    public string _info;
    
    
    private void OnEnable()
    {
        StartSequence();
        GameUtil.EventManager.FireEvent(_eventType, new GenericGameEventParams(_info));
        EndSequence();
    }
}
