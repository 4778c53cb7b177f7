/*
 * Quest that holds while the day schedule's current time lies inside the configured range, or
 * outside it when checkReverse is set. It requests re-evaluation on each elapsed hour.
 */
using System;
using UnityEngine;

public class TimeRangeQuest : BaseQuest
{
    [Serializable]
    public class TimeRangeQuestSetup
    {
        public TimeRange timeRange;
        public bool checkReverse;
    }
    public TimeRangeQuestSetup _questSetup = new TimeRangeQuestSetup();

    protected override void InitiateInternal()
    {
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourElapsed;
    }

    protected override void TerminateInternal()
    {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourElapsed;
    }

    public override bool EvaluateQuest()
    {
        bool islWithinRange = GameUtil.DayScheduleManager.IsTimeWithinRange(_questSetup.timeRange);
        if (!_questSetup.checkReverse)
        {
            return islWithinRange;
        }
        return !islWithinRange;
    }

    private void OnHourElapsed(int totalHourElapsed)
    {
        NotifyQuestProgressChanged();
    }
}
