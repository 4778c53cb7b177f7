/*
 * Evaluates by counting sheep on the boat that have, or lack, a given status flag. It listens to
 * sheep status changes only between InitiateInternal and TerminateInternal, turning each change
 * into a progress notification. For any animal type other than SHEEP the count stays 0, so ANY
 * fails and COUNT passes only when count is 0 or less.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class AnimalStatusQuest : BaseQuest 
{
    [Serializable]
    public class QuestSetup
    {
        public AnimalType animalType;
        public StatusFlag statusFlag;
        public FlagState statusState;
        public enum QuestType
        {
            ANY,
            COUNT
        }
        public QuestType questType;
        int currentCount;
        public int CurrentCount
        {
            get
            {
                return currentCount;
            }
            set
            {
                currentCount = value;
            }
        }
        public int count = 1;
    }

    public QuestSetup _questSetup = new QuestSetup();

    protected override void InitiateInternal()
    {
        if (_questSetup.animalType == AnimalType.SHEEP)
        {
            // Paired with the removal in TerminateInternal. Initiating twice without terminating
            // would deliver each change twice.
            GameUtil.SheepManager.SheepStatusFlagChanged += OnAnimalStatusChanged;
        }
    }

    protected override void TerminateInternal()
    {
        if (_questSetup.animalType == AnimalType.SHEEP)
        {
            GameUtil.SheepManager.SheepStatusFlagChanged -= OnAnimalStatusChanged;
        }
    }

    public int GetAnimalsWithStatusFlag()
    {
        int count = 0;
        if (_questSetup.animalType == AnimalType.SHEEP)
        {
            foreach (AnimalParams ap in GameUtil.SheepManager.GetSheepOnBoat())
            {
                // COMPLETE counts sheep that carry the flag, INCOMPLETE counts those without it,
                // and any other state counts none.
                if (((_questSetup.statusState == FlagState.COMPLETE) && ap.statusFlags.Contains(_questSetup.statusFlag) ||
                    ((_questSetup.statusState == FlagState.INCOMPLETE) && !ap.statusFlags.Contains(_questSetup.statusFlag))))
                {
                    count++;
                }
            }
        }
        return count;
    }

    public override bool EvaluateQuest()
    {
        _questSetup.CurrentCount = GetAnimalsWithStatusFlag();
        // Example with count 3 and two matching sheep: ANY returns true and COUNT returns false.
        switch (_questSetup.questType)
        {
            case QuestSetup.QuestType.ANY:
                return _questSetup.CurrentCount > 0;
            case QuestSetup.QuestType.COUNT:
                return _questSetup.CurrentCount >= _questSetup.count;
            default:
                return true;
        }
    }

    public void OnAnimalStatusChanged(StatusFlag flag, bool flagAdded)
    {
        // The flag and direction are ignored; listeners re-evaluate the whole quest.
        NotifyQuestProgressChanged();
    }
}
