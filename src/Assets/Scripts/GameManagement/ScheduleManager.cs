/*
 * Update stores the previous time, advances the clock, then fires one OnHourElapsed for each whole
 * hour crossed, so a long frame still reports every hour in order. The range helpers work on
 * loopingTime, the hour within the day, and handle ranges that wrap past midnight by measuring
 * forward distances modulo 24. Start and LoadTime both resync _previousTime and _lastHour, so a
 * jump in _currentTime does not fire a burst of hour events.
 */
using System;
using UnityEngine;

// The game's clock, GameUtil.DayScheduleManager: _currentTime counts game hours since the start of the game and
// advances by modifier hours every _timePerHour seconds unless stopped; OnHourElapsed gets the hour of the day at each new hour.
// The time is kept in the save game.
public class ScheduleManager : MonoBehaviour
{
    /// <summary>
    /// Game hours without a bound: 8 is 08:00 on the first day, and 32 is 08:00 on the second.
    /// </summary>
    public float _currentTime = 8f;
    /// <summary>
    /// Real seconds that one game hour takes when modifier is 1.
    /// </summary>
    public float _timePerHour = 60f;
    public float modifier = 1f;
    public bool _stopTime;

    public ActionDelegate<Action<int>> OnHourElapsed = new ActionDelegate<Action<int>>();

    private float _previousTime;
    private int _lastHour;

    public float loopingTime => Mathf.Repeat(_currentTime, 24f);
    public float elapsedTime => _currentTime - _previousTime;

    void Awake()
    {
        GameUtil.DayScheduleManager = this;
        SaveManager.GetInstance().BeforeSaveGame += SaveTime;
        SaveManager.GetInstance().SaveGameLoadingComplete += LoadTime;
    }

    void Start()
    {
        _previousTime = _currentTime;
        _lastHour = Mathf.FloorToInt(_currentTime);
    }

    void OnDestroy()
    {
        if (GameUtil.DayScheduleManager == this)
        {
            GameUtil.DayScheduleManager = null;
        }
        SaveManager.GetInstance().BeforeSaveGame -= SaveTime;
        SaveManager.GetInstance().SaveGameLoadingComplete -= LoadTime;
    }

    void Update()
    {
        _previousTime = _currentTime;
        if (!_stopTime)
        {
            // At 0.5 s per frame, modifier 1 and 60 s per hour, the clock gains 0.5 / 60 ≈ 0.0083
            // hours.
            _currentTime += Time.deltaTime * modifier / _timePerHour;
        }
        // Going from 23.9 to 25.1 in one step moves _lastHour 23 → 24 → 25, so the handlers get 0
        // and then 1.
        while (_lastHour < Mathf.FloorToInt(_currentTime))
        {
            _lastHour++;
            OnHourElapsed.Invoke((int)Mathf.Repeat(_lastHour, 24f));
        }
    }

    private void SaveTime()
    {
        SaveManager.GetInstance().CurrentSaveGame.SaveTime(this);
    }

    private void LoadTime(int index)
    {
        SaveManager.GetInstance().CurrentSaveGame.LoadTime(this);
        _previousTime = _currentTime;
        _lastHour = Mathf.FloorToInt(_currentTime);
    }

    public float GetTimeRangeLength(float startTime, float endTime)
    {
        // The result lies in [0, 24): from 22 to 2 gives 4, and equal start and end give 0.
        return Mathf.Repeat(endTime - startTime, 24f);
    }

    public bool IsTimeWithinRange(TimeRange range)
    {
        return IsTimeWithinRange(range.start, range.end, true);
    }

    public bool IsTimeWithinRange(float startTime, float endTime, bool loop)
    {
        if (!loop)
        {
            // Without looping, the check compares absolute game hours rather than the time of day,
            // so it holds on one day only.
            return _currentTime >= startTime && _currentTime < endTime;
        }
        // Checks whether the forward distance from start to now is less than the range length. For
        // the range 22–2, 01:00 gives 3 < 4, so it is inside; 03:00 gives 5, so it is not. A range
        // with start equal to end is never entered.
        return GetTimeRangeLength(startTime, loopingTime) < GetTimeRangeLength(startTime, endTime);
    }

    public float GetTimeProgress(float startTime, float endTime, bool loop)
    {
        if (!loop)
        {
            return Mathf.InverseLerp(startTime, endTime, _currentTime);
        }
        float length = GetTimeRangeLength(startTime, endTime);
        // A zero-length range gives 0. For the range 22–2 at 23:00 the result is 1 / 4 = 0.25.
        // Outside the range the distance exceeds the length, and the result is clamped to 1.
        return length <= 0f ? 0f : Mathf.Clamp01(GetTimeRangeLength(startTime, loopingTime) / length);
    }

    public bool HasTimeRangeJustElapsed(TimeRange range)
    {
        // toEnd is the forward distance from last frame's time of day to the range end. From 1.9
        // with end 2 and a step of 0.2, toEnd is 0.1 ≤ 0.2, so the result is true. Starting
        // exactly on the end gives 0 and false, so the same end is not reported twice.
        float toEnd = GetTimeRangeLength(Mathf.Repeat(_previousTime, 24f), range.end);
        return toEnd > 0f && toEnd <= elapsedTime;
    }

    public float ConvertGameTimeToNormalTime(float gameTime)
    {
        // Converts game hours to real seconds: 2 hours at 60 s per hour with modifier 2 gives 60
        // s.
        return gameTime * _timePerHour / modifier;
    }
}
