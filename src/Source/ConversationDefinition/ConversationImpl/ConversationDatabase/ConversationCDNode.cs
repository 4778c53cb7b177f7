/*
 * Leaf of the search tree that adds its single conversation to the output when the conversation
 * can occur, or without that test under USE_ONLY_PROPERTIES, after the spirit-call filtering
 * below.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ConversationCDNode : CDNode
{
    public Conversation conversation;

    public int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES) || conversation.CanOccur())
        {
            if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.REMOVE_SPIRIT_CALL)) {
                if (!conversation._makeSpiritCall) {
                    output.Add(conversation);
                }
            } else if (conversation._makeSpiritCall) {
                if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES) || GameUtil.AgendaTargetManager.IsTargetInScene(conversation._callLocation.target)) {
                    output.Add(conversation);
                }
            } else {
                output.Add(conversation);
            }
            // The returned count follows only the occurrence test, so a spirit-call conversation
            // kept out of output still counts as 1 in the parent's priority logic.
            return 1;
        }
        return 0;
    }
}
