/*
 * Interaction menu for a spirit character. Awake takes the conversation manager from the spirit if
 * none is assigned, and tells a CylevoMenuSelectorPiece menu which spirit type it serves. During
 * the interaction the spirit gets PAY_ATTENTION aimed at the interacting character's position,
 * removed at the end. If the conversation manager wants to talk, the menu entry at
 * _importantConversationAutomaticStart is selected and confirmed right away.
 */
using UnityEngine;

public class SpiritInteractionMenuResponse : InteractionMenuResponse
{
	[Space(10)]
	public Character _spirit;
	public ConversationManager _conversationManager;

	/// <summary>
	/// Menu index picked automatically when the spirit's conversation manager reports wantsToTalk.
	/// </summary>
	public int _importantConversationAutomaticStart;
	protected override void Awake()
	{
		base.Awake();
		if(_conversationManager == null && _spirit != null)
		{
			_conversationManager = _spirit._conversationManager;
		}

		CylevoMenuSelectorPiece selectorPiece = _menuUI as CylevoMenuSelectorPiece;
		if (selectorPiece != null && _spirit != null)
		{
			// The spirit type is set only when the spirit has a SpiritManager.
			SpiritManager manager = (_spirit.GetComponent<SpiritManager> () as SpiritManager);
			if (manager != null)
			{
				selectorPiece.spirit = manager._type;
			}
		}
	}

	protected override void OnInteractionStart()
	{
		if (_spirit && _spirit._behaviourManager != null)
		{
			_spirit._behaviourManager.AddBehaviourFlag(BehaviourFlag.PAY_ATTENTION);
			// The target is the character's position at start and is not updated while the menu
			// stays open.
			_spirit._behaviourManager.behaviourTarget = interactingCharacter.transform.position;
		}
		
		base.OnInteractionStart();
		if (_conversationManager != null && _conversationManager.wantsToTalk)
		{
			_menuUI.Select(_importantConversationAutomaticStart);
			Select();
		}
	}
	
	protected override void OnInteractionEnd()
	{
		if (_spirit && _spirit._behaviourManager != null)
		{
			_spirit._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.PAY_ATTENTION);
		}

		base.OnInteractionEnd();
	}
}
