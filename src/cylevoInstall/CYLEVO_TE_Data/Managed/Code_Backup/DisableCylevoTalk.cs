/// <summary>
/// Disables a spirit menu's talk entry when the spirit has nothing to say or an additional player
/// is interacting, and checks again when the next conversation changes or a conversation ends.
/// </summary>
public class DisableCylevoTalk : DisableMenuSelectable
{
	public bool _disableIfNoConversations = true;

	private SpiritInteractionMenuResponse _spiritInteractionResponse;

	protected override void Awake()
	{
		_spiritInteractionResponse = _interactionResponse as SpiritInteractionMenuResponse;
		// The manager is resolved first because both event hooks below attach to it.
		if (_spiritInteractionResponse._conversationManager == null)
		{
			_spiritInteractionResponse._conversationManager = _spiritInteractionResponse._spirit._conversationManager;
		}
		_spiritInteractionResponse._conversationManager.NextConversationChanged += UpdateButton;
		_spiritInteractionResponse._conversationManager.ConversationEnded += UpdateButton;
		base.Awake();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		_spiritInteractionResponse._conversationManager.NextConversationChanged -= UpdateButton;
		_spiritInteractionResponse._conversationManager.ConversationEnded -= UpdateButton;
	}

	protected override bool ShouldDisable()
	{
		// Disables when the base rule, the flag and an empty "something to say" all agree. It also
		// disables, whatever they say, when the interacting character is an additional player;
		// otherwise the entry stays enabled.
		if (!(base.ShouldDisable() && _disableIfNoConversations && !_spiritInteractionResponse._conversationManager.hasSomethingToSay))
		{
			if (!(_spiritInteractionResponse.interactingCharacter != null))
			{
				return false;
			}
			if (_spiritInteractionResponse.interactingCharacter._characterType != CharacterType.AdditionalPlayer)
			{
				return false;
			}
		}
		return true;
	}
}
