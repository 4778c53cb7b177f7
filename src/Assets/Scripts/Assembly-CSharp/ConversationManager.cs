/*
 * Runs one character's spoken conversations. It keeps a cached "next conversation" to offer, and
 * when another character talks to it, it opens a speech bubble, reveals each dialogue line one
 * character at a time, and steps through lines on input until the conversation chains, asks a
 * question or ends. TalkTo starts TalkToInternal, which hooks the listener's animator and answer
 * display, sets behaviour flags, disables the NPC controller and builds the bubble. ManagedUpdate
 * then advances _index, ChangeTextIndex strips and applies each line's effect, animation and sound
 * markup, and ScrollText reveals the rest. Delay and event-block game events pause progress
 * through IsBlocked. EndConversation undoes the setup and recomputes the next conversation, while
 * independent bubbles show one-off text only while no conversation or attention behaviour flag is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.Serialization;
using tk2dRuntime.TileMap;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConversationManager : MonoBehaviour, ITimeSlicedClass
{
	/// <summary>
	/// Per-character shake state for ShakeText: angleRange and speed are rolled once per coroutine,
	/// and angle is recomputed from them on every tick.
	/// </summary>
	private struct VertexAnim
	{
		public float angleRange;

		public float angle;

		public float speed;
	}

	/// <summary>
	/// When set, GetSpiritType reports this manager's type, and conversation queries go through it
	/// instead of the conversation database or _importantConversationQuery.
	/// </summary>
	[Tooltip("If not null, will add spirit prefix and mood to the action")]
	public SpiritManager _spiritManager;

	/// <summary>
	/// Default anchor for new speech bubbles; CreateSpeechBubble also reparents the bubble's
	/// talker-position transform to the chosen anchor.
	/// </summary>
	public Transform _bubblePosition;

	/// <summary>
	/// Used as the anchor instead of _bubblePosition only when it is assigned and the speaker is
	/// not facing right.
	/// </summary>
	public Transform _flippedBubblePosition;

	public ConversationBubble _conversationBubbleTemplate;

	public BehaviourManager _behaviourManager;

	public string _defaultCallAnimation = "Default";

	public float _zPosition = -7f;

	public AudioManager _audioManager;

	public string _overrideDefaultSound;

	public string _overrideDefaultBleeb;

	/// <summary>
	/// Bubble currently on screen, whether for a conversation or an independent bubble;
	/// CreateIndependentBubble refuses to start while this is non-null.
	/// </summary>
	private ConversationBubble _activeBubble;

	/// <summary>
	/// Kept true while TalkToInternal waits for the _bubbleDelayEvent animation event;
	/// CheckForSPawnBubbleAnimationEventCallback clears it.
	/// </summary>
	private bool _isWaitingForAnimationEvent;

	/// <summary>
	/// Effect ids of the active conversation that no line's [..] markup has applied yet;
	/// FinalizeConversation applies the leftovers when the conversation is left without
	/// interruption.
	/// </summary>
	private HashSet<string> _unplayedNonFlowEffectIds = new HashSet<string>();

	private Conversation _activeConversation;

	/// <summary>
	/// Every conversation entered during the current talk session, including chained and answer
	/// conversations, so EndConversation can call EndConversation on each one.
	/// </summary>
	private List<Conversation> _playedConversations = new List<Conversation>();

	/// <summary>
	/// Index of the dialogue line being shown; reaching dialogueLines.Count marks the conversation
	/// as finished for CheckEndOfConversation.
	/// </summary>
	private int _index;

	private BaseController _controller;

	private NPCController _cylevoController;

	/// <summary>
	/// Set at the start of a talk session so the first ManagedUpdate after initialization cannot
	/// advance a line, for example on the same interact press that opened the conversation.
	/// </summary>
	private bool _isFirstFrame;

	private string _conversationAnimOverride = "";

	private string _listenerAnimOverride = "";

	/// <summary>
	/// Set when interact is pressed while a line is still scrolling; ScrollText reads it before
	/// each character, so the rest of the line switches to the fast speed.
	/// </summary>
	private bool _speedUpScrolling;

	private Character _interactingCharacter;

	private bool _isInitializing;

	private Coroutine _scrollCoroutine;

	private Coroutine _independentBubbleCoroutine;

	private IIndependentBubbleController _activeIndependentBubbleController;

	/// <summary>
	/// Enabled state the NPC controller had before the conversation disabled it; EndConversation
	/// restores it.
	/// </summary>
	private bool _cachedNPCController = true;

	/// <summary>
	/// When non-empty, TalkToInternal waits for an animation event with this name on the behaviour
	/// manager's animator before creating the bubble.
	/// </summary>
	public string _bubbleDelayEvent = string.Empty;

	[StringConversationQuery]
	public string _importantConversationQuery = "";

	/// <summary>
	/// Cached result of the "Talk" or important-conversation query. It is refreshed in Awake, on
	/// each time slice and after every conversation, and it is passed back into those queries.
	/// </summary>
	private Conversation _nextConversation;

	/// <summary>
	/// Start sets this to a random point up to NEXT_CONVERSATION_UPDATE_TIME seconds in the past;
	/// UpdateNextConversation stamps it with the current time.
	/// </summary>
	private float _lastNextConversationUpdateTime;

	/// <summary>
	/// Handles of the ShakeText coroutines started for the current line; StopTextShake stops them
	/// all and empties the list.
	/// </summary>
	private List<Coroutine> _shakeCoroutines = new List<Coroutine>();

	private const float NEXT_CONVERSATION_UPDATE_TIME = 1f;

	/// <summary>
	/// Invoked by UpdateNextConversation only when the freshly queried conversation differs from
	/// _nextConversation.
	/// </summary>
	public ActionDelegate<Action> NextConversationChanged = new ActionDelegate<Action>();

	/// <summary>
	/// Time spent on the last line of a question conversation; after 0.8 seconds ManagedUpdate
	/// pushes _index past the end so the answer display opens.
	/// </summary>
	private float _autoQuestionTimer;

	/// <summary>
	/// Listener clip names used by the expression-to-idle logic in ChangeTextIndex,
	/// InteractionCharacterAnimationCompleted and EndConversation.
	/// </summary>
	private const string STELLA_IDLE_PASSIVE = "Idle_Passive";

	private const string STELLA_IDLE_NEUTRAL = "Idle_Passive_Neutral";

	private const string STELLA_EXPRESSION_IDLE_NEUTRAL = "Expression_Idle_Neutral";

	/// <summary>
	/// Zero means no default sound has played yet, so the first one skips the time cooldown check
	/// in ChangeTextIndex.
	/// </summary>
	private float _lastTimePlayedDefaultSound;

	/// <summary>
	/// Timer fields filled by StartConversationTimer; IsBlocked reports a block while the elapsed
	/// time is below _conversationDelay, and ManagedUpdate clears _timerStarted once it has passed.
	/// </summary>
	private bool _timerStarted;

	private float _timeConversationDelayStarted;

	private float _conversationDelay;

	/// <summary>
	/// Set when the listener starts an Expression_ clip that is not a to_Idle transition; it gates
	/// whether a _to_Idle transition is played on the next change and at the end.
	/// </summary>
	private bool _playedExpressionAnimation;

	private bool _useIdleNeutral;

	private bool _playNeutralExpression;

	/// <summary>
	/// Set by ScrollText once every character is revealed; ManagedUpdate shows the continue dots
	/// only while this is true and nothing blocks.
	/// </summary>
	private bool _isWaitingForInput;

	/// <summary>
	/// While not NONE, progress is blocked until this event type arrives with a matching
	/// _blockingEventInfo (or with any info when that field is empty).
	/// </summary>
	private GameEventType _blockingEvent;

	private string _blockingEventInfo;

	/// <summary>
	/// When true, ManagedUpdate advances as soon as scrolling finishes without waiting for input,
	/// still subject to IsBlocked. ChangeTextIndex resets it, so it covers a single line.
	/// </summary>
	private bool _autoProgress;

	/// <summary>
	/// Question whose answer display was opened; AnswerYes and AnswerNo fall back to it when
	/// _activeConversation is null.
	/// </summary>
	private Conversation _questionConversation;

	public event Action ConversationStarted;

	public event Action ConversationEnded;

	private void Reset()
	{
		// Editor reset: collects the sibling managers from under the nearest parent Rigidbody2D.
		Rigidbody2D parentBody = GetComponentInParent<Rigidbody2D>();
		if ((bool)parentBody)
		{
			_behaviourManager = parentBody.GetComponentInChildren<BehaviourManager>();
			_spiritManager = parentBody.GetComponentInChildren<SpiritManager>();
			_audioManager = parentBody.GetComponentInChildren<AudioManager>();
		}
		_cylevoController = _behaviourManager._controller as NPCController;
	}

	private void OnValidate()
	{
		// Fills in the spirit manager only while it is unassigned, so a value set by hand in the
		// inspector is kept.
		if (_spiritManager == null)
		{
			Rigidbody2D parentBody = GetComponentInParent<Rigidbody2D>();
			if ((bool)parentBody)
			{
				SpiritManager spiritManager = parentBody.GetComponentInChildren<SpiritManager>();
				if (spiritManager != _spiritManager)
				{
					_spiritManager = spiritManager;
				}
			}
		}
	}

	private void Awake()
	{
		// Computes the next conversation early, so wantsToTalk, hasImportantConversation and
		// similar properties are valid before the first time slice runs.
		UpdateNextConversation();
	}

	private void Start()
	{
		// Puts this instance's last-update stamp at a random offset of up to one second.
		_lastNextConversationUpdateTime = Time.time - UnityEngine.Random.value * NEXT_CONVERSATION_UPDATE_TIME;
	}

	private void OnEnable()
	{
		// Registration and event subscriptions are mirrored exactly in OnDisable, so toggling the
		// component never leaves handlers attached twice.
		GameUtil.UpdateManager.RegisterConversationManager(this);
		GameUtil.TimeSliceManager.AddTimeSlicedClass(this);
		GameUtil.EventManager.SubscribeToEvent(GameEventType.START_CONVERSATION_DELAY, StartConversationTimer);
		GameUtil.EventManager.SubscribeToEvent(GameEventType.START_CONVERSATION_EVENT_BLOCK, StartConversationBlock);
	}

	private void OnDisable()
	{
		GameUtil.UpdateManager.UnregisterConversationManager(this);
		GameUtil.TimeSliceManager.RemoveTimeSlicedClass(this);
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.START_CONVERSATION_DELAY, StartConversationTimer);
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.START_CONVERSATION_EVENT_BLOCK, StartConversationBlock);
	}

	public void ExecuteTimeSlice()
	{
		// Called by the time-slice manager after OnEnable registers this instance; it keeps
		// _nextConversation current between conversations.
		UpdateNextConversation();
	}

	public void ManagedUpdate()
	{
		// Nothing runs until TalkToInternal has set a controller and an active conversation and
		// has finished initializing.
		if (_controller == null || _activeConversation == null || _isInitializing)
		{
			return;
		}
		// Advances on an interact press, or automatically when _autoProgress is set and the
		// current line has finished scrolling.
		if (_controller.GetActionStart(InputType.INTERACT) || (_autoProgress && _scrollCoroutine == null))
		{
			if (!_isFirstFrame && !IsBlocked())
			{
				// A line can only advance once scrolling is done and the temporary block flag is
				// off. Otherwise the press only speeds up the scroll.
				if (_scrollCoroutine == null && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BLOCK_CONVERSATION_PROGRESS))
				{
					// _index may now equal dialogueLines.Count. For example, with 3 lines, 2
					// becomes 3, no new text is shown, and CheckEndOfConversation below chains or
					// ends the conversation.
					_index++;
					if (_index < _activeConversation.dialogueLines.Count)
					{
						_speedUpScrolling = false;
						ChangeTextIndex(_index, _activeBubble, _activeConversation);
						// Hidden-bubble conversations still parse the line (effects, sounds,
						// animations) but start no scroll.
						if (!_activeConversation.isBubbleHidden)
						{
							if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_INTRO_CONVERSATION_MODE))
							{
								_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble, GameConst.INTRO_CONVERSATION_SPEED));
							}
							else
							{
								_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble));
							}
						}
					}
				} else
				{
					_speedUpScrolling = true;
				}
			}
		}
		_isFirstFrame = false;
		// The answer display only opens once _index reaches Count, so on a question's last line
		// the index is pushed past it after 0.8 seconds without input.
		if (_activeConversation.isQuestion && _index == _activeConversation.dialogueLines.Count - 1)
		{
			_autoQuestionTimer += Time.deltaTime;
			if (_autoQuestionTimer > 0.8f)
			{
				_index++;
			}
		}
		if (_activeConversation != null && _behaviourManager != null)
		{
			// Refreshed every frame because look targets such as the player or a closest object
			// can move.
			_behaviourManager.behaviourTarget = GetConversationLookAtTarget();
		}
		// Runs after any advance this frame, so reaching the end chains, opens the question or
		// ends before the bubble is synced below.
		CheckEndOfConversation();
		if (_timerStarted && Time.time - _timeConversationDelayStarted > _conversationDelay)
		{
			_timerStarted = false;
		}
		// Continue dots are shown only when the line is fully revealed, nothing blocks and the
		// bubble is active, and they are hidden as soon as any of those stops holding.
		if (!_activeBubble.IsShowingDots())
		{
			if (_isWaitingForInput && !IsBlocked() && _activeBubble.active)
			{
				_activeBubble.ShowDots();
			}
		}
		else if (!_isWaitingForInput || IsBlocked())
		{
			_activeBubble.HideDots();
		}
		if (_activeBubble != null && (bool)_activeConversation)
		{
			// Keeps the bubble's visibility in step with the active conversation's isBubbleHidden
			// flag.
			if (_activeConversation.isBubbleHidden && _activeBubble.active)
			{
				_activeBubble.Hide();
			}
			else if (!_activeConversation.isBubbleHidden && !_activeBubble.active)
			{
				_activeBubble.Activate();
			}
		}
	}

	/// <summary>
	/// Acts only when _index equals the line count. A question opens the answer display once and
	/// waits for ResponseReceivedCallback; otherwise the best chained conversation takes over, or
	/// the conversation ends without interruption.
	/// </summary>
	private void CheckEndOfConversation()
	{
		if (_activeConversation == null)
		{
			return;
		}
		if (_index == _activeConversation.dialogueLines.Count)
		{
			if (_activeConversation.isQuestion)
			{
				// Checking visibility stops the display from being shown and refocused on every
				// frame while the player answers.
				if (!_interactingCharacter._questionAnswerDisplay.visible)
				{
					_questionConversation = _activeConversation;
					_interactingCharacter._questionAnswerDisplay.Show();
					_interactingCharacter._questionAnswerDisplay.Focus(_interactingCharacter._controller);
				}
				return;
			}
			Conversation bestChainConversation = _activeConversation.GetBestChainConversation();
			if (bestChainConversation != null)
			{
				ChangeActiveConversation(bestChainConversation);
			}
			else
			{
				EndConversation(false);
			}
		}
	}

	private void AnswerYes()
	{
		// Uses the active conversation, or the stored question when none is active. It applies the
		// yes-answer effect, then continues with the answer's conversation or ends.
		Conversation conversation = ((!(_activeConversation == null)) ? _activeConversation : _questionConversation);
		if (!(conversation == null))
		{
			conversation.ApplyConversationEffect(conversation._yesAnswer.effectId, GetSpiritType());
			if ((bool)conversation._yesAnswer.conversation)
			{
				ChangeActiveConversation(conversation._yesAnswer.conversation);
			}
			else
			{
				EndConversation(false);
			}
		}
	}

	private void AnswerNo()
	{
		// Mirror of AnswerYes for the no answer.
		Conversation conversation = ((!(_activeConversation == null)) ? _activeConversation : _questionConversation);
		if (!(conversation == null))
		{
			conversation.ApplyConversationEffect(conversation._noAnswer.effectId, GetSpiritType());
			if ((bool)conversation._noAnswer.conversation)
			{
				ChangeActiveConversation(conversation._noAnswer.conversation);
			}
			else
			{
				EndConversation(false);
			}
		}
	}

	/// <summary>
	/// Records the conversation as played. Leftover non-flow effects are applied only when
	/// applyUnplayedEffect is true, but the set is cleared in either case, so no effect leaks into
	/// the next conversation.
	/// </summary>
	private void FinalizeConversation(Conversation conversation, bool applyUnplayedEffect)
	{
		if (conversation != null)
		{
			_playedConversations.Add(conversation);
			if (applyUnplayedEffect)
			{
				foreach (string unplayedNonFlowEffectId in _unplayedNonFlowEffectIds)
				{
					conversation.ApplyConversationEffect(unplayedNonFlowEffectId, GetSpiritType());
				}
			}
			_unplayedNonFlowEffectIds.Clear();
		}
	}

	/// <summary>
	/// Finalizes the current conversation with its leftover effects, switches to the new one,
	/// applies its "begin" effect and starts scrolling its first line.
	/// </summary>
	private void ChangeActiveConversation(Conversation conversation)
	{
		if (_activeConversation != null)
		{
			FinalizeConversation(_activeConversation, true);
		}
		_activeConversation = conversation;
		_unplayedNonFlowEffectIds = _activeConversation.GetAllNonFlowEventIds();
		_index = 0;
		_autoProgress = false;
		_activeConversation.ApplyConversationEffect("begin", GetSpiritType());
		ChangeTextIndex(0, _activeBubble, _activeConversation);
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_INTRO_CONVERSATION_MODE))
		{
			_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble, GameConst.INTRO_CONVERSATION_SPEED));
		}
		else
		{
			_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble));
		}
		if ((bool)_behaviourManager)
		{
			_behaviourManager.behaviourTarget = GetConversationLookAtTarget();
		}
	}

	public bool CreateIndependentBubble(IIndependentBubbleController bubbleController, ConversationBubble overrideBubbleTemplate = null, bool cancelIfNotImportantConversation = false)
	{
		// Only one independent bubble may run at a time, and never while a conversation bubble
		// exists; the return value tells the caller whether it started.
		if (_independentBubbleCoroutine == null && _activeBubble == null)
		{
			_independentBubbleCoroutine = StartCoroutine(IndependentBubbleHandler(bubbleController, overrideBubbleTemplate, cancelIfNotImportantConversation));
			return true;
		}
		return false;
	}

	public bool hasActiveIndependentBubble => _independentBubbleCoroutine != null;

	/// <summary>
	/// Waits until no conversation or attention flag is set, then shows the controller's text. It
	/// keeps the bubble until the bubble closes, is replaced, the controller asks to stop, or a
	/// conversation flag appears.
	/// </summary>
	private IEnumerator IndependentBubbleHandler(IIndependentBubbleController bubbleController, ConversationBubble overrideBubbleTemplate = null, bool cancelIfNotImportantConversation = false)
	{
		while (ShouldStopIndependentConversation())
		{
			yield return null;
		}
		// With cancelIfNotImportantConversation, the bubble is shown only if its source
		// conversation is still the current important one after the wait.
		if (!cancelIfNotImportantConversation || currentImportantConversation == bubbleController.GetSourceConversation())
		{
			_activeIndependentBubbleController = bubbleController;
			string conversationText = bubbleController.GetConversationText();
			bool isFacingRight = _behaviourManager == null || _behaviourManager._character.isFacingRight;
			ConversationBubble bubble = CreateSpeechBubble(isFacingRight, overrideBubbleTemplate);
			_activeBubble = bubble;
			bubble.Activate();
			bubble._text.text = conversationText;
			_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble, GameConst.INDEPENDENT_CONVERSATION_SPEED));
			while (bubble != null && bubble.active && _activeBubble == bubble && !bubbleController.ShouldStop() && !ShouldStopIndependentConversation())
			{
				yield return null;
			}
			// Closes the bubble only if something else has not already done so, and stops its
			// scroll coroutine with it.
			if (bubble != null && bubble.active)
			{
				bubble.Deactivate();
				if (_scrollCoroutine != null)
				{
					StopCoroutine(_scrollCoroutine);
				}
			}
		}
		// Clearing the handle makes hasActiveIndependentBubble false and lets
		// CreateIndependentBubble start a new one.
		_independentBubbleCoroutine = null;
		_activeIndependentBubbleController = null;
	}

	/// <summary>
	/// Without a behaviour manager this never stops an independent bubble.
	/// </summary>
	private bool ShouldStopIndependentConversation()
	{
		if (_behaviourManager == null)
		{
			return false;
		}
		return _behaviourManager.HasBehaviourFlags(BehaviourFlag.PAY_ATTENTION) || _behaviourManager.HasBehaviourFlags(BehaviourFlag.CONVERSATION) || _behaviourManager.HasBehaviourFlags(BehaviourFlag.CONVERSATION_CAT);
	}

	/// <summary>
	/// Builds a new bubble from the override template or the default one, closing any bubble
	/// already active first.
	/// </summary>
	private ConversationBubble CreateSpeechBubble(bool isFacingRight, ConversationBubble overrideBubbleTemplate = null)
	{
		ConversationBubble template = ((!(overrideBubbleTemplate == null)) ? overrideBubbleTemplate : _conversationBubbleTemplate);
		if (_activeBubble != null)
		{
			_activeBubble.Deactivate();
		}
		// Anchors at y 800 or higher spawn 1000 units lower. For example, an anchor at y 850
		// places the bubble at y -150.
		float yOffset = ((_bubblePosition.position.y < 800f) ? 0f : (-1000f));
		Transform anchor = _bubblePosition;
		if (_flippedBubblePosition != null && !isFacingRight)
		{
			anchor = _flippedBubblePosition;
		}
		ConversationBubble bubble = UnityEngine.Object.Instantiate(template, new Vector3(anchor.position.x, anchor.position.y + yOffset, _zPosition), Quaternion.identity);
		// Keeps the bubble in this object's scene rather than whichever scene is active.
		SceneManager.MoveGameObjectToScene(bubble.gameObject, base.gameObject.scene);
		Transform talkerPositionTransform = bubble.GetTalkerPositionTransform();
		// Parenting the talker-position transform to the anchor makes that point follow the
		// speaker.
		talkerPositionTransform.SetParent(anchor);
		if (SaveManager.GetInstance().GetSaveOptions.hasSavedGameOptions)
		{
			// The saved text-bubble scale is clamped to the range 0.9 to 1.4, so a saved 2.0
			// becomes 1.4.
			bubble.ChangeBubbleScale(talkerPositionTransform, Mathf.Clamp(SaveManager.GetInstance().GetSaveOptions.textBubbleScale, 0.9f, 1.4f));
		}
		bubble._text.text = "";
		return bubble;
	}

	/// <summary>
	/// When an Expression_..to_Idle transition finishes, the listener moves to passive idle. In
	/// neutral mode it moves to the neutral idle, or to the neutral expression idle when
	/// ChangeTextIndex asked for it.
	/// </summary>
	public void InteractionCharacterAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		tk2dSpriteAnimationClip nextClip = null;
		if (clip.name.StartsWith("Expression_") && clip.name.EndsWith("to_Idle"))
		{
			if (!_useIdleNeutral)
			{
				_listenerAnimOverride = STELLA_IDLE_PASSIVE;
			}
			else if (_useIdleNeutral)
			{
				if (_playNeutralExpression)
				{
					_listenerAnimOverride = STELLA_EXPRESSION_IDLE_NEUTRAL;
				}
				else
				{
					_listenerAnimOverride = STELLA_IDLE_NEUTRAL;
				}
			}
			nextClip = _interactingCharacter._animator.GetClipByName(_listenerAnimOverride);
		}
		if (nextClip != null)
		{
			_interactingCharacter._animator.Play(nextClip);
		}
	}

	/// <summary>
	/// Records that a real expression (not a to_Idle transition) has started, which ChangeTextIndex
	/// and EndConversation need before adding a _to_Idle transition.
	/// </summary>
	public void InteractionCharacterAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name.StartsWith("Expression_") && !clip.name.EndsWith("to_Idle"))
		{
			_playedExpressionAnimation = true;
		}
	}

	/// <summary>
	/// Sets up a talk session. _isInitializing keeps ManagedUpdate idle until the bubble is ready
	/// and the first line is scrolling, even across the yields below.
	/// </summary>
	private IEnumerator TalkToInternal(Character interactingCharacter, Conversation conversation)
	{
		_isInitializing = true;
		_playedConversations.Clear();
		_activeConversation = conversation;
		_unplayedNonFlowEffectIds = _activeConversation.GetAllNonFlowEventIds();
		_controller = interactingCharacter._controller;
		_interactingCharacter = interactingCharacter;
		// Animator hooks are removed in EndConversation; a second TalkTo without ending would
		// attach them twice.
		_interactingCharacter._animator.AnimationCompleted += InteractionCharacterAnimationCompleted;
		_interactingCharacter._animator.NewAnimationStarted += InteractionCharacterAnimationStarted;
		_isFirstFrame = true;
		_conversationAnimOverride = "";
		_autoQuestionTimer = 0f;
		_autoProgress = false;
		_activeConversation.ApplyConversationEffect("begin", GetSpiritType());
		if (_spiritManager != null && _spiritManager.data != null)
		{
			// Saves every spirit "occurs on any conversation" entry that can currently occur as
			// played.
			List<Conversation> markOccuranceOnAnyConversation = _spiritManager.data.general._markOccuranceOnAnyConversation;
			foreach (Conversation item in markOccuranceOnAnyConversation)
			{
				if (item.CanOccur())
				{
					SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(item);
				}
			}
		}
		if ((bool)_interactingCharacter._questionAnswerDisplay)
		{
			_interactingCharacter._questionAnswerDisplay.ResponseReceived += ResponseReceivedCallback;
		}
		Vector2 toLocation = Vector2.zero;
		if ((bool)_behaviourManager)
		{
			// The flag depends on who is talking, and both flags make
			// ShouldStopIndependentConversation cut off independent bubbles.
			if (interactingCharacter._characterType == CharacterType.Cylevo)
			{
				_behaviourManager.AddBehaviourFlag(BehaviourFlag.CONVERSATION);
			}
			else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
			{
				_behaviourManager.AddBehaviourFlag(BehaviourFlag.CONVERSATION_CAT);
			}
			if (!_cylevoController)
			{
				_cylevoController = _behaviourManager._controller as NPCController;
			}
			// The NPC controller is disabled for the conversation, and its earlier enabled state
			// is kept for EndConversation.
			if ((bool)_cylevoController)
			{
				_cachedNPCController = _cylevoController.enabled;
				_cylevoController.enabled = false;
			}
			else
			{
				_cachedNPCController = true;
			}
			_behaviourManager.behaviourTarget = GetConversationLookAtTarget();
			// Direction from the speaker to its look target; later it chooses which side the
			// bubble opens on.
			toLocation = _behaviourManager.behaviourTarget - (Vector2)_behaviourManager._character.transform.position;
		}
		if (!string.IsNullOrEmpty(_bubbleDelayEvent))
		{
			_behaviourManager._animator.AnimationEventTriggered += CheckForSPawnBubbleAnimationEventCallback;
			_isWaitingForAnimationEvent = true;
			// Polls once per frame until CheckForSPawnBubbleAnimationEventCallback sees the named
			// event.
			while (_isWaitingForAnimationEvent)
			{
				yield return null;
			}
			_behaviourManager._animator.AnimationEventTriggered -= CheckForSPawnBubbleAnimationEventCallback;
		}
		// The bubble and first line are built only when the interacting character has a
		// controller.
		if (_controller != null)
		{
			if (!string.IsNullOrEmpty(_activeConversation.playerAnimationOverride))
			{
				interactingCharacter._animator.Play(_activeConversation.playerAnimationOverride);
			}
			bool flipX = true;
			if (!(toLocation == Vector2.zero))
			{
				// For example, toLocation (-2, 0) has a dot product of 2 with left, so the target
				// is on the left and the bubble is created as not facing right, using the flipped
				// anchor when one exists.
				bool isTargetLeft = Vector2.Dot(toLocation, Vector2.left) > 0f;
				if ((bool)_behaviourManager && !_behaviourManager._canTurn)
				{
					// A speaker that cannot turn is turned by flipping its sprite directly.
					tk2dSpriteAnimator animator = _behaviourManager._animator;
					animator.Sprite.FlipX = isTargetLeft;
				}
				flipX = !isTargetLeft;
			}
			_activeBubble = CreateSpeechBubble(flipX);
			_activeBubble.Activate();
			_activeBubble._text.text = "";
			_activeBubble._text.ForceMeshUpdate();
			SequentiableBehaviour[] componentsInChildren = _activeBubble._activation.GetComponentsInChildren<SequentiableBehaviour>();
			// Waits for every running activation sequence on the bubble to finish before any text
			// appears.
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				SequentiableBehaviour sequential = componentsInChildren[i];
				if (sequential.isActive)
				{
					yield return new WaitForSequentiableEnd(sequential);
				}
			}
			CheckEndOfConversation();
			ChangeTextIndex(0, _activeBubble, _activeConversation);
			_speedUpScrolling = false;
			// Stops any scroll left over from a previous bubble before starting the first line's
			// scroll.
			if (_scrollCoroutine != null)
			{
				StopCoroutine(_scrollCoroutine);
			}
			if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_INTRO_CONVERSATION_MODE))
			{
				_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble, GameConst.INTRO_CONVERSATION_SPEED));
			}
			else
			{
				_scrollCoroutine = StartCoroutine(ScrollText(_activeBubble));
			}
			if (this.ConversationStarted != null)
			{
				this.ConversationStarted();
			}
		}
		_isInitializing = false;
	}

	public void TalkTo(Character interactingCharacter, Conversation conversation)
	{
		StartCoroutine(TalkToInternal(interactingCharacter, conversation));
	}

	/// <summary>
	/// Called by the answer display: it closes the display and routes the answer.
	/// </summary>
	private void ResponseReceivedCallback(bool answer)
	{
		_interactingCharacter._questionAnswerDisplay.UnFocus();
		_interactingCharacter._questionAnswerDisplay.Hide();
		if (answer)
		{
			AnswerYes();
		}
		else
		{
			AnswerNo();
		}
	}

	/// <summary>
	/// Ignores delay events meant for other conversations. The delay also sets _autoProgress for
	/// the current line.
	/// </summary>
	private void StartConversationTimer(GameEventType gameEventType, IGameEventParams eventParams)
	{
		ConversationDelayEventParams conversationDelayEventParams = eventParams as ConversationDelayEventParams;
		if (conversationDelayEventParams.conversation == _activeConversation)
		{
			_timerStarted = true;
			_timeConversationDelayStarted = Time.time;
			_autoProgress = conversationDelayEventParams.autoProgress;
			_conversationDelay = conversationDelayEventParams.conversationDelay;
		}
	}

	private void StartConversationBlock(GameEventType gameEventType, IGameEventParams eventParams)
	{
		ConversationEventBlockParam conversationEventBlockParam = eventParams as ConversationEventBlockParam;
		if (conversationEventBlockParam.conversation == _activeConversation)
		{
			// Any earlier block is unsubscribed first, so only one blocking event is ever listened
			// for.
			RemoveConversationBlock();
			_blockingEvent = conversationEventBlockParam.gameEvent;
			_blockingEventInfo = conversationEventBlockParam.blockEventInfo;
			_autoProgress = conversationEventBlockParam.autoProgress;
			GameUtil.EventManager.SubscribeToEvent(_blockingEvent, TryRemovingConversationBlock);
		}
	}

	private void TryRemovingConversationBlock(GameEventType gameEventType, IGameEventParams eventParams)
	{
		// Unblocks on the matching event type. When blocking info is set, an event carrying
		// GenericGameEventParams must also carry the same info, while events with other parameter
		// types unblock regardless.
		if (gameEventType != _blockingEvent || (!string.IsNullOrEmpty(_blockingEventInfo) && eventParams is GenericGameEventParams && (eventParams as GenericGameEventParams).info != _blockingEventInfo))
		{
			return;
		}
		RemoveConversationBlock();
	}

	private void RemoveConversationBlock()
	{
		if (_blockingEvent != GameEventType.NONE)
		{
			GameUtil.EventManager.UnsubscribeToEvent(_blockingEvent, TryRemovingConversationBlock);
		}
		_blockingEvent = GameEventType.NONE;
		_blockingEventInfo = string.Empty;
	}

	/// <summary>
	/// Returns INVALID when there is no spirit manager.
	/// </summary>
	public SpiritType GetSpiritType()
	{
		if (!(_spiritManager != null))
		{
			return SpiritType.INVALID;
		}
		return _spiritManager._type;
	}

	/// <summary>
	/// Returns the speaker animation named inside the line's {..} markup, before any '|'. For
	/// example, "{Wave|Expression_Smile}Hi" gives "Wave". Returns an empty string when there are no
	/// braces or the index is past the last line, and null for a null conversation.
	/// </summary>
	public string GetSpiritExpressionAtLine(int index, Conversation conversation)
	{
		if (conversation == null)
		{
			return null;
		}
		string result = "";
		string line = ((conversation.dialogueLines.Count <= index) ? "" : GameUtil.CylevoTextParser.Parse(conversation.dialogueLines[index]));
		int animStart = line.IndexOf('{');
		if (animStart >= 0)
		{
			int animEnd = line.IndexOf('}');
			result = line.Substring(animStart + 1, animEnd - animStart - 1).Split('|')[0];
		}
		return result;
	}

	/// <summary>
	/// Parses one line's markup in the order [effects], {speaker|listener animation},
	/// (sound|sound). Only the first of each bracket pair counts, and the text after the last
	/// closing bracket is displayed.
	/// </summary>
	private void ChangeTextIndex(int index, ConversationBubble bubble, Conversation conversation)
	{
		if (conversation == null)
		{
			return;
		}
		_autoProgress = false;
		_useIdleNeutral = conversation._useIdleNeutral;
		_playNeutralExpression = false;
		string line = ((conversation.dialogueLines.Count <= index) ? "" : GameUtil.CylevoTextParser.Parse(conversation.dialogueLines[index]));
		int effectStart = line.IndexOf('[');
		int effectEnd = -1;
		if (effectStart >= 0)
		{
			effectEnd = line.IndexOf(']');
			// For example, "[a,b]" applies effects a and b and removes them from the leftover set,
			// so FinalizeConversation does not apply them again.
			string[] effectIds = line.Substring(effectStart + 1, effectEnd - effectStart - 1).Split(new char[1] { ',' });
			foreach (string effectId in effectIds)
			{
				conversation.ApplyConversationEffect(effectId, GetSpiritType());
				_unplayedNonFlowEffectIds.Remove(effectId);
			}
		}
		int animStart = line.IndexOf('{');
		int animEnd = -1;
		// previousListenerAnim holds the old listener clip only when this line names a new one;
		// otherwise it stays empty.
		string previousListenerAnim = "";
		_conversationAnimOverride = "";
		if (animStart >= 0)
		{
			animEnd = line.IndexOf('}');
			string[] animNames = line.Substring(animStart + 1, animEnd - animStart - 1).Split('|');
			_conversationAnimOverride = animNames[0];
			if (animNames.Length > 1 && !string.IsNullOrEmpty(animNames[1]))
			{
				previousListenerAnim = _listenerAnimOverride;
				_listenerAnimOverride = animNames[1];
			}
		}
		int soundStart = line.IndexOf('(');
		int soundEnd = -1;
		if (soundStart >= 0)
		{
			soundEnd = line.IndexOf(')');
			// Empty "()" plays nothing but still counts as sound markup, so the default sound is
			// skipped for that line.
			if (_audioManager != null && soundEnd - soundStart > 1)
			{
				string[] soundNames = line.Substring(soundStart + 1, soundEnd - soundStart - 1).Split('|');
				foreach (string soundName in soundNames)
				{
					_audioManager.PlaySound(soundName);
				}
			}
		}
		else if (index % Mathf.Max(1f, GameConst.CONVERSATION_SOUND_LINE_COOLDOWN) == 0f && (bool)_audioManager && (_lastTimePlayedDefaultSound == 0f || Time.time - _lastTimePlayedDefaultSound >= GameConst.CONVERSATION_SOUND_TIME_COOLDOWN))
		{
			_audioManager.PlaySound(string.IsNullOrEmpty(_overrideDefaultSound) ? conversation.defaultSound : _overrideDefaultSound);
			_lastTimePlayedDefaultSound = Time.time;
		}
		// For example, "[e1]{Wave}(Ding)Hello" keeps "Hello". Without markup every end index is -1
		// and the whole line is kept.
		line = line.Substring(Math.Max(effectEnd, Math.Max(soundEnd, animEnd)) + 1);
		// In neutral mode a listener with no clip yet gets the neutral idle.
		if (_listenerAnimOverride == "" && _useIdleNeutral)
		{
			_listenerAnimOverride = STELLA_IDLE_NEUTRAL;
		}
		else if (_listenerAnimOverride == STELLA_EXPRESSION_IDLE_NEUTRAL && _listenerAnimOverride != previousListenerAnim && previousListenerAnim.StartsWith("Expression") && !previousListenerAnim.EndsWith("_to_Idle"))
		{
			_listenerAnimOverride = previousListenerAnim + "_to_Idle";
			_useIdleNeutral = true;
			_playNeutralExpression = true;
			_playedExpressionAnimation = false;
		}
		else if (_listenerAnimOverride != previousListenerAnim && !previousListenerAnim.StartsWith("Expression") && _listenerAnimOverride.StartsWith("Expression") && !_listenerAnimOverride.EndsWith("_to_Idle") && _playedExpressionAnimation)
		{
			_listenerAnimOverride += "_to_Idle";
			_playedExpressionAnimation = false;
		}
		// Plays only on a change; a missing clip falls back to the passive or neutral idle,
		// depending on the mode.
		if (_listenerAnimOverride != "" && _listenerAnimOverride != previousListenerAnim)
		{
			tk2dSpriteAnimationClip listenerClip = _interactingCharacter._animator.GetClipByName(_listenerAnimOverride);
			if (listenerClip != null)
			{
				_interactingCharacter._animator.Play(listenerClip);
			}
			else
			{
				listenerClip = ((!_useIdleNeutral) ? _interactingCharacter._animator.GetClipByName(STELLA_IDLE_PASSIVE) : _interactingCharacter._animator.GetClipByName(STELLA_IDLE_NEUTRAL));
				if (listenerClip != null)
				{
					_interactingCharacter._animator.Play(listenerClip);
				}
			}
		}
		bubble._text.text = line;
	}

	/// <summary>
	/// Spirit queries are allowed when there is no agenda entry to consult, or when the active
	/// entry is a spirit call already at its position (or forceAlwaysAtPosition is set). The cached
	/// next conversation is passed into the search.
	/// </summary>
	public Conversation QuerySpecificConversation(string query, bool forceAlwaysAtPosition = false)
	{
		Conversation result = null;
		bool allowSpiritQuery = !_behaviourManager || !_behaviourManager._character || !_behaviourManager._character._agenda || !_behaviourManager._character._agenda._activeEntry || (_behaviourManager._character._agenda._activeEntry is SpiritCallAgendaEntry && (forceAlwaysAtPosition || _behaviourManager._character._agenda._activeEntry.isAtPosition));
		if (_spiritManager != null)
		{
			result = _spiritManager.GetConversation(query, _nextConversation, !allowSpiritQuery);
		}
		else
		{
			result = GameUtil.ConversationDatabase.Search(query, _nextConversation, allowSpiritQuery ? CDSearchParameters.NONE : CDSearchParameters.NO_SPIRIT_QUERY);
		}
		return result;
	}

	public void TalkTo(Character interactingCharacter, string action, bool forceAlwaysAtPosition = false)
	{
		TalkTo(interactingCharacter, QuerySpecificConversation(action, forceAlwaysAtPosition));
	}

	/// <summary>
	/// Runs until stopped. Every 0.1 seconds it rotates and jitters each visible character in
	/// [startIndex, endIndex) around its centre, starting from a cached copy of the original
	/// vertices so offsets do not accumulate.
	/// </summary>
	private IEnumerator ShakeText(ConversationBubble bubble, int startIndex, int endIndex, float intensity = 1f, bool scramble = false)
	{
		// Entries are indexed by character index, so the animated range must stay below 1024.
		VertexAnim[] vertexAnim = new VertexAnim[1024];
		for (int j = 0; j < 1024; j++)
		{
			vertexAnim[j].angleRange = intensity * UnityEngine.Random.Range(GameConst.CONVERSATION_SHAKE_ANGLE_MIN, GameConst.CONVERSATION_SHAKE_ANGLE_MAX);
			vertexAnim[j].speed = intensity * UnityEngine.Random.Range(GameConst.CONVERSATION_SHAKE_SPEED_MIN, GameConst.CONVERSATION_SHAKE_SPEED_MAX);
		}
		TMP_TextInfo textInfo = bubble._text.textInfo;
		TMP_MeshInfo[] cachedMeshInfo = textInfo.CopyMeshInfoVertexData();
		int loopCount = 0;
		while (true)
		{
			for (int i = startIndex; i < endIndex; i++)
			{
				if (textInfo.characterInfo[i].isVisible)
				{
					VertexAnim anim = vertexAnim[i];
					int materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
					int vertexIndex = textInfo.characterInfo[i].vertexIndex;
					Vector3[] sourceVertices = cachedMeshInfo[materialReferenceIndex].vertices;
					// The centre is the midpoint of corners 0 and 2 of the character quad. Casting
					// to Vector2 drops z, so the quad is rotated in its own plane.
					Vector3 center = (Vector2)((sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2f);
					Vector3[] destinationVertices = textInfo.meshInfo[materialReferenceIndex].vertices;
					destinationVertices[vertexIndex] = sourceVertices[vertexIndex] - center;
					destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] - center;
					destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] - center;
					destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] - center;
					// PingPong over loopCount/25 × speed swings the angle smoothly. At speed 1,
					// tick 25 reaches +angleRange and tick 50 returns to -angleRange.
					anim.angle = Mathf.SmoothStep(-anim.angleRange, anim.angleRange, Mathf.PingPong((float)loopCount / 25f * anim.speed, 1f));
					Matrix4x4 matrix = Matrix4x4.TRS(intensity * new Vector3(UnityEngine.Random.Range(-GameConst.CONVERSATION_SHAKE_AMPLITUDE_X, GameConst.CONVERSATION_SHAKE_AMPLITUDE_X), UnityEngine.Random.Range(-GameConst.CONVERSATION_SHAKE_AMPLITUDE_Y, GameConst.CONVERSATION_SHAKE_AMPLITUDE_Y), 0f), Quaternion.Euler(0f, 0f, anim.angle), Vector3.one);
					destinationVertices[vertexIndex] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex]);
					destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
					destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
					destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);
					if (scramble)
					{
						Vector2[] sourceUvs = cachedMeshInfo[materialReferenceIndex].uvs0;
						Vector2[] destinationUvs = textInfo.meshInfo[materialReferenceIndex].uvs0;
						// Scramble permutes the quad's UV corners so the glyph is drawn rotated or
						// mirrored while it shakes.
						destinationUvs[vertexIndex] = sourceUvs[vertexIndex + 1];
						destinationUvs[vertexIndex + 1] = sourceUvs[vertexIndex + 3];
						destinationUvs[vertexIndex + 2] = sourceUvs[vertexIndex + 2];
						destinationUvs[vertexIndex + 3] = sourceUvs[vertexIndex];
					}
					destinationVertices[vertexIndex] += center;
					destinationVertices[vertexIndex + 1] += center;
					destinationVertices[vertexIndex + 2] += center;
					destinationVertices[vertexIndex + 3] += center;
					vertexAnim[i] = anim;
				}
			}
			// Pushes the edited vertices (and UVs) of every sub-mesh back to the text component.
			for (int k = 0; k < textInfo.meshInfo.Length; k++)
			{
				textInfo.meshInfo[k].mesh.vertices = textInfo.meshInfo[k].vertices;
				if (scramble)
				{
					textInfo.meshInfo[k].mesh.uv = textInfo.meshInfo[k].uvs0;
				}
				bubble._text.UpdateGeometry(textInfo.meshInfo[k].mesh, k);
			}
			yield return new WaitForSeconds(0.1f);
			loopCount++;
		}
	}

	/// <summary>
	/// Stops every shake coroutine of the previous line; both ScrollText and EndConversation call
	/// it.
	/// </summary>
	private void StopTextShake()
	{
		foreach (Coroutine shakeCoroutine in _shakeCoroutines)
		{
			StopCoroutine(shakeCoroutine);
		}
		_shakeCoroutines.Clear();
	}

	/// <summary>
	/// Reveals the bubble's text one visible character at a time. When it finishes it sets
	/// _isWaitingForInput and clears _scrollCoroutine, which is what lets ManagedUpdate advance.
	/// </summary>
	public IEnumerator ScrollText(ConversationBubble bubble, float overrideScrollSpeed = -1f)
	{
		_isWaitingForInput = false;
		if (!(bubble != null))
		{
			_scrollCoroutine = null;
			yield break;
		}
		int index = 0;
		// An inactive bubble keeps its text hidden until it activates and its activation sequences
		// end.
		if (!bubble.active)
		{
			bubble._text.enabled = false;
			while (!bubble.active)
			{
				yield return null;
			}
			SequentiableBehaviour[] componentsInChildren = bubble._activation.GetComponentsInChildren<SequentiableBehaviour>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				SequentiableBehaviour sequential = componentsInChildren[i];
				if (sequential.isActive)
				{
					yield return new WaitForSequentiableEnd(sequential);
				}
			}
			bubble._text.enabled = true;
		}
		bubble._text.ForceMeshUpdate();
		TMP_TextInfo textInfo = bubble._text.textInfo;
		TMP_CharacterInfo[] characterInfo = textInfo.characterInfo;
		Mesh mesh = bubble._text.mesh;
		// Starts with every vertex fully transparent; characters become visible only by getting
		// their alpha set back below.
		for (int j = 0; j < textInfo.meshInfo.Length; j++)
		{
			Color32[] colors = textInfo.meshInfo[j].colors32;
			for (int k = 0; k < textInfo.meshInfo[j].vertexCount; k++)
			{
				colors[k].a = 0;
			}
		}
		bubble._text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
		// The delay per character is the inverse of the speed. For example, a speed of 40 gives
		// 0.025 seconds, and an override speed above zero always wins over the normal and fast
		// speeds.
		float charDelay = ((!(overrideScrollSpeed > 0f)) ? (_speedUpScrolling ? (1f / GameConst.FAST_CONVERSATION_SPEED) : (1f / GameConst.CONVERSATION_SPEED)) : (1f / overrideScrollSpeed));
		float nextCharacterTime = Time.time + charDelay;
		string parsedText = bubble._text.GetParsedText();
		StopTextShake();
		// Text wrapped in a "shake" or "scramble" link gets its own ShakeText coroutine; scramble
		// uses a quarter of the intensity.
		for (int j = 0; j < textInfo.linkCount; j++)
		{
			TMP_LinkInfo linkInfo = textInfo.linkInfo[j];
			string linkID = linkInfo.GetLinkID();
			if (linkID == "shake")
			{
				_shakeCoroutines.Add(StartCoroutine(ShakeText(bubble, linkInfo.linkTextfirstCharacterIndex, linkInfo.linkTextfirstCharacterIndex + linkInfo.linkTextLength)));
			}
			if (linkID == "scramble")
			{
				_shakeCoroutines.Add(StartCoroutine(ShakeText(bubble, linkInfo.linkTextfirstCharacterIndex, linkInfo.linkTextfirstCharacterIndex + linkInfo.linkTextLength, 0.25f, true)));
			}
		}
		while (bubble != null)
		{
			if (index >= parsedText.Length)
			{
				_isWaitingForInput = true;
				break;
			}
			// Spaces are skipped without waiting or playing a sound.
			if (parsedText[index] != ' ')
			{
				// nextCharacterTime accumulates rather than restarting each frame, so after a long
				// frame several characters are revealed in one go to catch up.
				while (Time.time < nextCharacterTime)
				{
					yield return null;
				}
				// A bubble closed mid-line ends the scroll without setting _isWaitingForInput.
				if (bubble == null || !bubble.active)
				{
					break;
				}
				if (string.IsNullOrEmpty(_overrideDefaultBleeb))
				{
					AudioManager.PlaySound("UI", "Text");
				}
				else
				{
					AudioManager.PlaySound("UI", _overrideDefaultBleeb);
				}
				// Recomputed per character so a speed-up request takes effect on the very next
				// character.
				charDelay = ((!(overrideScrollSpeed > 0f)) ? (_speedUpScrolling ? (1f / GameConst.FAST_CONVERSATION_SPEED) : (1f / GameConst.CONVERSATION_SPEED)) : (1f / overrideScrollSpeed));
				nextCharacterTime += charDelay;
				int vertexIndex = characterInfo[index].vertexIndex;
				Color32 color = characterInfo[index].color;
				color.a = byte.MaxValue;
				int materialReferenceIndex = characterInfo[index].materialReferenceIndex;
				Color32[] characterColors = textInfo.meshInfo[materialReferenceIndex].colors32;
				if (characterColors.Length >= vertexIndex + 3)
				{
					characterColors[vertexIndex] = color;
					characterColors[vertexIndex + 1] = color;
					characterColors[vertexIndex + 2] = color;
					characterColors[vertexIndex + 3] = color;
				}
				bubble._text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
			}
			index++;
		}
		_scrollCoroutine = null;
	}

	/// <summary>
	/// Ends the session. Interruption adds a global input cooldown and skips leftover effects.
	/// Fields are cleared first, then listener animation, flags, effects, controllers, coroutines
	/// and hooks are unwound before ConversationEnded is raised.
	/// </summary>
	public void EndConversation(bool isInterrupted)
	{
		if (isInterrupted)
		{
			ConfigurableInput.ForceGlobalCooldown(_controller);
		}
		Conversation activeConversation = _activeConversation;
		_activeConversation = null;
		_controller = null;
		if (_activeBubble != null)
		{
			_activeBubble.Deactivate();
		}
		_index = 0;
		// A listener still holding an expression that has played gets its _to_Idle transition.
		if (_listenerAnimOverride.StartsWith("Expression") && !_listenerAnimOverride.EndsWith("_to_Idle") && _playedExpressionAnimation)
		{
			_listenerAnimOverride += "_to_Idle";
			tk2dSpriteAnimationClip listenerClip = _interactingCharacter._animator.GetClipByName(_listenerAnimOverride);
			if (listenerClip != null)
			{
				_interactingCharacter._animator.Play(listenerClip);
			}
		}
		_listenerAnimOverride = "";
		_playedExpressionAnimation = false;
		if ((bool)_behaviourManager)
		{
			_behaviourManager.RemoveBehaviourFlag(BehaviourFlag.CONVERSATION);
			_behaviourManager.RemoveBehaviourFlag(BehaviourFlag.CONVERSATION_CAT);
		}
		if (activeConversation != null)
		{
			// Finalized before the loop, so the last conversation is included in
			// _playedConversations when each one is told it ended.
			FinalizeConversation(activeConversation, !isInterrupted);
		}
		foreach (Conversation playedConversation in _playedConversations)
		{
			playedConversation.EndConversation(GetSpiritType(), isInterrupted);
		}
		if ((bool)_cylevoController)
		{
			_cylevoController.enabled = _cachedNPCController;
		}
		// When the conversation ends interactions, the current interaction is stopped and the NPC
		// controller is forced on, overriding the restored state.
		if (_interactingCharacter != null && activeConversation != null && activeConversation.endAnyInteractionsWhenFinished && _interactingCharacter._currentInteraction != null)
		{
			_interactingCharacter._currentInteraction.StopInteraction();
			if ((bool)_cylevoController)
			{
				_cylevoController.enabled = true;
			}
		}
		if (_scrollCoroutine != null)
		{
			StopCoroutine(_scrollCoroutine);
		}
		StopTextShake();
		if (_interactingCharacter != null)
		{
			if ((bool)_interactingCharacter._questionAnswerDisplay)
			{
				_interactingCharacter._questionAnswerDisplay.ResponseReceived -= ResponseReceivedCallback;
				_interactingCharacter._questionAnswerDisplay.Hide();
				_interactingCharacter._questionAnswerDisplay.UnFocus();
			}
			_interactingCharacter._animator.AnimationCompleted -= InteractionCharacterAnimationCompleted;
			_interactingCharacter._animator.NewAnimationStarted -= InteractionCharacterAnimationStarted;
		}
		// The previous result is dropped, so the recompute below runs without it as a hint.
		if (_nextConversation != null)
		{
			_nextConversation = null;
		}
		UpdateNextConversation();
		RemoveConversationBlock();
		if (this.ConversationEnded != null)
		{
			this.ConversationEnded();
		}
	}

	/// <summary>
	/// A spirit manager queries "Talk"; otherwise the important-conversation query is used when
	/// set, and the result is null when neither applies.
	/// </summary>
	public void UpdateNextConversation()
	{
		Conversation conversation = null;
		if (_spiritManager != null)
		{
			conversation = _spiritManager.GetConversation("Talk", _nextConversation, false);
		}
		else if (_importantConversationQuery != "")
		{
			conversation = GameUtil.ConversationDatabase.Search(_importantConversationQuery, _nextConversation, CDSearchParameters.NONE);
		}
		if (conversation != _nextConversation)
		{
			_nextConversation = conversation;
			ActionDelegateOverride.Invoke(NextConversationChanged);
		}
		_lastNextConversationUpdateTime = Time.time;
	}

	/// <summary>
	/// True only while an independent bubble is showing the next conversation and that conversation
	/// is not marked to be ignored by the talk button.
	/// </summary>
	public bool wantsToTalk => _nextConversation != null && hasActiveIndependentBubble && _activeIndependentBubbleController.GetSourceConversation() == _nextConversation && !_nextConversation._makeTalkButtonIgnore;

	/// <summary>
	/// Runs a fresh query instead of using the cache, so the agenda rules in
	/// QuerySpecificConversation apply.
	/// </summary>
	public bool hasSomethingToSay
	{
		get
		{
			Conversation conversation = null;
			if (_spiritManager != null)
			{
				conversation = QuerySpecificConversation("Talk");
			}
			else if (_importantConversationQuery != "")
			{
				conversation = QuerySpecificConversation(_importantConversationQuery);
			}
			return conversation != null && !conversation._makeTalkButtonIgnore;
		}
	}

	public bool hasImportantConversation => _nextConversation != null && _nextConversation._makeSpiritCall;

	/// <summary>
	/// Null unless the cached next conversation is marked as a spirit call.
	/// </summary>
	public Conversation currentImportantConversation
	{
		get
		{
			if (!hasImportantConversation)
			{
				return null;
			}
			return _nextConversation;
		}
	}

	public Conversation currentNextConversation => _nextConversation;

	public string conversationAnimationOverride => _conversationAnimOverride;

	public string listenerAnimationOverride => _listenerAnimOverride;

	/// <summary>
	/// Defaults to the interacting character's position. For NOT_STELLA the player is mirrored
	/// through this object: with this object at (0, 0) and the player at (3, 1), the target is (-3,
	/// -1). OBJECT_TARGET keeps the default when no target is found.
	/// </summary>
	public Vector2 GetConversationLookAtTarget()
	{
		Vector2 result = _interactingCharacter.transform.position;
		if ((bool)activeConversation)
		{
			switch (activeConversation.lookAt)
			{
			case CharacterLookAt.RIGHT:
				result = Vector2.right + (Vector2)base.transform.position;
				break;
			case CharacterLookAt.LEFT:
				result = Vector2.left + (Vector2)base.transform.position;
				break;
			case CharacterLookAt.STELLA:
				result = GameUtil.PlayerObject.transform.position;
				break;
			case CharacterLookAt.NOT_STELLA:
				result = (Vector2)(base.transform.position - (GameUtil.PlayerObject.transform.position - base.transform.position));
				break;
			case CharacterLookAt.CAT:
				result = GameUtil.CatObject.transform.position;
				break;
			case CharacterLookAt.OBJECT_TARGET:
			{
				GameObject closestTarget = activeConversation._lookAtTarget.GetClosestTarget(base.transform, float.MaxValue);
				if ((bool)closestTarget)
				{
					result = closestTarget.transform.position;
				}
				break;
			}
			}
		}
		return result;
	}

	/// <summary>
	/// Releases the wait in TalkToInternal when the named event fires; other event names are
	/// ignored.
	/// </summary>
	private void CheckForSPawnBubbleAnimationEventCallback(tk2dSpriteAnimator tk2dAnimator, tk2dSpriteAnimationClip clip, int frame, string name)
	{
		if (name == _bubbleDelayEvent)
		{
			_isWaitingForAnimationEvent = false;
		}
	}

	public Conversation activeConversation => _activeConversation;

	public bool hasActiveBubble
	{
		get
		{
			if (_activeBubble != null)
			{
				return _activeBubble.active;
			}
			return false;
		}
	}

	public string bubbleDelayEvent
	{
		set
		{
			_bubbleDelayEvent = value;
		}
	}

	/// <summary>
	/// Blocks while a started delay has not yet elapsed or while a blocking event is pending.
	/// </summary>
	private bool IsBlocked()
	{
		if (_timerStarted && Time.time - _timeConversationDelayStarted < _conversationDelay)
		{
			return true;
		}
		if (_blockingEvent != GameEventType.NONE)
		{
			return true;
		}
		return false;
	}
}
