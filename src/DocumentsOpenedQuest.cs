/*
 * Completes from how many documents in a configured list have been opened: all of them (AND), at
 * least one (OR), or at least count (COUNT). It re-announces progress only when a listed document
 * is opened.
 */
using System.Collections.Generic;
using UnityEngine;


public class DocumentsOpenedQuest : BaseQuest
{
    [System.Serializable]
    public class QuestSetup
    {
        public enum QuestType
        {
            AND,
            OR,
            COUNT
        }

        public QuestType questType;
        public List<DocumentData> documents = new List<DocumentData>();
        public int count = 1;
    }

    public QuestSetup _questSetup = new QuestSetup();

    protected override void InitiateInternal()
    {
        GameUtil.DocumentManager.DocumentOpened += OnDocumentOpened;
    }

    protected override void TerminateInternal()
    {
        GameUtil.DocumentManager.DocumentOpened -= OnDocumentOpened;
    }

    public int GetDocumentsOpenCount()
    {
        int count = 0;
        for (int i = 0; i < _questSetup.documents.Count; ++i)
        {
            if (GameUtil.DocumentManager.HasBeenOpened(_questSetup.documents[i]))
            {
                count++;
            }
        }
        return count;
    }

    public override bool EvaluateQuest()
    {
        int count = GetDocumentsOpenCount();
        switch (_questSetup.questType)
        {
            case QuestSetup.QuestType.AND:
                // An empty list passes AND, since 0 equals 0.
                return count == _questSetup.documents.Count;
            case QuestSetup.QuestType.OR:
                // An empty list never passes OR.
                return count > 0;
            case QuestSetup.QuestType.COUNT:
                return count >= _questSetup.count;
        }
        // Any other QuestType value passes.
        return true;
    }

    void OnDocumentOpened(DocumentData document)
    {
        // Opening a document outside the list raises no notification.
        if (_questSetup.documents.Find(p => p == document) != null)
        {
            NotifyQuestProgressChanged();
        }
    }
}
