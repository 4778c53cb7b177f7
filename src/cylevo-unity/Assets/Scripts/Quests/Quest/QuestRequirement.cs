/*
 * Pairs a quest with the status it must reach; status defaults to COMPLETE.
 */
using UnityEngine;

public struct QuestRequirement
{
    public BaseQuest quest;
    public QuestStatus status;
    public QuestRequirement(BaseQuest aQuest, QuestStatus aQuestStatus = QuestStatus.COMPLETE)
    {
        quest = aQuest;
        status = aQuestStatus;
    }
}
