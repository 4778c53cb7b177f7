/*
 * Shows short speech-bubble comments near this object, started either by game events matched
 * against the configured trigger list or by characters entering a trigger circle around it. Both
 * paths start the one CreateComment coroutine and share _commentCoroutine as a busy flag, so only
 * one comment can run at a time. While a comment runs, the conversation manager's independent
 * bubble polls GetConversationText and ShouldStop, and the bubble closes once the coroutine clears
 * _activeText. The circle's radius follows the conversation manager's current next conversation
 * each time that conversation changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CommentTriggerDefine
{
	public GameEventType gameEvent;

	/// <summary>
	/// Compared with the distance between the player object and this transform; triggers farther
	/// away are skipped.
	/// </summary>
	public float _maximumDistanceFromStella = 500f;

	/// <summary>
	/// When non-empty, the event must carry GenericGameEventParams whose info equals this text; it
	/// is then checked instead of _craftedItemFilter.
	/// </summary>
	public string _requiredInfo = string.Empty;

	public float _duration = 5f;

	public bool _useManualConversation;

	public Conversation _manualConversation;

	public string _conversationQuery;

	/// <summary>
	/// Upper bound of a random wait before showing; e.g. 2 with Random.value 0.25 waits 0.5
	/// seconds.
	/// </summary>
	public float _randomDelay;

	public BaseItemFilter _craftedItemFilter;

	/// <summary>
	/// When null, _defaultCommentBubble is used.
	/// </summary>
	public ConversationBubble _overrideCommentBubble;
}

public class CommentManager : MonoBehaviour, IIndependentBubbleController
{
	public ConversationManager _conversationManager;

	[UnityEngine.Serialization.FormerlySerializedAs("_overrideDefaultConversationBubble")]
	public ConversationBubble _defaultCommentBubble;

	public List<CommentTriggerDefine> _commentTriggers = new List<CommentTriggerDefine>();

	private Coroutine _commentCoroutine;

	private CircleCollider2D _autoCommentCollider;

	/// <summary>
	/// Text read by the bubble; an empty string tells the bubble to stop.
	/// </summary>
	private string _activeText;

	private Conversation _activeSourceConversation;

	/// <summary>
	/// Set on every shown comment, from either path, and used by the auto-comment cooldown.
	/// </summary>
	private string _lastAutoCommentText = "";
	/// <summary>
	/// Starting far in the past makes the first auto comment always pass the cooldown, since
	/// Time.time + 1000 is over 60.
	/// </summary>
	private float _lastAutoCommentTime = -1000f;

	private const float AUTO_COMMENT_DISTANCE = 10f;

	private const float AUTO_COMMENT_DURATION = 5f;
	private const float SAME_COMMENT_COOLDOWN = 60f; // 1 minute in seconds

	private HashSet<GameEventType> _subscribedEvents = new HashSet<GameEventType>();

	private void Awake()
	{
		// Setting the layer below moves this whole GameObject onto that layer, not only the
		// collider.
		_autoCommentCollider = gameObject.AddComponent<CircleCollider2D>();
		_autoCommentCollider.radius = AUTO_COMMENT_DISTANCE;
		_autoCommentCollider.gameObject.layer = (int)LayerType.COLLIDE_CHARACTERS_ONLY;
		_autoCommentCollider.isTrigger = true;
	}

	public void OnEnable()
	{
		RegisterEvents();
		
		_conversationManager.NextConversationChanged += OnNextConversationChanged;
	}

	public void OnDisable()
	{
		UnregisterEvents();
		// Stopping coroutines skips the coroutine's own reset, so _commentCoroutine is cleared
		// here by hand.
		base.StopAllCoroutines();
		_conversationManager.NextConversationChanged -= OnNextConversationChanged;

		_commentCoroutine = null;
	}

	/// <summary>
	/// Resubscribes after the trigger list changes; does nothing outside play mode.
	/// </summary>
	private void RefreshEvents()
	{
		if (Application.isPlaying)
		{
			UnregisterEvents();
			RegisterEvents();
		}
	}

	/// <summary>
	/// Subscribes once per distinct event type; EventTriggerComment then scans every trigger for
	/// that type.
	/// </summary>
	private void RegisterEvents() {
		for (int i = 0; i < _commentTriggers.Count; i++) {
			if (!_subscribedEvents.Contains(_commentTriggers[i].gameEvent)) {

				GameUtil.EventManager.SubscribeToEvent(_commentTriggers[i].gameEvent, EventTriggerComment);
				_subscribedEvents.Add(_commentTriggers[i].gameEvent);
			}
		}
	}

	private void UnregisterEvents()
	{
		foreach (GameEventType ev in _subscribedEvents) {
			GameUtil.EventManager.UnsubscribeToEvent(ev, EventTriggerComment);
		}
		
		_subscribedEvents.Clear();
	}

	private void OnDestroy()
	{
		// The event manager may already be destroyed during teardown.
		if ((bool)GameUtil.EventManager)
		{
			UnregisterEvents();
		}
	}

	private void OnNextConversationChanged()
	{
		if ((bool)_conversationManager.currentNextConversation && _conversationManager.currentNextConversation._commentType != CommentType.NONE)
		{
			// An override of zero or less falls back to 10; a null conversation or
			// CommentType.NONE leaves the radius unchanged.
			_autoCommentCollider.radius = ((!(_conversationManager.currentNextConversation._commentRadiusOverride <= 0f)) ? _conversationManager.currentNextConversation._commentRadiusOverride : AUTO_COMMENT_DISTANCE);
		}
	}

	private void EventTriggerComment(GameEventType gameEventType, IGameEventParams param)
	{
		if (_commentCoroutine != null)
		{
			return;
		}
		for (int i = 0; i < _commentTriggers.Count; i++)
		{
			CommentTriggerDefine commentTriggerDefine = _commentTriggers[i];
			// Triggers are tried in list order and the first one that passes its requirements
			// decides the comment.
			if (commentTriggerDefine.gameEvent != gameEventType || base.transform == null || Vector2.Distance(GameUtil.PlayerObject.transform.position, base.transform.position) > commentTriggerDefine._maximumDistanceFromStella)
			{
				continue;
			}
			bool requirementsMet = true;
			if (commentTriggerDefine._requiredInfo != string.Empty)
			{
				if (!(param is GenericGameEventParams) || (param as GenericGameEventParams).info != commentTriggerDefine._requiredInfo)
				{
					requirementsMet = false;
				}
			}
			else if (commentTriggerDefine._craftedItemFilter != null)
			{
				// Every crafted item must pass the filter, each checked as a stack of one.
				List<ItemData> items = (param as CraftItemsGameEventParams).items;
				foreach (ItemData item in items)
				{
					if (!commentTriggerDefine._craftedItemFilter.Pass(new ItemStack(item, 1)))
					{
						requirementsMet = false;
						break;
					}
				}
			}
			if (requirementsMet)
			{
				Conversation conversation = (commentTriggerDefine._useManualConversation ? commentTriggerDefine._manualConversation : _conversationManager.QuerySpecificConversation(commentTriggerDefine._conversationQuery));
				if (conversation == null || conversation.dialogueLines.Count <= 0)
				{
					// A missing or empty conversation ends the search instead of trying later
					// triggers.
					break;
				}
				// Event comments pass the conversation as the one to end after the duration, with
				// no source conversation, so GetSourceConversation returns null meanwhile.
				_commentCoroutine = StartCoroutine(CreateComment(null, conversation.dialogueLines[0], conversation, commentTriggerDefine._duration, commentTriggerDefine._overrideCommentBubble, commentTriggerDefine._randomDelay * Random.value));
				break;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (_commentCoroutine != null)
		{
			return;
		}
		Conversation currentNextConversation = _conversationManager.currentNextConversation;
		bool shouldComment = false;
		if (currentNextConversation == null)
		{
			return;
		}
		if (currentNextConversation._commentType == CommentType.ON_ANYONE_CLOSE)
		{
			shouldComment = true;
		}
		else if (currentNextConversation._commentType != CommentType.NONE)
		{
			Character character = other.transform.GetComponentInParent<Character>();
			if (currentNextConversation._commentType == CommentType.ON_MAIN_PLAYER_CLOSE)
			{
				// When the conversation only comments while the spirit is still, the velocity must
				// be exactly zero, or there must be no behaviour manager.
				if (character != null && character._characterType == CharacterType.Player && (!currentNextConversation._onlyCommentWhenSpiritNotMoving || (currentNextConversation._onlyCommentWhenSpiritNotMoving && (_conversationManager._behaviourManager == null || _conversationManager._behaviourManager.physicsManager.currentVelocity == Vector2.zero))))
				{
					shouldComment = true;
				}
			}
			else if (currentNextConversation._commentType == CommentType.ON_NPC_CLOSE)
			{
				if (character != null && character._characterType == CharacterType.NPC)
				{
					shouldComment = true;
				}
			}
			else if (currentNextConversation._commentType == CommentType.ON_ANY_PLAYER_CLOSE && character != null && (character._characterType == CharacterType.Player || character._characterType == CharacterType.AdditionalPlayer) && (!currentNextConversation._onlyCommentWhenSpiritNotMoving || (currentNextConversation._onlyCommentWhenSpiritNotMoving && (_conversationManager._behaviourManager == null || _conversationManager._behaviourManager.physicsManager.currentVelocity == Vector2.zero))))
			{
				shouldComment = true;
			}
		}
		
		if (currentNextConversation != null && shouldComment) {
            // The same text may repeat only after 60 seconds; e.g. last shown at 70, it is blocked
            // at 100 and allowed at 131, while different text shows at once.
            if ((string)currentNextConversation._commentText != _lastAutoCommentText || Time.time - _lastAutoCommentTime > SAME_COMMENT_COOLDOWN) {
                // A duration override of zero or less uses the 5-second default.
                _commentCoroutine = StartCoroutine(CreateComment(currentNextConversation, (string)currentNextConversation._commentText, null, (currentNextConversation._commentDurationOverride <= 0f) ? AUTO_COMMENT_DURATION : currentNextConversation._commentDurationOverride, currentNextConversation._commentBubbleOverride));
            }
		}
	}

	/// <summary>
	/// Drops everything up to and including the first closing brace, e.g. "{smile}Hello" becomes
	/// "Hello"; text without one is returned unchanged.
	/// </summary>
	private string RemoveExpression(string comment)
	{
		if (comment.Contains("}"))
		{
			comment = comment.Remove(0, comment.IndexOf("}") + 1);
		}
		return comment;
	}

	private IEnumerator CreateComment(Conversation sourceConversation, string comment, Conversation conversationToEnd, float duration, ConversationBubble overrideConversationBubble, float delay = 0f)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		_activeText = RemoveExpression(comment);
		_activeSourceConversation = sourceConversation;
		// If no bubble is created the comment is skipped, but the state below is still reset so
		// later comments can start.
		if ((bool)_conversationManager && _conversationManager.CreateIndependentBubble(this, (overrideConversationBubble != null) ? overrideConversationBubble : _defaultCommentBubble))
		{
			// Stores the unstripped text, which is what OnTriggerEnter2D compares against.
			_lastAutoCommentText = comment;
			_lastAutoCommentTime = Time.time;
			// Only auto comments have no conversation to end; those flagged for cooldown are saved
			// as played.
			if (conversationToEnd == null && sourceConversation._commentTriggerCooldown)
			{
				SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(sourceConversation);
			}
			yield return new WaitForSeconds(duration);
			if (conversationToEnd != null)
			{
				conversationToEnd.EndConversation(_conversationManager.GetSpiritType(), isInterrupted: false);
			}
		}
		// Clearing the text makes ShouldStop true, which closes the bubble.
		_activeText = string.Empty;
		_commentCoroutine = null;
		_activeSourceConversation = null;
	}

	public string GetConversationText()
	{
		return _activeText;
	}

	public bool ShouldStop()
	{
		return _activeText == string.Empty;
	}

	public Conversation GetSourceConversation()
	{
		return _activeSourceConversation;
	}
}
