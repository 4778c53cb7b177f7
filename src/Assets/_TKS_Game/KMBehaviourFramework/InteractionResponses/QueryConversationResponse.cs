// The talk response placed on a character: the conversation its query finds (or its manual one) is held with whoever interacts.
public class QueryConversationResponse : BaseConversationResponse
{
}
