/*
 * Completes from game flags in one of two modes. Permanent mode counts listed flags currently set,
 * or unset with _checkInverse, and compares that with a target: all flags, one flag, or count.
 * Temporary mode (useTempFlags) instead counts matching flag-change events heard while active. It
 * keeps the tally in currentCount, which SaveProgress and LoadProgress persist. The quest listens
 * to GameFlagManager from InitiateInternal to TerminateInternal.
 */
using System.Collections.Generic;
using UnityEngine;


public class FlagQuest : BaseQuest, IFlagListener
{
    [System.Serializable]
    public class FlagSetup
    {
        public List<GameFlag> flags;        
        public ComparisonReference compReference = ComparisonReference.ALL;
        public int count = 1;
        public ComparisonOperator compOperation = ComparisonOperator.GREATER_OR_EQUAL;
        public bool _checkInverse;
        public bool useTempFlags;

        [System.NonSerialized]
        public int currentCount;

        bool UseCount()
        {
            if (useTempFlags || compReference == ComparisonReference.COUNT)
            {
                return true;
            }
            return false;
        }
    }

    public FlagSetup _flagSetup = new FlagSetup();

    protected override void InitiateInternal()
    {
        GameFlagManager.GetInstance().AddFlagListener(this);
    }
    protected override void TerminateInternal()
    {
        GameFlagManager.GetInstance().RemoveFlagListener(this);
        base.TerminateInternal();
    }

    public override int GetAchievementCurrent()
    {
        if (_flagSetup.useTempFlags)
        {
            return _flagSetup.currentCount;
        }

        int count = 0;
        for (int i = 0; i < _flagSetup.flags.Count; ++i)
        {
            // A flag counts when its presence matches the wanted state, so with _checkInverse the
            // unset flags count.
            if (GameFlagManager.GetInstance().HasFlag(_flagSetup.flags[i]) == !_flagSetup._checkInverse)
            {
                count++;
            }
        }
        return count;
    }

    public override int GetAchievementMax()
    {
        return GetTargetCount();
    }
    
    public override bool EvaluateQuest()
    {
        if (_flagSetup.useTempFlags)
        {
            return GameUtil.UseComparisonOperator(_flagSetup.currentCount, GetTargetCount(), _flagSetup.compOperation);
        }
        
        return CheckPermanentFlagStatus();
    }

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // Only a listed flag changing to the wanted state counts. In temporary mode each such
        // event adds one, even for a flag that has already been counted.
        if (hasFlag == !_flagSetup._checkInverse && _flagSetup.flags.Contains(flag))
        {
            if (_flagSetup.useTempFlags)
            {
                _flagSetup.currentCount++;
            }

            NotifyQuestProgressChanged();
        }
    }

    public bool IsTemporary()
    {
        return false;
    }

    private bool CheckPermanentFlagStatus()
    {
        int count = 0;
        for (int i = 0; i < _flagSetup.flags.Count; ++i)
        {
            if (GameFlagManager.GetInstance().HasFlag(_flagSetup.flags[i]) == !_flagSetup._checkInverse)
            {
                count++;
            }
        }
        // With flags A, B and C in ALL mode the target is 3, so two set flags with
        // GREATER_OR_EQUAL fail.
        return GameUtil.UseComparisonOperator(count, GetTargetCount(), _flagSetup.compOperation);
    }

    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_flagSetup.currentCount);
    }

    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _flagSetup.currentCount = DataSerializer.Deserialize<int>(progress);
        }
        else
        {
            _flagSetup.currentCount = 0;
        }
    }

    public override string GetProgressText()
    {
        // Text appears only in temporary mode with count above 1, e.g. "2/5".
        if (_flagSetup.useTempFlags && _flagSetup.count > 1)
        {
            return _flagSetup.currentCount.ToString() + "/" + GetTargetCount().ToString();
        }
        return "";
    }

    int GetTargetCount()
    {
        if (_flagSetup.useTempFlags)
        {
            return _flagSetup.count;
        }
        // In permanent mode the target follows compReference; any value not handled falls back to
        // 1.
        switch (_flagSetup.compReference)
        {
            case ComparisonReference.COUNT:
                return _flagSetup.count;
            case ComparisonReference.ANY:
                return 1;
            case ComparisonReference.ALL:
                return _flagSetup.flags.Count;
        }
        return 1;
    }

    public override bool IsAutoCompletedQuest()
    {
        // A quest with no listed flags reports itself as auto-completed.
        return _flagSetup.flags.Count == 0;
    }
}
