/*
 * Gates its subtree on a game flag: with isRequired the flag must be set, without it the flag must
 * be absent. USE_ONLY_PROPERTIES skips the test, and outside play mode the subtree adds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FlagCDNode : ParentCDNode
{
    public GameFlag flag;
    public bool isRequired;

    public override int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES)) {
            return base.Resolve(properties, output, parameters);
        }
        if (Application.isPlaying)
        {
            if ((isRequired && GameFlagManager.GetInstance().HasFlag(flag))
                || (!isRequired && !GameFlagManager.GetInstance().HasFlag(flag)))
            {
                return base.Resolve(properties, output, parameters);
            }
        }
        return 0;
    }
}
