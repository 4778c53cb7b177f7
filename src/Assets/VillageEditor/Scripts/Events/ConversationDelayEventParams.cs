/// <summary>
/// Event payload bundling a conversation with a delay value and an auto-progress flag. The
/// constructor takes the conversation before the delay.
/// </summary>
public class ConversationDelayEventParams : IGameEventParams
{
    public float conversationDelay;
    public Conversation conversation;
    public bool autoProgress;
    
    public ConversationDelayEventParams(Conversation conversation, float conversationDelay, bool autoProgress)
    {
        this.conversationDelay = conversationDelay;
        this.conversation = conversation;
        this.autoProgress = autoProgress;
    }
}
