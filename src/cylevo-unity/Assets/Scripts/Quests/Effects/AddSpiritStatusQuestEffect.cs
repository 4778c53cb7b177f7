/// <summary>
/// OnCreate overwrites _spiritType with its QuestGraph's spirit, so the node must sit in a
/// QuestGraph. Applying it adds _statusFlag to that spirit.
/// </summary>
public class AddSpiritStatusQuestEffect : ActiveQuestEffect 
{
    public SpiritType _spiritType;
    public StatusFlag _statusFlag;

    public override void OnCreate()
    {
        base.OnCreate();
        _spiritType = (graph as QuestGraph)._spiritType;
    }

    public override void ApplyEffect()
    {
        SpiritsStateManager.GetInstance().AddFlag(_spiritType, _statusFlag);
    }
}
