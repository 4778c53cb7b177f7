/*
 * Quest about rewarded collections. In specific mode it completes once the chosen category has
 * been rewarded. Otherwise it counts rewarded categories and compares that count with a target
 * taken from compReference. Each reward event relevant to the mode requests re-evaluation.
 */
using Sirenix.OdinInspector;
using System;

public class WalrusCollectionsQuest : BaseQuest
{
    [Serializable]
    public class QuestSetup
    {
        public bool checkSpecificCollection;
        [ShowIf("checkSpecificCollection")] public Category collection;
        /// <summary>
        /// Not serialized; it is refreshed only by EvaluateQuest in count mode and reported as
        /// achievement progress.
        /// </summary>
        [NonSerialized] public int currentCount;

        private bool UseCount()
        {
            return compReference == ComparisonReference.COUNT;
        }
        public ComparisonReference compReference = ComparisonReference.ALL;
        /// <summary>
        /// The inspector shows count only when compReference is COUNT.
        /// </summary>
        [ShowIf("@this.UseCount() == true")] public int count = 1;
        public ComparisonOperator compOperation = ComparisonOperator.GREATER_OR_EQUAL;
    }
    public QuestSetup _questSetup;

    protected override void InitiateInternal()
    {
        GameUtil.CollectionsManager.CollectionRewarded += OnCollectionRewarded;
    }

    protected override void TerminateInternal()
    {
        GameUtil.CollectionsManager.CollectionRewarded -= OnCollectionRewarded;
    }

    public override int GetAchievementCurrent()
    {
        if (_questSetup.checkSpecificCollection)
        {
            return base.GetAchievementCurrent();
        }
        return _questSetup.currentCount;
    }

    public override int GetAchievementMax()
    {
        return GetTargetCount();
    }

    public override bool EvaluateQuest()
    {
        if (_questSetup.checkSpecificCollection)
        {
            if (GameUtil.CollectionsManager.HasBeenRewarded(_questSetup.collection, 1))
            {
                return true;
            }
        }
        else
        {
            // Recounted from zero on every evaluation so the cached value matches current rewards.
            _questSetup.currentCount = 0;
            foreach (CollectionData data in GameUtil.CollectionsManager._collections)
            {
                if (GameUtil.CollectionsManager.HasBeenRewarded(data._category, 1))
                {
                    _questSetup.currentCount++;
                }
            }
            return GameUtil.UseComparisonOperator(_questSetup.currentCount, GetTargetCount(), _questSetup.compOperation);
        }
        return false;
    }

    private int GetTargetCount()
    {
        // ANY maps to 1 and ALL to the total number of collections, giving 5 when five are
        // defined; unknown values fall back to 1.
        switch (_questSetup.compReference)
        {
            case ComparisonReference.COUNT:
                return _questSetup.count;
            case ComparisonReference.ANY:
                return 1;
            case ComparisonReference.ALL:
                return GameUtil.CollectionsManager._collections.Count;
            default:
                return 1;
        }
    }

    public void OnCollectionRewarded(Category category)
    {
        if ((_questSetup.checkSpecificCollection && _questSetup.collection == category) || !_questSetup.checkSpecificCollection)
        {
            NotifyQuestProgressChanged();
        }
    }
}
