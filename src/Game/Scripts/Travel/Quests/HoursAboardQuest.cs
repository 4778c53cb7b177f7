/*
 * Completes once enough in-game hours have passed since the quest first started. The start time is
 * taken from DayScheduleManager._currentTime, and -1 marks it as unset. The start time is the only
 * saved value. Hourly ticks only raise a notification, and EvaluateQuest does the actual
 * comparison against the current time.
 */
using UnityEngine;

public class HoursAboardQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class TravelQuestSetup
    {
        public float hoursAboardRequired = 1;
        /// <summary>
        /// -1 means not started. Because Unity does not serialize this field, a restored value only
        /// comes from LoadProgress.
        /// </summary>
        [System.NonSerialized]
        public float timeStart = -1;
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();

    #endregion

    protected override void InitiateInternal()
    {
        // A start time already restored by LoadProgress is kept, so hours counted before a reload
        // are not lost.
        if (_questSetup.timeStart < 0)
            _questSetup.timeStart = GameUtil.DayScheduleManager._currentTime;

        GameUtil.DayScheduleManager.OnHourElapsed += OnHourElapsed;
    }
    protected override void TerminateInternal()
    {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourElapsed;
    }

    public override bool EvaluateQuest()
    {
        // Example: start 8, current 10.5 and required 2 give an elapsed 2.5, so the quest is
        // complete. With no start time it is never complete.
        if (_questSetup.timeStart < 0)
            return false;
        else
            return GameUtil.DayScheduleManager._currentTime - _questSetup.timeStart >= _questSetup.hoursAboardRequired;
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

    #region EventCallbacks

    /// <summary>
    /// The elapsed hour count is ignored; the notification just prompts a fresh EvaluateQuest.
    /// </summary>
    private void OnHourElapsed(int totalHourElapsed)
    {
        NotifyQuestProgressChanged();
    }

    #endregion
}
