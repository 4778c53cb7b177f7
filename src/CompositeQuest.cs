/*
 * Groups sub-quests wired in the node graph. Quests connected to the subQuests port receive a
 * requirement on this composite being ACTIVE. A linked CompositeQuestEnd lists which sub-quests
 * must finish. Evaluation passes when every end requirement is at COMPLETE or later, when a
 * required count of them is, or when a skippable composite has all sub-quests skipped.
 * GetSubQuests walks back from the end to collect the sub-quest set. GetDependencies also makes
 * the composite wait for each end requirement to reach SKIP.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.NodeTintAttribute(255, 166, 180)]
public class CompositeQuest : BaseQuest
{
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple), SerializeField, HideInInspector]
    BaseQuest subQuests;

    public CompositeQuestEnd _compositeQuestEnd;

    public override bool EvaluateQuest()
    {
        if (_compositeQuestEnd == null)
        {
            UnityEngine.Debug.LogError($"Error, composite quest has no end! Skipping the quest.");
            // Without an end node the quest logs an error and passes, so progression continues.
            return true;
        }

        if (isSkippable)
        {
            // Passes when every collected sub-quest has SKIP or SKIP_CONVERSATION_WAIT status;
            // since allSkipped starts true, an empty sub-quest set also passes.
            bool allSkipped = true;
            List<BaseQuest> subQuests = GetSubQuests();
            foreach (BaseQuest subquest in subQuests)
            {
                if (GameUtil.QuestManager.GetQuestStatus(subquest) != QuestStatus.SKIP &&
                    GameUtil.QuestManager.GetQuestStatus(subquest) != QuestStatus.SKIP_CONVERSATION_WAIT)
                {
                    allSkipped = false;
                    break;
                }
            }

            if (allSkipped)
            {
                return true;
            }
        }

        // Relies on QuestStatus ordering, so any status at or above COMPLETE counts. With 2
        // required of 3, the method returns true at the second completion, and a required count of
        // 0 passes immediately.
        if (_compositeQuestEnd._useCount)
        {
            int testCount = 0;
            int maxCount = _compositeQuestEnd.GetRequiredCount();
            foreach (QuestRequirement requirement in _compositeQuestEnd.GetRequirements())
            {
                if (GameUtil.QuestManager.GetQuestStatus(requirement.quest) >= QuestStatus.COMPLETE)
                {
                    testCount++;
                    if (testCount >= maxCount)
                    {
                        return true;
                    }
                }
            }
            return testCount >= maxCount;
        }

        // The first requirement below COMPLETE fails the quest; an end with no inputs passes.
        foreach (QuestRequirement requirement in _compositeQuestEnd.GetRequirements())
        {
            if (GameUtil.QuestManager.GetQuestStatus(requirement.quest) < QuestStatus.COMPLETE)
            {
                return false;
            }
        }
        return true;
    }

    //Prevent error since subquest field won't be populated until it's connected to nodes
    public override object GetValue(NodePort port)
    {
        if (port.fieldName == "subQuests")
        {
            // Connected sub-quests receive a requirement on this composite being ACTIVE, even
            // before the port holds any value.
            return new QuestRequirement(this, QuestStatus.ACTIVE);
        }
        return base.GetValue(port);
    }

    public override List<QuestRequirement> GetDependencies()
    {
        // Copies the base list, so adding end requirements does not change the list returned by
        // base.GetDependencies.
        List<QuestRequirement> previousQuests = new List<QuestRequirement>(base.GetDependencies());
        List<QuestRequirement> qcRequirements = _compositeQuestEnd.GetRequirements();
        previousQuests.AddRange(qcRequirements);
        foreach (QuestRequirement qcr in qcRequirements)
        {
            //We also have to wait for any sub-quest to finish so that we can clean up progression stuff
            previousQuests.Add(new QuestRequirement(qcr.quest, QuestStatus.SKIP));
        }
        return previousQuests;
    }

    public List<BaseQuest> GetSubQuests()
    {
        List<BaseQuest> allSubQuests = new List<BaseQuest>();
        Stack<BaseQuest> subQuestStack = new Stack<BaseQuest>();
        foreach (QuestRequirement qr in _compositeQuestEnd.GetRequirements())
        {
            subQuestStack.Push(qr.quest);
        }

        // Depth-first walk backward from the end. Each new quest pushes only its requirements
        // whose status is COMPLETE, so links with other statuses, such as the ACTIVE link to this
        // composite, stop the walk. The Contains checks skip quests already collected or already
        // waiting on the stack.
        while (subQuestStack.Count > 0)
        {
            BaseQuest currentQuest = subQuestStack.Pop();
            if (currentQuest == this)
            {
                // A quest that reaches the composite itself is logged, then neither added nor
                // expanded.
                UnityEngine.Debug.LogError($"{currentQuest.name} has itself as a subquest");
            }
            else if (!allSubQuests.Contains(currentQuest))
            {
                foreach (QuestRequirement qr in currentQuest.GetRequirements())
                {
                    if (qr.status == QuestStatus.COMPLETE && !subQuestStack.Contains(qr.quest))
                    {
                        subQuestStack.Push(qr.quest);
                    }
                }

                allSubQuests.Add(currentQuest);
            }
        }

        return allSubQuests;
    }
}
