/*
 * Inner node of the search tree: child nodes, each of which may gate itself on a condition,
 * resolve first, then this node's own conversations are considered. All own conversations are
 * tried when no child counted a match or IGNORE_HIERACHY_PRIORITY is set; otherwise each is tried
 * only if it outranks what the children added. Resolve returns how many conversations were counted
 * as valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ParentCDNode : CDNode
{
    // At least one conversation of the childs must be valid
    public List<ConversationCDNode> conversations = new List<ConversationCDNode>();
    // The flag of the childs will be taken into account
    public List<ParentCDNode> childs = new List<ParentCDNode>();

    public virtual int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        int validConversationsNb = 0;
        // Marks where the children start appending, so the priority comparison below looks only at
        // their additions.
        int previousCount = output.Count;
        for (int i = 0; i < childs.Count; i++)
        {
            validConversationsNb += childs[i].Resolve(properties, output, parameters);
        }

        int newCount = output.Count;
        if (validConversationsNb == 0 || ConversationDatabase.CDSearchParameters_HasFlag(parameters,
            CDSearchParameters.IGNORE_HIERACHY_PRIORITY))
        {
            for (int i = 0; i < conversations.Count; i++)
            {
                validConversationsNb += conversations[i].Resolve(properties, output, parameters);
            }
        }
        else
        {
            int highestPriority = 0;
            int lowestSubpriority = System.Int32.MaxValue;

            // Find the highest priority 
            for (int i = previousCount; i < newCount; i++)
            {
                highestPriority = Mathf.Max((int)output[i].priority, highestPriority);
                lowestSubpriority = Mathf.Min(output[i].subpriority, lowestSubpriority);
            }
            // Add all the convos that have eaual or greater priority AND subpriority to those of the childs
            for (int i = 0; i < conversations.Count; i++)
            {
                // With children that added (priority 2, subpriority 5), an own conversation at
                // priority 3 or at (2,3) is tried, while (2,5) or priority 1 is not. Each accepted
                // one becomes the new bar, so list order decides which later ones still qualify,
                // and earlier additions stay in output.
                if ((int)conversations[i].conversation.priority >= highestPriority)
                {
                    if ((int)conversations[i].conversation.priority > highestPriority
                        || conversations[i].conversation.subpriority < lowestSubpriority)
                    {
                        int addedNb = conversations[i].Resolve(properties, output, parameters);
                        validConversationsNb += addedNb;
                        if (addedNb > 0)
                        {
                            highestPriority = (int)conversations[i].conversation.priority;
                            lowestSubpriority = conversations[i].conversation.subpriority;
                        }
                    }
                }
            }
        }

        return validConversationsNb;
    }
}
