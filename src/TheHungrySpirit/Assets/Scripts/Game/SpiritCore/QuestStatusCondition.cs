/*
 * Serializable check that compares a quest's current status with a target status through a
 * comparison operator on their integer values, optionally inverting the result.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestStatusCondition
{
    public BaseQuest quest;
    public QuestStatus status;
    public ComparisonOperator comparisonOperator;
    public bool checkInverse;

    public bool Evaluate()
    {
        bool result = GameUtil.UseComparisonOperator((int)GameUtil.QuestManager.GetQuestStatus(quest), (int)status, comparisonOperator);

        if (!checkInverse)
        {
            return result;
        }
        return !result;
    }
}
