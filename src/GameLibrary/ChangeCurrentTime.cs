/*
 * When enabled, optionally sets the schedule's _timePerHour, then adds to _currentTime the range
 * length GetTimeRangeLength gives from the present loopingTime to _newCurrentTime.
 */
using UnityEngine;

public class ChangeCurrentTime : MonoBehaviour
{
    [Range(0, 24)]
    public float _newCurrentTime = 12;
    public float _newSecondsPerHour = 24;
    public bool _changeSecondsPerHour = false;

    void OnEnable()
    {
        if (_changeSecondsPerHour)
        {
            GameUtil.DayScheduleManager._timePerHour = _newSecondsPerHour;
        }

        GameUtil.DayScheduleManager._currentTime += GameUtil.DayScheduleManager.GetTimeRangeLength(GameUtil.DayScheduleManager.loopingTime, _newCurrentTime);
    }
}
