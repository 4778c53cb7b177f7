/*
 * Checks how many of a list of knowledge entries the player has discovered, combined as all, any
 * or at least a count. No progress is stored: EvaluateQuest recomputes from KnowledgeManager on
 * every call, so there is no save or load. Knowledge change events trigger a notification only
 * when the changed id is in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class KnowledgeQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class QuestSetup
    {
        /// <summary>
        /// AND needs every listed entry, OR needs at least one, and COUNT needs at least count of
        /// them.
        /// </summary>
        public enum QuestType { AND, OR, COUNT }

        public QuestType questType;
        public List<Knowledge> knowledges = new List<Knowledge>();
        public int count = 1;
    }

    public QuestSetup _questSetup = new QuestSetup();

    #endregion

    protected override void InitiateInternal()
    {
        GameUtil.EventManager.SubscribeToEvent(GameEventType.KNOWLEDGE_CHANGE, OnKnowledgeChange);
    }

    protected override void TerminateInternal()
    {
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.KNOWLEDGE_CHANGE, OnKnowledgeChange);
    }

    public override bool EvaluateQuest()
    {
        int count = 0;
        for (int i = 0; i < _questSetup.knowledges.Count; ++i)
        {
            int index = _questSetup.knowledges[i].id;
            // Ids missing from the manager's table are treated as undiscovered.
            if (GameUtil.KnowledgeManager._knowledges.ContainsKey(index))
            {
                // Any status other than UNDISCOVERED counts as discovered.
                if (GameUtil.KnowledgeManager._knowledges[index]._status != KnowledgeStatus.UNDISCOVERED)
                {
                    count++;
                }
            }
        }

        switch (_questSetup.questType)
        {
            case QuestSetup.QuestType.AND:
                // With an empty list, the count of 0 equals 0, so AND is satisfied immediately,
                // while OR is never satisfied.
                return count == _questSetup.knowledges.Count;
            case QuestSetup.QuestType.OR:
                return count > 0;
            case QuestSetup.QuestType.COUNT:
                return count >= _questSetup.count;
            default:
                // Any other questType value counts as complete.
                return true;
        }
    }

    #region EventCallbacks

    private void OnKnowledgeChange(GameEventType gameEventType, IGameEventParams eventParams)
    {
        KnowledgeChangeEventParams knowledgeParams = eventParams as KnowledgeChangeEventParams;
        // Changes to knowledge outside the list are ignored.
        if (_questSetup.knowledges.Find(p => p.id == knowledgeParams.knowledge) != null)
        {
            NotifyQuestProgressChanged();
        }
    }

    #endregion
}
