/// <summary>
/// Event payload linking a conversation to a game event type, an info string stored as
/// blockEventInfo, and an auto-progress flag.
/// </summary>
public class ConversationEventBlockParam : IGameEventParams
{
    public Conversation conversation;
    public GameEventType gameEvent;
    public string blockEventInfo;
    public bool autoProgress;

    public ConversationEventBlockParam(Conversation aConversation, GameEventType aEvent, string info, bool aAutoProgress)
    {
        conversation = aConversation;
        gameEvent = aEvent;
        blockEventInfo = info;
        autoProgress = aAutoProgress;
    }
}
