/// <summary>
/// Event payload pairing an integer knowledge value with a KnowledgeStatus, both set at
/// construction.
/// </summary>
public class KnowledgeChangeEventParams : IGameEventParams
{
    public int knowledge;
    public KnowledgeStatus status;
    
    public KnowledgeChangeEventParams(int knowledge, KnowledgeStatus status)
    {
        this.status = status;
        this.knowledge = knowledge;
    }
}
