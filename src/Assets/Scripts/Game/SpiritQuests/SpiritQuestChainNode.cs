/*
 * Tree node that pairs a quest with its sub-quest nodes and builds display text for a quest chain.
 * GetBestFlavorText prefers the flavor text of the first active or validating sub-quest over the
 * node's own. GetCurrentTask recurses through the tree to build rich-text task lines. It wraps
 * each description in a style tag and skips silent quests and repeated sub-task text.
 */
using System.Collections.Generic;

public class SpiritQuestChainNode
{
    /// <summary>
    /// The literal word Style in the prefix is replaced by the real style name, so with style
    /// "Quest" the prefix becomes &lt;style="Quest"&gt;.
    /// </summary>
    public const string _preffix = "<style=\"Style\">";
    public const string _suffix = "</style>";

    public BaseQuest quest;

    public List<SpiritQuestChainNode> subQuests = new List<SpiritQuestChainNode>();

    public SpiritQuestChainNode(BaseQuest quest)
    {
        this.quest = quest;
    }

    public string GetBestFlavorText()
    {
        if (subQuests.Count > 0)
        {
            foreach (SpiritQuestChainNode subquest in subQuests)
            {
                if (subquest.quest.questStatus == QuestStatus.ACTIVE
                    || subquest.quest.questStatus == QuestStatus.VALIDATION)
                {
                    if (!string.IsNullOrEmpty(subquest.quest._flavorTextLOC))
                    {
                        return subquest.quest._flavorTextLOC;
                    }
                }
            }
        }

        return quest._flavorTextLOC;
    }

    public string GetCurrentTask(bool isMainQuest, string style = "Quest")
    {
        if (quest.isSilent)
        {
            return "";
        }

        bool showRequirements;
        // An empty description hides the whole node, sub-quests included; the second argument
        // passed is the inverse of isMainQuest.
        if (quest.GetQuestDescription(out showRequirements, !isMainQuest) == "")
        {
            return "";
        }

        string mainText = "";
        string subNodeText = "";

        if (subQuests.Count > 0)
        {
            List<string> subNodesTasksAdded = new List<string>();
            foreach (SpiritQuestChainNode subquestNode in subQuests)
            {
                if (subquestNode.quest.isSilent)
                {
                    continue;
                }

                // Children of a main quest keep the caller's style, and deeper levels get a "Sub"
                // prefix: starting from "Quest", children use "Quest" and grandchildren use
                // "SubQuest".
                string subquestNodeText = subquestNode.GetCurrentTask(false, isMainQuest ? style : "Sub" + style);

                bool repeatedSubNode = false;
                foreach (string subNodeTaskAdded in subNodesTasksAdded)
                {
                    if (subNodeTaskAdded == subquestNodeText)
                    {
                        repeatedSubNode = true;
                        break;
                    }
                }

                if (subquestNodeText != "" && !repeatedSubNode)
                {
                    if (!string.IsNullOrEmpty(subNodeText))
                    {
                        subNodeText += "\n";
                    }
                    subNodeText += subquestNodeText;
                    subNodesTasksAdded.Add(subquestNodeText);
                }
            }
        }

        // A main quest shows its own description only when no sub-quest produced text, while a
        // sub-quest always shows its own line before its children's.
        if (!isMainQuest || subNodeText == "")
        {
            bool success;
            mainText += _preffix.Replace("Style", style) + quest.GetQuestDescription(out success) + _suffix;

            // When the description call reports no success, each step description is appended on
            // its own line in the "Sub" style.
            if (!success)
            {
                foreach (string subQuestStepDescription in quest.GetQuestStepsDescription())
                {
                    mainText += "\n" + _preffix.Replace("Style", "Sub" + style) + subQuestStepDescription + _suffix;
                }
            }
        }

        return mainText + subNodeText;
    }
}
