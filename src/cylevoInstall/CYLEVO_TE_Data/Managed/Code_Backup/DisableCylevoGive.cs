/*
 * Keeps a spirit menu's give entry disabled unless the spirit has an active item-gift quest marked
 * to show the give menu. The spirit's quests are fetched once in Awake, and UpdateButton runs
 * again whenever any quest changes status.
 */
using System.Collections.Generic;

public class DisableCylevoGive : DisableMenuSelectable
{
	private SpiritInteractionMenuResponse _spiritInteractionResponse;

	private List<BaseQuest> _giftQuests = new List<BaseQuest>();

	private List<BaseQuest> _allQuests = new List<BaseQuest>();

	protected override void Awake()
	{
		base.Awake();
		_spiritInteractionResponse = _interactionResponse as SpiritInteractionMenuResponse;
		GameUtil.QuestManager.QuestStatusChanged += OnQuestStatusChanged;
		// Falls back to the spirit's own conversation manager, which the quest lookup below needs
		// for the spirit type.
		if (_spiritInteractionResponse._conversationManager == null)
		{
			_spiritInteractionResponse._conversationManager = _spiritInteractionResponse._spirit._conversationManager;
		}
		_allQuests = GameUtil.QuestManager.GetSpiritQuests(_spiritInteractionResponse._conversationManager.GetSpiritType());
		_giftQuests = _allQuests.FindAll((BaseQuest p) => p is ItemGiftQuest && p.questStatus == QuestStatus.ACTIVE);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (GameUtil.QuestManager != null)
		{
			GameUtil.QuestManager.QuestStatusChanged -= OnQuestStatusChanged;
		}
	}

	public void OnQuestStatusChanged(BaseQuest quest, QuestStatus status)
	{
		UpdateButton();
	}

	protected override bool ShouldDisable()
	{
		_giftQuests = _allQuests.FindAll((BaseQuest p) => p is ItemGiftQuest && p.questStatus == QuestStatus.ACTIVE && (p as ItemGiftQuest)._showGiveMenuWhenQuestActive);
		// Disables only if the base rule allows it and no matching gift quest exists; with event
		// conditions off the base always allows it.
		return base.ShouldDisable() && _giftQuests.Count == 0;
	}
}
