/*
 * Checks spirit moods, either for one chosen spirit or across all current spirits. In
 * single-spirit mode the quest is complete when that spirit's mood state equals mood. Otherwise
 * EvaluateQuest counts current spirits in that mood and compares the count with a target from
 * compReference, using compOperation. Mood-change events on the watched spirit states only raise
 * notifications. currentCount is a cache refreshed by EvaluateQuest and is never saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoodQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class QuestSetup
    {
        public bool checkSpecificSpirit;

        private bool UseCount()
        {
            if (compReference == ComparisonReference.COUNT)
                return true;
            return false;
        }

        public SpiritType spiritType;
        public MoodState mood;

        /// <summary>
        /// Selects the target count: the configured count, 1 for ANY, or the number of current
        /// spirits for ALL.
        /// </summary>
        public ComparisonReference compReference = ComparisonReference.ALL;
        public int count = 1;
        public ComparisonOperator compOperation = ComparisonOperator.GREATER_OR_EQUAL;
        /// <summary>
        /// Updated only inside EvaluateQuest, so GetAchievementCurrent returns the value from the
        /// last evaluation.
        /// </summary>
        [System.NonSerialized]
        public int currentCount = 0;
    }

    public QuestSetup _setup;
    #endregion

    protected override void InitiateInternal()
    {
        if (_setup.checkSpecificSpirit)
            SpiritsStateManager.GetInstance().GetSpiritState(_setup.spiritType).SpiritMoodChanged += OnSpiritMoodChanged;
        else
        {
            // Subscribes to every spirit returned by GetCurrentSpirits at this call.
            // TerminateInternal rereads the list when it unsubscribes.
            List<SpiritType> spirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
            foreach (SpiritType t in spirits)
            {
                SpiritsStateManager.GetInstance().GetSpiritState(t).SpiritMoodChanged += OnSpiritMoodChanged;
            }
        }
    }

    protected override void TerminateInternal()
    {
        base.TerminateInternal();
        if (_setup.checkSpecificSpirit)
            SpiritsStateManager.GetInstance().GetSpiritState(_setup.spiritType).SpiritMoodChanged -= OnSpiritMoodChanged;
        else
        {
            List<SpiritType> spirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
            foreach (SpiritType t in spirits)
            {
                SpiritsStateManager.GetInstance().GetSpiritState(t).SpiritMoodChanged -= OnSpiritMoodChanged;
            }
        }
    }

    public override int GetAchievementCurrent()
    {
        // Single-spirit mode has no tally of its own and defers to the base class.
        if (_setup.checkSpecificSpirit)
            return base.GetAchievementCurrent();
        else
            return _setup.currentCount;
    }

    public override int GetAchievementMax()
    {
        return GetTargetCount();
    }

    public override bool EvaluateQuest()
    {
        if (_setup.checkSpecificSpirit)
        {
            return SpiritsStateManager.GetInstance().GetSpiritMoodState(_setup.spiritType) == _setup.mood;
        }
        else
        {
            // Reset before recounting so repeated evaluations do not accumulate.
            _setup.currentCount = 0;
            List<SpiritType> spirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
            foreach (SpiritType t in spirits)
            {
                if (SpiritsStateManager.GetInstance().GetSpiritMoodState(t) == _setup.mood)
                    _setup.currentCount++;
            }
            // Example: 3 current spirits, 2 in the mood, ALL with GREATER_OR_EQUAL gives 2 >= 3,
            // which is false. ANY gives 2 >= 1, which is true.
            return GameUtil.UseComparisonOperator(_setup.currentCount, GetTargetCount(), _setup.compOperation);
        }
    }

    int GetTargetCount()
    {
        switch (_setup.compReference)
        {
            case ComparisonReference.COUNT:
                return _setup.count;
            case ComparisonReference.ANY:
                return 1;
            case ComparisonReference.ALL:
                return SpiritsStateManager.GetInstance().GetCurrentSpirits().Count;
        }
        // Any other reference value falls back to a target of 1.
        return 1;
    }

    #region EventCallbacks
    /// <summary>
    /// The mood value and change details are ignored; the handler only prompts a re-evaluation.
    /// </summary>
    void OnSpiritMoodChanged(float mood, MoodBuffStateChange change)
    {
        NotifyQuestProgressChanged();
    }

    #endregion
}
