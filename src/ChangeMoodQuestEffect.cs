/*
 * Applies the configured mood buff and change type to the state of the spirit that owns the quest
 * graph when the effect fires.
 */
using UnityEngine;


public class ChangeMoodQuestEffect : ActiveQuestEffect
{
    public SpiritType _spirit;
    public MoodChange _moodChange;

    public override void OnCreate()
    {
        base.OnCreate();
        // Replaces any inspector value with the graph's spirit type, and requires the node's graph
        // to be a QuestGraph.
        _spirit = (graph as QuestGraph)._spiritType;
    }

    public override void ApplyEffect()
    {
        SpiritState state = SpiritsStateManager.GetInstance().GetSpiritState(_spirit);
        if (_moodChange != null)
        {
            state.ChangeMoodBuff(_moodChange.moodBuff, _moodChange.changeType);
        }
    }
}
