/*
 * Extends the hour-driven cooldown so that it can be frozen. While stopped, hourly updates are
 * ignored, and Initialize re-enables the TimeDefine saved when the cooldown stopped. The chosen
 * define is the one with the largest elapsed-time threshold already reached, and only that define
 * is toggled on. It is remembered by its threshold's id in a SaveCooldown, together with the start
 * time and the stopped flag. Deserialize and SetSavedValues both restore these fields and then
 * call Initialize.
 */
using UnityEngine;

public class StoppableTimeCooldownEnabler : TimeCooldownEnabler
{
    private bool _cooldownStopped;

    private SaveCooldown _save;
    
    private TimeDefine _savedTimeDefine;

    public SaveCooldown CooldownSave { get => _save; set => _save = value; }
    public bool CooldownStopped { get => _cooldownStopped; set => _cooldownStopped = value; }

    public bool IsCooldownStopped()
    {
        return _cooldownStopped;
    }

    public void SetSavedValues(SaveCooldown save)
    {
        _save = save;
        _cooldownStopped = _save.cooldownStopped;

        if (!string.IsNullOrEmpty(_save.timeDefineState))
        {
            string saveTime = _save.timeDefineState;
            _savedTimeDefine = _timeSpawners.Find(p=> string.Equals(p._timeElapsedRequired.id, saveTime));
        }

        _cooldownStartTime = _save.cooldownStartTime;
        Initialize();
    }

    /// <summary>
    /// Unlike the base class, enabling never starts a cooldown by itself. It only re-registers for
    /// hourly updates and reapplies the current or frozen state.
    /// </summary>
    protected override void OnEnable() 
    {
        //Deliberatly NOT calling baseclass function.
        //We want to call cooldown stop/init when opening map desk.
        Initialize();
    }



    public void Initialize()
    {
        if(_updateEveryInGameHour)
        {
            RegisterToClockEvent();
        }

        if(_cooldownStopped && _savedTimeDefine != null)
        {
            EnableTimeDefine(_savedTimeDefine);
        }
        else
        {
            EnableBaseOnTime();
        }
    }

    protected override void EnableBaseOnTime()
    {

        TimeDefine bestTimeDefine = FindBestTimeDefine();

        EnableTimeDefine(bestTimeDefine);
    }

    public TimeDefine FindBestTimeDefine()
    {
        // Example: thresholds 0, 6 and 12 with 8 elapsed sort to 12, 6, 0, and the first one at or
        // below 8 is 6. If no threshold is reached the result is null, and EnableTimeDefine then
        // turns every define off. The sort reorders _timeSpawners itself.
        float elapedTime = GameUtil.DayScheduleManager._currentTime - _cooldownStartTime;

        _timeSpawners.Sort(  (a, b) => b._timeElapsedRequired.CompareTo(a._timeElapsedRequired));

        TimeDefine bestTimeDefine = _timeSpawners.Find(p => (float)p._timeElapsedRequired <= elapedTime);

        return bestTimeDefine;
    }

    public virtual void EnableTimeDefine(TimeDefine bestTimeDefine)
    {
        for(int i=0; i<_timeSpawners.Count;++i)
        {
            _timeSpawners[i].Toggle(_timeSpawners[i] == bestTimeDefine);
        }
    }

    protected override void OnHourChanged(int hour)
    {
        if(!_cooldownStopped)
        {
            EnableBaseOnTime();
        }
    }

    public override void StartCooldown()
    {
        _cooldownStartTime = GameUtil.DayScheduleManager._currentTime;
        // With zero elapsed, the saved define is one whose threshold is at most zero, or null if
        // there is none.
        _savedTimeDefine = FindBestTimeDefine();
        _cooldownStopped = false;
        Save();
    }

    public void StopCooldown()
    {
        _cooldownStopped = true;
        // No objects are toggled here. They stay as last set, and the hour handler leaves them
        // alone while _cooldownStopped is true.
        _savedTimeDefine = FindBestTimeDefine();
        Save();
    }

    public override void NewSerializable()
	{
        _save = new SaveCooldown()
        {
            cooldownStartTime = _cooldownStartTime
        };
	}

    public override byte[] Serialize()
    {
        // If there is no saved define, timeDefineState keeps whatever value _save already held.
        if (_savedTimeDefine != null)
        {
            _save.timeDefineState = _savedTimeDefine._timeElapsedRequired.id;
        }
        _save.cooldownStartTime = _cooldownStartTime;
        _save.cooldownStopped = _cooldownStopped;

        return DataSerializer.Serialize(_save);
    }

    public override void Deserialize(byte[] data)
    {
        _save = DataSerializer.Deserialize<SaveCooldown>(data);

        if(!string.IsNullOrEmpty(_save.timeDefineState))
        {
            string saveTime = _save.timeDefineState;
            // An id that matches no define leaves _savedTimeDefine null, so Initialize falls back
            // to choosing by elapsed time.
            _savedTimeDefine = _timeSpawners.Find(p =>
                {
                    return string.Equals(p._timeElapsedRequired.id, saveTime);
                });

        }

        _cooldownStartTime = _save.cooldownStartTime;
        _cooldownStopped = _save.cooldownStopped;

        Initialize();
    }
}
