/*
 * Completes once dayAboardRequired days have passed since the quest first started. Elapsed days
 * are the hours of DayScheduleManager._currentTime since then, divided by 24. The start time is
 * saved and restored, and each elapsed hour prompts a progress notification.
 */
using UnityEngine;


public class DaysAboardQuest : BaseQuest
{
    [System.Serializable]
    public class TravelQuestSetup
    {
        public int dayAboardRequired = 1;

        [System.NonSerialized]
        public float timeStart = -1;
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();
    protected override void InitiateInternal()
    {
        // Only records a start when none exists, so a loaded start time survives re-initiation.
        if (_questSetup.timeStart < 0)
        {
            _questSetup.timeStart = GameUtil.DayScheduleManager._currentTime;
        }
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourElapsed;
    }

    protected override void TerminateInternal()
    {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourElapsed;
    }

    public override bool EvaluateQuest()
    {
        if (_questSetup.timeStart < 0)
        {
            return false;
        }
        // Start at hour 10 and current hour 58 give 48 / 24 = 2 days, which meets a requirement of
        // 2.
        return (GameUtil.DayScheduleManager._currentTime - _questSetup.timeStart) / 24f >= _questSetup.dayAboardRequired;
    }

    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_questSetup.timeStart);
    }

    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _questSetup.timeStart = DataSerializer.Deserialize<float>(progress);
        }
        else
        {
            _questSetup.timeStart = -1;
        }
    }

    void OnHourElapsed(int totalHourElapsed)
    {
        NotifyQuestProgressChanged();
    }
    
    public override string GetProgressText()
    {
        // Floored, so 47 hours after the start shows 1 day.
        return Mathf.FloorToInt((GameUtil.DayScheduleManager._currentTime - _questSetup.timeStart) / 24f).ToString() + "/" + _questSetup.dayAboardRequired.ToString();
    }
}
