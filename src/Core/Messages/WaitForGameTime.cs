using UnityEngine;

// Waits until the given number of game hours has passed on GameUtil.DayScheduleManager's clock.
public class WaitForGameTime : CustomYieldInstruction
{
    private readonly float _endTime;

    public WaitForGameTime(float hours)
    {
        _endTime = GameUtil.DayScheduleManager._currentTime + hours;
    }

    public override bool keepWaiting => GameUtil.DayScheduleManager != null && GameUtil.DayScheduleManager._currentTime < _endTime;
}
