// Agenda entry of a spirit with an important conversation: it goes to the conversation's call location and waits for the player.
public class SpiritCallAgendaEntry : BaseAgendaEntry
{
    public ConversationPriority _minimumConversationPriority = ConversationPriority.DEFAULT;
    public ConversationBubble _overrideDefaultConversationBubble;

    /// <summary>
    /// Current important conversation of the agenda's character, or null when there is no agenda,
    /// character or conversation manager.
    /// </summary>
    private Conversation GetCallConversation()
    {
        Character character = agenda != null ? agenda.character : null;
        return character != null && character._conversationManager != null ? character._conversationManager.currentImportantConversation : null;
    }

    public override AgendaEntryAvailabilityResult GetAvailability()
    {
        Conversation conversation = GetCallConversation();
        if (conversation == null)
        {
            return AgendaEntryAvailabilityResult.NO_IMPORTANT_CONVERSATION;
        }
        // Uses the enum's ordering: a conversation below the minimum priority leaves the entry
        // unavailable.
        if (conversation.priority < _minimumConversationPriority)
        {
            return AgendaEntryAvailabilityResult.IMPORTANT_CONVERSATION_PRIORITY;
        }
        if (conversation._callLocation != null)
        {
            // The call location replaces the configured target before the base checks run, so the
            // target search looks for it; without one the previous target stays.
            _target = conversation._callLocation;
        }
        return base.GetAvailability();
    }

    public override string GetAnimationName()
    {
        Conversation conversation = GetCallConversation();
        // An empty override falls back to the base animation name, which is null.
        return conversation != null && !string.IsNullOrEmpty(conversation._callAnimationOverride) ? conversation._callAnimationOverride : base.GetAnimationName();
    }
}
