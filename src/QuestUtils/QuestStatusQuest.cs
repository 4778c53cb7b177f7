/*
 * Quest that holds when every listed quest-status condition holds, so an empty list evaluates
 * true. While initiated it listens to the quest manager's status changes. It asks for
 * re-evaluation only when the changed quest appears in one of its conditions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestStatusQuest : BaseQuest
{
    [Serializable]
    public class QuestSetup
    {
        public List<QuestStatusCondition> conditions = new List<QuestStatusCondition>();
    }
    public QuestSetup _questSetup = new QuestSetup();

    protected override void InitiateInternal()
    {
        GameUtil.QuestManager.QuestStatusChanged += OnQuestStatusChanged;
    }

    protected override void TerminateInternal()
    {
        // Unity's object truth test fails for a destroyed manager, and in that case unsubscribing
        // is skipped.
        if (GameUtil.QuestManager)
        {
            GameUtil.QuestManager.QuestStatusChanged -= OnQuestStatusChanged;
        }
    }

    public override bool EvaluateQuest()
    {
        for (int i = 0; i < _questSetup.conditions.Count; ++i)
        {
            if (!_questSetup.conditions[i].Evaluate())
            {
                return false;
            }
        }
        return true;
    }

    private void OnQuestStatusChanged(BaseQuest quest, QuestStatus status)
    {
        if (_questSetup.conditions.Exists(p=>p.quest == quest))
        {
            NotifyQuestProgressChanged();
        }
    }
}
