using UnityEngine;

<<<<<<< HEAD
// Waits until the given number of game hours has passed on GameUtil.DayScheduleManager's clock.
=======
>>>>>>> i7
public class WaitForGameTime : CustomYieldInstruction
{
    private readonly float _endTime;

<<<<<<< HEAD
    public WaitForGameTime(float hours)
    {
        _endTime = GameUtil.DayScheduleManager._currentTime + hours;
    }

    public override bool keepWaiting => GameUtil.DayScheduleManager != null && GameUtil.DayScheduleManager._currentTime < _endTime;
=======
    public WaitForGameTime(float duration)
    {
        _endTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) + duration;
    }

    public override bool keepWaiting
    {
        get { return GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) < _endTime; }
    }
>>>>>>> i7
}
