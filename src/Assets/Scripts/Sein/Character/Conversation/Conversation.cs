/*
 * Holds one conversation as an asset: its localized lines, occurrence and priority settings,
 * comment-bubble settings, question answers and the rules for choosing a follow-up conversation.
 * Effects are grouped by a string id and ApplyConversationEffect runs every effect with the given
 * id in list order, changing flags, inventories, mood, currency and firing events. EndConversation
 * applies the "end" group when not interrupted, then always "clean", then resets the look-at and
 * hidden-bubble state. _activeLookAt and _isBubbleHidden are runtime state kept on the asset
 * itself, set by effects and read through lookAt and isBubbleHidden, so every user of the same
 * asset sees the same values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ConversationEffect
{
	/// <summary>
	/// Selects the effect group; "end" and "clean" are applied by EndConversation, and "begin",
	/// "end" and "clean" are excluded by GetAllNonFlowEventIds.
	/// </summary>
	public string id = "end";

	[Tooltip("If true, will trigger occurance memory such as ONCE_EVER or COOLDOWN")]
	public bool rememberOccurance;

	public GameFlag addGameFlag;

	public GameFlag removeGameFlag;

	public bool isTempFlag;

	public SpiritSatusFlag addStatusFlag;

	public SpiritSatusFlag removeStatusFlag;

	public GameEventType fireEvent;

	public string eventInfo = "";

	/// <summary>
	/// Each stack goes to the main inventory and is reported to the activity log.
	/// </summary>
	public List<ItemStack> items = new List<ItemStack>();

	public List<KnowledgeChange> knowledgeChanges = new List<KnowledgeChange>();

	public List<NavDestinationVisibilityChange> addDestinationVisbilities = new List<NavDestinationVisibilityChange>();

	public MoodChange moodChange;

	/// <summary>
	/// When true, the mood change goes to spiritType instead of the spirit passed to
	/// ApplyConversationEffect.
	/// </summary>
	public bool applyMoodToOtherSpiritThanCurrent;

	public SpiritType spiritType;

	/// <summary>
	/// Added to the currency; may be negative.
	/// </summary>
	public int glims;

	[Tooltip("If true, adds a delay to the appearance of the dots prompts and stops player from pressing next until delay ended")]
	public bool addConversationTimer;

	/// <summary>
	/// Passed along in the START_CONVERSATION_DELAY event; not read here.
	/// </summary>
	public BalanceDataProperty timeToWait;

	public bool autoProgressAfterWait;

	[Tooltip("Prevent conversation from progressing farther until a specific game event is received")]
	public GameEventType blockEvent;

	public string blockEventInfo = "";

	public bool autoProgressWhenUnblocked = true;

	/// <summary>
	/// NONE turns the transfer off; otherwise items matching transferFilter move to
	/// transferItemToInventory.
	/// </summary>
	public SpiritType transferItemFromInventory;

	public SpiritType transferItemToInventory = SpiritType.STELLA;

	public BaseItemFilter transferFilter;

	/// <summary>
	/// Copied to the active look-at, and UNDEFINED is skipped only when
	/// _doNotChangeLookAtIfUndefined is set.
	/// </summary>
	public CharacterLookAt _changeLookAt;

	[Tooltip("Will trigger occurance memory such as ONCE_EVER or COOLDOWN")]
	public List<Conversation> rememberOtherConversationsOccurance = new List<Conversation>();

	public BubbleStateChange bubbleStateChange;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Conversation", order = 1)]
public class Conversation : ScriptableObject
{
	[System.Serializable]
	public class ConditionalConversation
	{
		public EventCondition condition;

		public Conversation conversation;
	}

	[LocalizedTextArea(240)]
	public LocalizedString locText;

	public ConversationOccurance occurance;

	public ConversationPriority priority = ConversationPriority.DEFAULT;

	public int subpriority = 1000;

	public float occuranceData = 24f;

	public Conversation sharedCooldownSource;

	public string playerAnimationOverride;

	[SerializeField]
	private CharacterLookAt _lookAt;

	private CharacterLookAt _activeLookAt;

	public ObjectTarget _lookAtTarget;

	public string defaultSound = "Talk";

	[Tooltip("When the conversation finished all interactions will be canceled on the player")]
	public bool endAnyInteractionsWhenFinished;

	/// <summary>
	/// Rebuilt from locText each time dialogueLines is read.
	/// </summary>
	[HideInInspector]
	public List<string> texts = new List<string>();

	[Tooltip("If true, talk button will be greyed out if when this is the next active conversation")]
	public bool _makeTalkButtonIgnore;

	[Tooltip("If true, Stella will return to Idle Neutral after an Expression rather than to Idle Passive")]
	public bool _useIdleNeutral;

	public List<ConversationEffect> conversationEffects = new List<ConversationEffect>();

	public bool _doNotChangeLookAtIfUndefined;

	public EventCondition _condition;

	[Tooltip("Used by spirit to determine if they should do a call when this conversation is available")]
	public bool _makeSpiritCall;

	[Tooltip("Where the spirit will perform it's call")]
	public SearchableAgendaTarget _callLocation;

	public bool _overrideLookAtTarget;

	public string _callAnimationOverride;

	[Tooltip("If not empty, will show an independent bubble when at location")]
	[HideInInspector]
	public string _independentTextBubble;

	[Tooltip("If not empty, will show an independent bubble when at location")]
	public LocalizedString _independentTextBubbleLOC;

	[Tooltip("If true, will not display any out of screen pointer")]
	public bool _silentSpiritCall;

	public CommentType _commentType;

	public LocalizedString _commentText;

	/// <summary>
	/// Zero or less makes CommentManager use its 5-second default.
	/// </summary>
	public float _commentDurationOverride = -1f;

	/// <summary>
	/// Zero or less makes CommentManager use its default radius of 10.
	/// </summary>
	public float _commentRadiusOverride = -1f;

	public ConversationBubble _commentBubbleOverride;

	/// <summary>
	/// When set, showing this conversation as an auto comment saves it as played.
	/// </summary>
	public bool _commentTriggerCooldown;

	public bool _onlyCommentWhenSpiritNotMoving = true;

	[SerializeField]
	private bool _isQuestion;

	public EventCondition _questionCondition;

	public QuestionAnswer _yesAnswer;

	public QuestionAnswer _noAnswer;

	public Conversation _chainConversation;

	/// <summary>
	/// Each entry pairs a condition with a conversation; see GetBestChainConversation for how one
	/// is picked.
	/// </summary>
	[Tooltip("Will take the first one valid, take precendence over _chainConversation")]
	public List<ConditionalConversation> _conditionalChainConversations = new List<ConditionalConversation>();

	[Tooltip("If true, will choose randomly between all chain conversations")]
	public bool _randomizeChain;

	[Tooltip("If true, will only chain into conversation that can occur based on occurance")]
	public bool _chainConsiderOccurance;

	[HideInInspector]
	public int id;

	private bool _isBubbleHidden;
	
	private bool _hasNoConditions = false;

	/// <summary>
	/// Reading re-splits locText, so a list assigned through the setter is replaced on the next
	/// read.
	/// </summary>
	public List<string> dialogueLines
	{
		get
		{
			UpdateTextList(locText);
			return texts;
		}
		set
		{
			texts = value;
		}
	}

	/// <summary>
	/// Uses the active look-at unless it is UNDEFINED, then the serialized one.
	/// </summary>
	public CharacterLookAt lookAt => (_activeLookAt != CharacterLookAt.UNDEFINED) ? _activeLookAt : _lookAt;

	/// <summary>
	/// A question only counts while _questionCondition also evaluates true.
	/// </summary>
	public bool isQuestion => _isQuestion && _questionCondition.Evaluate();

	public bool isBubbleHidden => _isBubbleHidden;

	/// <summary>
	/// True for ON_ANY_PLAYER_CLOSE and ON_MAIN_PLAYER_CLOSE, false for every other comment type.
	/// </summary>
	private bool CheckPlayerCloseForComment()
	{
		if (_commentType != CommentType.ON_ANY_PLAYER_CLOSE)
		{
			return _commentType == CommentType.ON_MAIN_PLAYER_CLOSE;
		}
		return true;
	}

	public void UpdateId()
	{
	}

	/// <summary>
	/// Splits on newlines and keeps lines longer than one character; a lone ellipsis character is
	/// kept with a trailing space, and other single characters are dropped. E.g. "Hi\n…\nX\nBye"
	/// gives "Hi", "… ", "Bye".
	/// </summary>
	public void UpdateTextList(string src)
	{
		texts.Clear();
		string[] lines = src.Split('\n');
		foreach (string line in lines)
		{
			if (line.Length == 1 && line == "…")
			{
				texts.Add(line + " ");
			}
			else if (line != "" && !string.IsNullOrEmpty(line) && line.Length > 1)
			{
				texts.Add(line);
			}
		}
	}

	/// <summary>
	/// The save game's occurrence record is checked before the condition is evaluated.
	/// </summary>
	public bool CanOccur()
	{
		if (!SaveManager.GetInstance().CurrentSaveGame.CanPlayConversation(this))
		{
			return false;
		}
		return _condition.Evaluate();
	}

	public void EndConversation(SpiritType spirit, bool isInterrupted)
	{
		if (!isInterrupted)
		{
			// ALWAYS conversations are never recorded as played.
			if (occurance != ConversationOccurance.ALWAYS)
			{
				SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(this);
			}
			ApplyConversationEffect("end", spirit);
		}
		// "clean" effects run even when the conversation was interrupted.
		ApplyConversationEffect("clean", spirit);
		_activeLookAt = _lookAt;
		_isBubbleHidden = false;
	}

	public void ApplyConversationEffect(string id, SpiritType spirit)
	{
		for (int i = 0; i < conversationEffects.Count; i++)
		{
			ConversationEffect conversationEffect = conversationEffects[i];
			if (id != conversationEffect.id)
			{
				continue;
			}
			// Records this conversation as played unless it is ALWAYS.
			if (conversationEffect.rememberOccurance && this.occurance != ConversationOccurance.ALWAYS)
			{
				SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(this);
			}
			if (conversationEffect.addGameFlag != GameFlag.NONE)
			{
				GameFlagManager.GetInstance().AddFlag(conversationEffect.addGameFlag, conversationEffect.isTempFlag);
			}
			if (conversationEffect.removeGameFlag != GameFlag.NONE)
			{
				GameFlagManager.GetInstance().RemoveFlag(conversationEffect.removeGameFlag);
			}
			// Status flags need both a flag and a spirit set; either NONE skips the change.
			if (conversationEffect.addStatusFlag.flag != StatusFlag.NONE && conversationEffect.addStatusFlag.spirit != SpiritType.NONE)
			{
				SpiritsStateManager.GetInstance().AddFlag(conversationEffect.addStatusFlag.spirit, conversationEffect.addStatusFlag.flag);
			}
			if (conversationEffect.removeStatusFlag.flag != StatusFlag.NONE && conversationEffect.removeStatusFlag.spirit != SpiritType.NONE)
			{
				SpiritsStateManager.GetInstance().RemoveFlag(conversationEffect.removeStatusFlag.spirit, conversationEffect.removeStatusFlag.flag);
			}
			if (conversationEffect.fireEvent != GameEventType.NONE)
			{
				GameUtil.EventManager.FireEvent(conversationEffect.fireEvent, new GenericGameEventParams(conversationEffect.eventInfo));
			}
			for (int j = 0; j < conversationEffect.items.Count; j++)
			{
				GameUtil.MainInventory.AddItem(conversationEffect.items[j]);
				GameUtil.ActivityLog.SendItemCollectMessage(conversationEffect.items[j].Item, conversationEffect.items[j].Quantity);
			}
			for (int k = 0; k < conversationEffect.knowledgeChanges.Count; k++)
			{
				conversationEffect.knowledgeChanges[k].Apply();
			}
			for (int l = 0; l < conversationEffect.addDestinationVisbilities.Count; l++)
			{
				GameUtil.NavSystem.AddDestinationVisibility(conversationEffect.addDestinationVisbilities[l]);
			}
			// No mood change happens when the passed spirit is INVALID, even with
			// applyMoodToOtherSpiritThanCurrent set.
			if (spirit != SpiritType.INVALID && conversationEffect.moodChange != null)
			{
				if (conversationEffect.applyMoodToOtherSpiritThanCurrent)
				{
					SpiritsStateManager.GetInstance().ChangeMoodBuff(conversationEffect.spiritType, conversationEffect.moodChange.moodBuff, conversationEffect.moodChange.changeType);
				}
				else
				{
					SpiritsStateManager.GetInstance().ChangeMoodBuff(spirit, conversationEffect.moodChange.moodBuff, conversationEffect.moodChange.changeType);
				}
			}
			if (conversationEffect.glims != 0)
			{
				GameUtil.CurrencyManager.currency += conversationEffect.glims;
				// The activity log message is sent only when glims is below zero.
				if (conversationEffect.glims < 0)
				{
					GameUtil.ActivityLog.SendGlimCollectMessage(conversationEffect.glims);
				}
			}
			for (int m = 0; m < conversationEffect.rememberOtherConversationsOccurance.Count; m++)
			{
				SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(conversationEffect.rememberOtherConversationsOccurance[m]);
			}
			if (conversationEffect.addConversationTimer)
			{
				GameUtil.EventManager.FireEvent(GameEventType.START_CONVERSATION_DELAY, new ConversationDelayEventParams(this, conversationEffect.timeToWait, conversationEffect.autoProgressAfterWait));
			}
			if (conversationEffect.blockEvent != GameEventType.NONE)
			{
				GameUtil.EventManager.FireEvent(GameEventType.START_CONVERSATION_EVENT_BLOCK, new ConversationEventBlockParam(this, conversationEffect.blockEvent, conversationEffect.blockEventInfo, conversationEffect.autoProgressWhenUnblocked));
			}
			
			// The matching stacks are removed from the source whether or not a target inventory
			// was found; they are logged only when the target is the main inventory.
			if (conversationEffect.transferItemFromInventory != SpiritType.NONE)
			{
				Inventory sourceInventory = GameUtil.GetInventoryBySpiritType(conversationEffect.transferItemFromInventory);
				Inventory targetInventory = GameUtil.GetInventoryBySpiritType(conversationEffect.transferItemToInventory);
				if (sourceInventory != null)
				{
					List<ItemStack> filteredItems = sourceInventory.GetFilteredItems(conversationEffect.transferFilter);
					if (targetInventory != null)
					{
						targetInventory.AddItems(filteredItems);
						if (targetInventory == GameUtil.MainInventory)
						{
							foreach (ItemStack item in filteredItems)
							{
								GameUtil.ActivityLog.SendItemCollectMessage(item.Item, item.Quantity);
							}
						}
					}
					foreach (ItemStack item in filteredItems)
					{
						sourceInventory.RemoveStack(item);
					}
				}
			}
			// Effects in the same group run in order, so the last one that changes the look-at
			// wins.
			if (!_doNotChangeLookAtIfUndefined || conversationEffect._changeLookAt != CharacterLookAt.UNDEFINED)
			{
				_activeLookAt = conversationEffect._changeLookAt;
			}
			// Any other state change leaves the bubble visibility as it was.
			if (conversationEffect.bubbleStateChange == BubbleStateChange.SHOW)
			{
				_isBubbleHidden = false;
			}
			else if (conversationEffect.bubbleStateChange == BubbleStateChange.HIDE)
			{
				_isBubbleHidden = true;
			}
		}
	}

	/// <summary>
	/// Returns the effect ids that are neither flow ids nor answer effects, e.g. ids end, clean,
	/// yes and gift with a "yes" answer effect give just gift.
	/// </summary>
	public HashSet<string> GetAllNonFlowEventIds()
	{
		HashSet<string> eventIds = new HashSet<string>();
		foreach (ConversationEffect conversationEffect in conversationEffects)
		{
			if (!eventIds.Contains(conversationEffect.id))
			{
				eventIds.Add(conversationEffect.id);
			}
		}
		eventIds.Remove("begin");
		eventIds.Remove("end");
		eventIds.Remove("clean");
		if (!string.IsNullOrEmpty(_yesAnswer.effectId))
		{
			eventIds.Remove(_yesAnswer.effectId);
		}
		if (!string.IsNullOrEmpty(_noAnswer.effectId))
		{
			eventIds.Remove(_noAnswer.effectId);
		}
		return eventIds;
	}

	/// <summary>
	/// Without _chainConsiderOccurance any non-null conversation qualifies; with it the
	/// conversation must also pass CanOccur.
	/// </summary>
	private bool ChainConversationCanOccur(Conversation conversation)
	{
		if (!_chainConsiderOccurance)
		{
			return conversation != null;
		}
		if (conversation != null && conversation.CanOccur())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// In order mode the first conditional entry that qualifies and whose condition holds wins,
	/// then _chainConversation, else null.
	/// </summary>
	public Conversation GetBestChainConversation()
	{
		if (!_randomizeChain)
		{
			for (int i = 0; i < _conditionalChainConversations.Count; i++)
			{
				if (ChainConversationCanOccur(_conditionalChainConversations[i].conversation) && _conditionalChainConversations[i].condition.Evaluate())
				{
					return _conditionalChainConversations[i].conversation;
				}
			}
			if (!ChainConversationCanOccur(_chainConversation))
			{
				return null;
			}
			return _chainConversation;
		}
		// In random mode the plain chain conversation and every qualifying conditional one are
		// candidates with equal odds, e.g. three candidates give index 0, 1 or 2.
		List<Conversation> candidates = new List<Conversation>();
		if (ChainConversationCanOccur(_chainConversation))
		{
			candidates.Add(_chainConversation);
		}
		for (int j = 0; j < _conditionalChainConversations.Count; j++)
		{
			if (ChainConversationCanOccur(_conditionalChainConversations[j].conversation) && _conditionalChainConversations[j].condition.Evaluate())
			{
				candidates.Add(_conditionalChainConversations[j].conversation);
			}
		}
		if (candidates.Count > 0)
		{
			return candidates[Random.Range(0, candidates.Count)];
		}
		return null;
	}

	/// <summary>
	/// Passes when this is not a question or the answer has no conversation; otherwise the answer's
	/// conversation must have MANUAL occurrence.
	/// </summary>
	private bool ValidateQuestion(QuestionAnswer questionAnswer)
	{
		if (!_isQuestion)
		{
			return true;
		}
		if (questionAnswer.conversation == null)
		{
			return true;
		}
		if (questionAnswer.conversation.occurance != ConversationOccurance.MANUAL)
		{
			return false;
		}
		return true;
	}
}
