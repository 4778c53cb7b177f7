/*
 * Terminal node of a composite quest. Its requirements input gathers QuestRequirement values from
 * connected quest ports. GetRequiredCount supplies the number needed in count mode, either fixed
 * or taken live from spirit status.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.NodeTintAttribute(255, 166, 180)]
public class CompositeQuestEnd : Node
{
    [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple), SerializeField, HideInInspector]
    BaseQuest requirements;

    public int _requiredCount = 1;
    List<QuestRequirement> _requirements;

    [TooltipAttribute("If true, will be considered complete when count number of requirements are complete")]
    public bool _useCount;
    public bool _useSpiritStatusAsCount;
    public StatusFlag _statusFlag;

    public bool _disableUnusedSubQuests;

    public List<QuestRequirement> GetRequirements()
    {
        // Rebuilt from the connected ports on every call, so graph edits show at once and the
        // cached field is overwritten each time.
        _requirements = new List<QuestRequirement>(GetInputValues<QuestRequirement>("requirements"));
        return _requirements;
    }

    public override object GetValue(NodePort port)
    {
        // Any output port of this node hands out the node itself.
        return this;
    }

    public int GetRequiredCount()
    {
        // In play mode with _useSpiritStatusAsCount and a manager present, the count is how many
        // spirits the manager returns for _statusFlag; otherwise _requiredCount is used.
        if (UnityEngine.Application.isPlaying && _useSpiritStatusAsCount && SpiritsStateManager.GetInstance() != null)
        {
            return SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(_statusFlag, false, true).Count;
        }
        return _requiredCount;
    }
}
