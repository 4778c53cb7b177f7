/*
 * When applied, asks the quest manager to set every listed quest to _questStatus, passing
 * _fireQuestEvents and _allowRegression through.
 */
using System.Collections.Generic;
using UnityEngine;


public class ForceQuestStatusQuestEffect : ActiveQuestEffect
{
    [Header("Effect")]
    public List<BaseQuest> _quests = new List<BaseQuest>();
    public QuestStatus _questStatus;
    public bool _fireQuestEvents;
    public bool _allowRegression;

    public override void ApplyEffect()
    {
        GameUtil.QuestManager.ForceChangeQuestsStatus(_quests, false, _fireQuestEvents, _questStatus, _allowRegression);
    }
}
