/*
 * Gates a nav object behind a random roll and a cooldown measured in the day schedule's current
 * time, and saves the last trigger time. The cooldown restarts when the linked nav object is
 * reached or, if _markOccurenceOnGameEvent is set, when the configured game event fires. Update
 * toggles the _enabledWhenTriggerable objects whenever CanOccur changes.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class OldNavObjectTrigger : SerializableObject
{
    [Range(0f, 1f)]
    [SerializeField] private float _odd = 1f;
    public NavObject _navObject;
    [Tooltip("Will make sure at least this amount of units is traveled before the event can occur")]
    public float _minTravelDistanceToOccur = 0f;
    [Tooltip("If the destination location is within the trigger, will place the nav object at the end of the travel")]
    public bool _placeAtEndOfTravelIfPossible = false;
    [Tooltip("Once a event has ended, how long until rolling restart. Leaving it a -1 means it won't restart by itself")]
    public float _cooldown;
    bool _objectsEnabled;
    public GameObject[] _enabledWhenTriggerable;
    [Tooltip("Currently this will happen anytime the nav object is loaded, whether or not the player acutally see it")]
    public bool _markOccurenceOnGameEvent = false;
    public GameEventType _gameEvent;

    /// <summary>
    /// Starting at -10000 lets CanOccur pass at any current time of 0 or more for cooldowns up to
    /// 10000.
    /// </summary>
    private float _lastTriggerTime = -10000;

    public bool RollEvent()
    {
        // With _odd at 1 the roll always passes, since Random.value never exceeds 1.
        return UnityEngine.Random.value <= _odd;
    }

    public bool CanOccur()
    {
        return GameUtil.DayScheduleManager._currentTime - _lastTriggerTime >= _cooldown;
    }

    private void OnOccurrenceEvent(GameEventType ev, IGameEventParams par)
    {
        ResetCooldown();
    }

    void OnNavObjectReached(GameEventType ev, IGameEventParams param)
    {
        var eventsParam = param as NavObjectReachedGameEventParams;
        var navObject = eventsParam.navObject;
        if (navObject != _navObject)
            return;

        if (_markOccurenceOnGameEvent == false)
        {
            ResetCooldown();
        }//Otherwise it's done in OnOccurrenceEvent
    }

    void ResetCooldown()
    {
        // A cooldown of -1 falls below -0.5 and stores MaxValue, so current time minus it stays
        // negative and CanOccur stays false until the value is reset.
        if (_cooldown >= -0.5f)
        {
            _lastTriggerTime = GameUtil.DayScheduleManager._currentTime;
        }
        else
        {
            _lastTriggerTime = System.Single.MaxValue;
        }
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_lastTriggerTime);
    }

    public override void Deserialize(byte[] data)
    {
        _lastTriggerTime = DataSerializer.Deserialize<float>(data);
        // A stored time above 200000, such as MaxValue saved under a -1 cooldown, is reset once
        // the cooldown is non-negative, so the trigger can occur again.
        if (_cooldown >= 0.0f && _lastTriggerTime > 200000f)
        {
            _lastTriggerTime = -10000;
        }
    }

    public override void NewSerializable()
    {
        _lastTriggerTime = -10000;
    }

    void OnEnable()
    {
        // Sets the starting state here so Update only acts when CanOccur changes afterwards.
        _objectsEnabled = CanOccur();
        for(int i = 0; i < _enabledWhenTriggerable.Length; ++i)
        {
            _enabledWhenTriggerable[i].SetActive(_objectsEnabled);
        }

        if (_markOccurenceOnGameEvent)
            GameUtil.EventManager.SubscribeToEvent(_gameEvent, OnOccurrenceEvent);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.NAV_OBJECT_REACHED, OnNavObjectReached);
    }

    void OnDisable()
    {
        if (_markOccurenceOnGameEvent)
            GameUtil.EventManager.UnsubscribeToEvent(_gameEvent, OnOccurrenceEvent);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.NAV_OBJECT_REACHED, OnNavObjectReached);
    }

    void Update()
    {
        var canOccur = CanOccur();
        if(canOccur != _objectsEnabled)
        {
            for(int i = 0; i < _enabledWhenTriggerable.Length; ++i)
            {
                _enabledWhenTriggerable[i].SetActive(canOccur);
            }
            _objectsEnabled = canOccur;
        }
    }
}
