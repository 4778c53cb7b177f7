/// <summary>
/// Event payload carrying one BaseQuest reference given at construction.
/// </summary>
public class QuestGameEventParams : IGameEventParams
{
    public BaseQuest quest;
    
    public QuestGameEventParams(BaseQuest aQuest)
    {
        quest = aQuest;
    }
}
