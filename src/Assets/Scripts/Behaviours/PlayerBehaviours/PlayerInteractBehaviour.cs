/*
 * Lets the character pick a nearby interactable and run its interaction. CanExecute finds a target
 * and asks it to accept. The target is either a forced interaction set on the character, or the
 * nearest touching, reachable interactable not blocked by tall objects; it is highlighted through
 * the outline render zone. InitiateInternal chooses an animation, optionally a transition clip,
 * and starts the interaction either at once or in AnimationComplete when the transition ends.
 * ExecuteInternal ends the behaviour when the interaction disappears, finishes, is disabled, is
 * replaced by another forced interaction, or when input arrives after the clip's cancel event.
 * TerminateInternal stops the interaction, clears the character's shared interaction fields and
 * starts the cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInteractBehaviour : BaseBehaviour
{
	/// <summary>
	/// Name of a clip frame event; once it fires, jump or directional input ends the behaviour.
	/// </summary>
	public const string InputCancelEventName = "InputCanCancel";

	[Tooltip("The time after the character finishes an interaction until they can interact again")]
	public float _interactCooldown = 0.2f;

	[Tooltip("Setting this to true will dirsregard Animation field and always use whatever the current animation is")]
	public bool _defaultAnimIsCurrentAnimation;

	[Tooltip("If behaviour was not one of these, will force play idle animation")]
	public List<BehaviourAnimation> _exludeFromPlayingIdle = new List<BehaviourAnimation>();

	[Tooltip("If there is a transition animation, interaction will start after transition")]
	public List<TransitionAnimation> _transitionAnimations = new List<TransitionAnimation>();

	/// <summary>
	/// Reused buffer for the physics manager's touching-collider query, so CanExecute needs no new
	/// array per call.
	/// </summary>
	private Collider2D[] _currentlyTouching = new Collider2D[20];

	private Interaction _activeInteraction;

	private float _lastFinishTime;

	/// <summary>
	/// True when _activeInteraction came from the character's forced interaction, so
	/// TerminateInternal knows to clear that field.
	/// </summary>
	private bool _forcedInteraction;

	/// <summary>
	/// Set by CheckForCancelEvent and reset to false each time an interaction starts.
	/// </summary>
	private bool _inputCancels;

	private BehaviourAnimation _defaultAnimation;

    private Outlinable _lastOutlinable;

    protected override void Awake()
	{
		base.Awake();
		// Copy of the serialized animation taken once, because InitiateInternal and
		// TerminateInternal overwrite _animation.
		_defaultAnimation = new BehaviourAnimation(_animation);
	}

	/// <summary>
	/// Empty overrides, so any base logic in these hooks does not run here; clips are played
	/// directly in InitiateInternal and AnimationComplete.
	/// </summary>
	public override void UpdateAnimation()
	{
	}

	public override void UpdateSpriteDirection()
	{
	}

	protected override void AnimationComplete()
	{
		// Only the end of a transition clip matters; completion of any other clip is ignored.
		if (!_isTransitionAnim)
		{
			return;
		}
		_isTransitionAnim = false;
		// Same rule as InitiateInternal: play the interaction clip unless the previous behaviour's
		// animation is in the exclude list.
		if (!_manager._lastBehaviour || !_exludeFromPlayingIdle.Contains(_manager._lastBehaviour._animation))
		{
			tk2dSpriteAnimationClip clipById = _animator.GetClipById(_animation.clipId);
			// Restarts from frame 0 only when the clip exists and is not already playing, so a
			// running clip is not reset.
			if ((_animator.CurrentClip != clipById) & (clipById != null))
			{
				StopAllSoundLoops();
				_animator.PlayFromFrame(clipById, 0);
			}
		}
		// Deferred start: the interaction begins only after the transition clip, mirroring the
		// non-transition path at the end of InitiateInternal.
		_manager._character._currentInteraction = _activeInteraction;
		_activeInteraction.StartInteraction(_manager._character);
		_animator.AnimationEventTriggered += CheckForCancelEvent;
		_inputCancels = false;
	}

	protected override bool AllowUpwardMomentum()
	{
		// Upward momentum is allowed only while the active interaction reports it is running.
		return _activeInteraction._running;
	}

	protected override void InitiateInternal()
	{
		_isTransitionAnim = false;
		// The pause screen is blocked for this controller unless the LAST_VOYAGE flag is set;
		// TerminateInternal unblocks it.
		if (!GameFlagManager.GetInstance().HasFlag(GameFlag.LAST_VOYAGE))
		{
			PauseScreen.BlockForController(_manager._controller, this);
		}
		if (_defaultAnimIsCurrentAnimation)
		{
			_animation = new BehaviourAnimation();
			_animation.clipId = _manager._animator.Library.GetClipIdByName(_manager._animator.CurrentClip.name);
		}
		else
		{
			_animation = new BehaviourAnimation(_defaultAnimation);
		}
		// Clears the highlight so the target is not outlined while the interaction runs.
		if (_manager._character._outlineRenderZone != null)
		{
			_manager._character._outlineRenderZone.SetOutlinableToDraw(null);
		}
		TransitionAnimation transitionAnimation = null;
		if ((bool)_manager._lastBehaviour && _transitionAnimations.Count > 0)
		{
			// The first transition whose source list contains the previous behaviour's animation
			// wins.
			transitionAnimation = _transitionAnimations.Find((TransitionAnimation p) => p.fromAnimationNames.Contains(_manager._lastBehaviour._animation));
		}
		if (transitionAnimation != null)
		{
			tk2dSpriteAnimationClip clipById = _animator.GetClipById(transitionAnimation.transitionAnimationName.clipId);
			if ((_animator.CurrentClip != clipById) & (clipById != null))
			{
				StopAllSoundLoops();
				_animator.PlayFromFrame(clipById, 0);
			}
			// Marks the deferred path: StartInteraction now waits for AnimationComplete.
			_isTransitionAnim = true;
		}
		else if (!_manager._lastBehaviour || !_exludeFromPlayingIdle.Contains(_manager._lastBehaviour._animation))
		{
			tk2dSpriteAnimationClip clipById = _animator.GetClipById(_animation.clipId);
			if ((_animator.CurrentClip != clipById) & (clipById != null))
			{
				StopAllSoundLoops();
				_animator.PlayFromFrame(clipById, 0);
			}
		}
		if (!_isTransitionAnim)
		{
			_manager._character._currentInteraction = _activeInteraction;
			_activeInteraction.StartInteraction(_manager._character);
			_animator.AnimationEventTriggered += CheckForCancelEvent;
			_inputCancels = false;
		}
	}

	private void CheckForCancelEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int val, string name)
	{
		if (name == InputCancelEventName)
		{
			_inputCancels = true;
		}
	}

	protected override void TerminateInternal()
	{
		// The bool cast is Unity's object check, so a destroyed interaction is skipped; otherwise
		// it is stopped while unfinished or still running.
		if ((bool)_activeInteraction && (!_activeInteraction.InteractionFinished() || _activeInteraction._running))
		{
			_activeInteraction.StopInteraction();
		}
		if (_forcedInteraction)
		{
			_manager._character._forcedInteraction = null;
		}
		_forcedInteraction = false;
		_activeInteraction = null;
		// Starts the cooldown that CanExecute compares against _interactCooldown.
		_lastFinishTime = Time.time;
		_manager._character._currentInteraction = null;
		// Stores the clip playing at termination; InitiateInternal replaces _animation again next
		// time.
		_animation.clipId = _animator.GetClipIdByName(_animator.CurrentClip.name);
		PauseScreen.UnblockForController(_manager._controller, this);
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();
		if (_activeInteraction == null || _activeInteraction.gameObject == null)
		{
			Terminate();
		}
		else
		{
			// A different forced interaction assigned to the character ends this one so CanExecute
			// can pick the new one up.
			if (_manager._character._forcedInteraction != null && _manager._character._forcedInteraction != _activeInteraction)
			{
				Terminate();
				return;
			}
			// Being inactive in the hierarchy only counts when _cancelInteractionWhenDisabled is
			// set; a finished interaction always ends.
			if ((!_activeInteraction.gameObject.activeInHierarchy && _activeInteraction._cancelInteractionWhenDisabled) | _activeInteraction.InteractionFinished())
			{
				Terminate();
				return;
			}
			// Jump or any directional input cancels only after the clip's cancel event has fired.
			if (_inputCancels && (_manager._controller.GetActionStart(InputType.JUMP) || _manager._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero))
			{
				Terminate();
				return;
			}
		}
	}

	public override bool CanExecute()
	{
		// The highlight is cleared on every check and set again below only for a chosen candidate,
		// so it vanishes when nothing is in range.
		if (_manager._character._outlineRenderZone != null)
		{
			_manager._character._outlineRenderZone.SetOutlinableToDraw(null);
		}
		// Example: cooldown 0.2, finished at 10.0; at 10.15 the gap 0.15 is under 0.2, so false.
		if (Time.time - _lastFinishTime < _interactCooldown)
		{
			return false;
		}
		if ((bool)_manager._character == false)
		{
			return false;
		}
		// An interaction already held keeps returning true without searching again.
		if ((bool)_activeInteraction)
		{
			return true;
		}
		// A forced interaction skips the search, the reachability test and AttemptInteraction.
		if ((bool)_manager._character._forcedInteraction)
		{
			_activeInteraction = _manager._character._forcedInteraction;
			_forcedInteraction = true;
			return true;
		}
		int touchingCount = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.INTERACTABLE, true, _currentlyTouching);
		float closestDistance = float.MaxValue;
		Interaction closestInteraction = null;
		for (int i = 0; i < touchingCount; i++)
		{
			Collider2D touchingCollider = _currentlyTouching[i];
			Interaction candidate = touchingCollider.GetComponent<Interaction>();
			if (!(candidate == null) && candidate.enabled && controller.CanInteractWith(candidate) && candidate.InteractionReachable(_manager._character))
			{
				// Checks the rectangle between the character and the collider centre on the
				// tall-object layer. A hit blocks the candidate unless collision with the body
				// collider is ignored or the hit belongs to a Zipline.
				Collider2D blockingCollider = Physics2D.OverlapArea(_rbProxy.position, touchingCollider.bounds.center, GameUtil.GetLayerMaskFromLayer((int)LayerType.TALL_OBJECTS));
				if (!(blockingCollider != null) || Physics2D.GetIgnoreCollision(_manager.physicsManager._bodyCollider, blockingCollider) || !(blockingCollider.GetComponentInParent<Zipline>() == null))
				{
					float distance = touchingCollider.bounds.center.x - _rbProxy.position.x;
					// Objects on the side opposite the last facing direction have their distance
					// divided by their width and multiplied by 1000. Example: 1 unit behind with
					// width 2 scores 500, while an object 3 units ahead scores 3.
					if (Mathf.Sign(distance) != Mathf.Sign(_manager.lastActiveDirection.x))
					{
						distance = distance / touchingCollider.bounds.size.x * 1000f;
					}
					if (candidate._isLessPrioritized)
					{
						// Less-prioritized candidates have their signed distance scaled by their
						// multiplier before the absolute value is taken.
						distance *= candidate._distanceMultiplier;
					}
					distance = Mathf.Abs(distance);
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closestInteraction = candidate;
					}
				}
			}
		}
		if (closestInteraction == null)
		{
			return false;
		}
		// The outline is only set while the behaviour is not already executing.
		if (_manager._character._outlineRenderZone != null && !_isExecuting)
		{
			Outlinable outlinable = closestInteraction.GetComponent<Outlinable>();
			_manager._character._outlineRenderZone.SetOutlinableToDraw(outlinable);
		}
		// The candidate may refuse; then nothing is selected, though the outline set above stays.
		if (!closestInteraction.AttemptInteraction(_manager._character))
		{
			return false;
		}
		_activeInteraction = closestInteraction;
		return true;
	}

	public override bool ShouldRestartOnInitialize()
	{
		return false;
	}
}
