/*
 * Turns groups of objects on and off by the in-game time passed since a cooldown started, measured
 * with GameUtil.DayScheduleManager._currentTime. Each TimeDefine carries a threshold. By default
 * only the define with the largest threshold already reached is toggled on and the rest are
 * toggled off. With _evaluateEachItemIndependently, every reached define is applied instead and
 * unreached ones are left as they are. Evaluation runs on enable, after loading, and hourly when
 * _updateEveryInGameHour is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeCooldownEnabler : SerializableObject
{
    /// <summary>
    /// -1000 marks a cooldown that was never started. OnEnable tests for a negative value, and
    /// until a cooldown starts the elapsed time is the current time plus 1000.
    /// </summary>
    [SerializeField]
    protected float _cooldownStartTime = -1000f;
    
    private float _cooldownEndTime = -1000f;

    public List<TimeDefine> _timeSpawners = new List<TimeDefine>();

    public bool _startCooldownOnFirstEnable;
    public bool _updateEveryInGameHour;
    public bool _evaluateEachItemIndependently;
    
    bool _isRegisteredToEvent;

    protected virtual void OnEnable()
    {
        // Starting the cooldown before evaluating means a first enable measures from now rather
        // than from the -1000 default.
        if(_startCooldownOnFirstEnable && _cooldownStartTime < 0)
        {
            StartCooldown();
        }

        EnableBaseOnTime();

        if (_updateEveryInGameHour)
        {
            RegisterToClockEvent();
        }
    }

    void OnDisable()
    {
        if(_updateEveryInGameHour)
        {
            UnregisterFromClockEvent();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UnregisterFromClockEvent();
    }

    protected void RegisterToClockEvent()
    {
        // The flag stops repeated calls from subscribing OnHourChanged more than once.
        if (!_isRegisteredToEvent)
        {
            GameUtil.DayScheduleManager.OnHourElapsed += OnHourChanged;
            _isRegisteredToEvent = true;
        }
    }

    protected void UnregisterFromClockEvent()
    {
        if (_isRegisteredToEvent)
        {
            GameUtil.DayScheduleManager.OnHourElapsed -= OnHourChanged;
            _isRegisteredToEvent = false;
        }
    }

    protected virtual void OnHourChanged(int hour)
    {
        EnableBaseOnTime();
    }

    protected virtual void EnableBaseOnTime()
    {
        if (!_evaluateEachItemIndependently)
        {
            float elapedTime = GameUtil.DayScheduleManager._currentTime - _cooldownStartTime;

            // Sorting from the largest threshold down makes Find return the largest threshold
            // reached. If none is reached, every define is toggled off.
            _timeSpawners.Sort((a, b) => b._timeElapsedRequired.CompareTo(a._timeElapsedRequired));

            TimeDefine bestTimeDefine = _timeSpawners.Find(p => p._timeElapsedRequired <= elapedTime);

            for (int i = 0; i < _timeSpawners.Count; ++i)
            {
                _timeSpawners[i].Toggle(_timeSpawners[i] == bestTimeDefine);
            }
        }
        else
        {
            float elapedTime = GameUtil.DayScheduleManager._currentTime - _cooldownStartTime;

            // Defines are applied in list order, so an object listed by two reached defines ends
            // in the state set by the later one.
            foreach (TimeDefine item in _timeSpawners)
            {
                if (item._timeElapsedRequired <= elapedTime)
                {
                    foreach (GameObject obj in item._objectToEnable)
                    {
                        obj.SetActive(true);
                    }
                    foreach (GameObject obj in item._objectToDisable)
                    {
                        obj.SetActive(false);
                    }
                }
            }

        }
    }

    public virtual void StartCooldown()
    {
        _timeSpawners.Sort((a, b) => b._timeElapsedRequired.CompareTo(a._timeElapsedRequired));
        _cooldownStartTime = GameUtil.DayScheduleManager._currentTime;

        if(_timeSpawners.Count > 0)
        {
            // After the descending sort, index 0 holds the largest threshold, so the end time is
            // the moment the last define is reached.
            _cooldownEndTime = _cooldownStartTime + _timeSpawners[0]._timeElapsedRequired;
        }

        if (_updateEveryInGameHour)
        {
            EnableBaseOnTime();
        }
        Save();
    }

    public override void NewSerializable()
    {
        //Do nothing here
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(new TimeCooldownEnablerData() { startTime = _cooldownStartTime , endTime = _cooldownEndTime });
    }

    public override void Deserialize(byte[] data)
    {
        TimeCooldownEnablerData saveData = DataSerializer.Deserialize<TimeCooldownEnablerData>(data);

        _cooldownStartTime = saveData.startTime;
        _cooldownEndTime = saveData.endTime;

        EnableBaseOnTime();
    }
}
