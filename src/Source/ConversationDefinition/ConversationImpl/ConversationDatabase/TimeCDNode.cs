/*
 * Gates its subtree on DayScheduleManager.IsTimeWithinRange(startTime, endTime, true) passing;
 * USE_ONLY_PROPERTIES skips that check, and outside play mode the subtree adds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimeCDNode : ParentCDNode
{
    public float startTime;
    public float endTime;

    public override int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES)) {
            return base.Resolve(properties, output, parameters);
        }
        if (Application.isPlaying && GameUtil.DayScheduleManager.IsTimeWithinRange(startTime, endTime, true))
        {
            return base.Resolve(properties, output, parameters);
        }
        return 0;
    }
}
