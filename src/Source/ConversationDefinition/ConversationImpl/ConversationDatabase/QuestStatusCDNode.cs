/*
 * Gates its subtree on a quest's status: with isRequired the quest must be in questStatus, without
 * it in any other status. USE_ONLY_PROPERTIES skips the test; outside play mode or for an unknown
 * questId the subtree adds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QuestStatusCDNode : ParentCDNode
{
    public int questId;
    public QuestStatus questStatus;
    public bool isRequired;

    public override int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES)) {
            return base.Resolve(properties, output, parameters);
        }
        if (Application.isPlaying)
        {
            BaseQuest quest = GameUtil.QuestManager.GetQuestById(questId);
            if (quest != null)
            {
                bool isStatus = GameUtil.QuestManager.GetQuestStatus(quest) == questStatus;
                if (isRequired == isStatus)
                {
                    return base.Resolve(properties, output, parameters);
                }
            }
        }
        return 0;
    }
}
