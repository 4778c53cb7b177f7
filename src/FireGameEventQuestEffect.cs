/*
 * When applied, fires the configured game event with _info wrapped in GenericGameEventParams, the
 * parameter type ChangeNumberInDescriptionFlagQuest reads to rewrite its description number.
 */
using UnityEngine;


public class FireGameEventQuestEffect : ActiveQuestEffect
{
    [System.Serializable]
    public struct FloatParam
    {
        public string name;
        public float value;
    }

    [System.Serializable]
    public struct ObjectParam
    {
        public string name;
        public Object value;
    }

    public GameEventType _eventType;
    public string _info;

    public override void ApplyEffect()
    {
        GameUtil.EventManager.FireEvent(_eventType, new GenericGameEventParams(_info));
    }
}
