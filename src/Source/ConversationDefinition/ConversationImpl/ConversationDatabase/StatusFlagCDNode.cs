/*
 * Gates its subtree on one status flag of a spirit's state, which must be present when isRequired
 * is set and absent otherwise; USE_ONLY_PROPERTIES skips the test and outside play mode nothing is
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StatusFlagCDNode : ParentCDNode
{
    public SpiritType type;
    public StatusFlag flag;
    public bool isRequired;

    public override int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (ConversationDatabase.CDSearchParameters_HasFlag(parameters, CDSearchParameters.USE_ONLY_PROPERTIES)) {
            return base.Resolve(properties, output, parameters);
        }
        if (Application.isPlaying)
        {
            SpiritState state = SpiritsStateManager.GetInstance().GetSpiritState(type);
            // A spirit with no state blocks the subtree whether or not isRequired is set.
            if (state == null)
            {
                return 0;
            }
            if ((isRequired && state.HasStatusFlag(flag))
                || (!isRequired && !state.HasStatusFlag(flag)))
            {
                return base.Resolve(properties, output, parameters);
            }
        }
        return 0;
    }
}
