/// <summary>
/// Base for effects applied through ApplyEffect; _status defaults to COMPLETE.
/// </summary>
public abstract class ActiveQuestEffect : BaseQuestEffect
{
    public QuestStatus _status = QuestStatus.COMPLETE;

    public abstract void ApplyEffect();
}
