/*
 * Quest effect that clears one status flag from the spirit of its owning quest graph; OnCreate
 * replaces the inspector's spirit choice with the graph's spirit.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class RemoveSpiritStatusQuestEffect : ActiveQuestEffect
{
    [ValueDropdown("GetStatusFlags")] public SpiritType _spiritType;
    [ValueDropdown("GetStatusFlags")] public StatusFlag _statusFlag;

    public override void OnCreate()
    {
        base.OnCreate();
        _spiritType = (graph as QuestGraph)._spiritType;
    }

    public override void ApplyEffect()
    {
        SpiritsStateManager.GetInstance().RemoveFlag(_spiritType, _statusFlag);
    }
}
