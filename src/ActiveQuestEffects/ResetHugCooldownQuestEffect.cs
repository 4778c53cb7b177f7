/*
 * Quest effect that sets the last hug time of the owning quest graph's spirit to zero, and does
 * nothing when the manager holds no state for that spirit.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class ResetHugCooldownQuestEffect : ActiveQuestEffect
{
    [ValueDropdown("GetStatusFlags")] public SpiritType _spiritType;

    public override void OnCreate()
    {
        base.OnCreate();
        _spiritType = (graph as QuestGraph)._spiritType;
    }

    public override void ApplyEffect()
    {
        SpiritState spiritState = SpiritsStateManager.GetInstance().GetSpiritState(_spiritType);
        if (spiritState != null)
        {
            spiritState._lastHugTime = 0;
        }
    }
}
