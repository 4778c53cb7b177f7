/// <summary>
/// Supplies bubble text and its source Conversation, and signals when the bubble should stop.
/// </summary>
public interface IIndependentBubbleController
{
	string GetConversationText();

	bool ShouldStop();

	Conversation GetSourceConversation();
}
