/*
 * Ground jump built on the air behaviour. CanExecute accepts a fresh jump press within 0.15 s of
 * last being grounded. InitiateInternal picks main and end clips, overridden by the previous
 * behaviour's animation. It also measures the time to the end clip's "Apex" frame, applies the
 * take-off impulse and raises priority. ExecuteInternal cuts rising speed once jump is released,
 * switches to the end clip after a "CanEnd" event and ends on falling or landing. The "ExtraSpeed"
 * event adds a boost that TerminateInternal subtracts again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class PlayerJumpBehaviour : PlayerAirBehaviour
{
	/// <summary>
	/// Maps previous-behaviour animations to replacement main and end clips for this jump.
	/// </summary>
	[Serializable]
	public class OverrideJumpAnimation
	{
		public BehaviourAnimation newMainAnimation;

		public BehaviourAnimation newJumpEndAnimation;

		public List<BehaviourAnimation> fromAnimation = new List<BehaviourAnimation>();
	}

	public bool _terminateWhenFalling = true;

	public BehaviourAnimation _endAnimation;
	
	/// <summary>
	/// Priority while the jump runs; _initialPriority is restored on termination.
	/// </summary>
	public int _priorityWhenUsed = 8;

	[Tooltip("Will override main animation after transition if animation played before is found")]
	public List<OverrideJumpAnimation> _overrideMainAnimation = new List<OverrideJumpAnimation>();

	public BalanceDataProperty _jumpSpeed;

	public BalanceDataProperty _jumpAttenuationSpeed;

	/// <summary>
	/// Vertical boost from the last ExtraSpeed event, removed from the velocity handed over on
	/// termination.
	/// </summary>
	private float _extraSpeed;

	private BehaviourAnimation _startAnimation;

	private BehaviourAnimation _originalJumpEnd;

	private bool _jumpInterrupted;

	/// <summary>
	/// Seconds from the start of the end clip to its Apex frame.
	/// </summary>
	private float _endTransitionTime;

	private bool _canEnd;

	private float _lastGroundedTime;

	protected int _initialPriority;

	protected override void Awake()
	{
		base.Awake();
		// Serialized clips saved because _animation and _endAnimation are reassigned on every
		// jump.
		_startAnimation = _animation;
		_originalJumpEnd = _endAnimation;
		_initialPriority = _priority;
	}

	protected override void ExecuteInternal()
	{
		// Once jump is released, the jump stays interrupted until the next InitiateInternal.
		if (!controller.GetAction(InputType.JUMP))
		{
			_jumpInterrupted = true;
		}
		base.ExecuteInternal();
		// With _terminateWhenFalling off, the jump only ends while grounded, and then when falling
		// or after CanEnd.
		if ((_terminateWhenFalling || _manager.physicsManager.isGrounded) && (_rbProxy.velocity.y < 0f || (_canEnd && _manager.physicsManager.isGrounded)))
		{
			Terminate();
		}
		else if (_canEnd && _rbProxy.velocity.y <= _manager.physicsManager.activeGravity * _endTransitionTime)
		{
			// The test is vy <= activeGravity * _endTransitionTime; for example, with
			// activeGravity 20 and 0.25 s, the switch happens once vy is 5 or less.
			_animation = _endAnimation;
		}
	}

	protected override float CalculateVerticalModifier()
	{
		if (_jumpInterrupted)
		{
			if (_rbProxy.velocity.y > 0f)
			{
				// Subtracts min(attenuation * dt, vy), so velocity is never pushed below zero; for
				// example, 40 * 0.02 = 0.8 with vy 0.5 gives -0.5.
				return 0f - Mathf.Min((float)_jumpAttenuationSpeed * Time.deltaTime, _rbProxy.velocity.y);
			}
			return 0f;
		}
		return 0f;
	}

	protected override void InitiateInternal()
	{
		_endAnimation = GetEndAnimation();
		tk2dSpriteAnimationClip clipById = _animator.GetClipById(_endAnimation.clipId);
		_endTransitionTime = 0f;
		// Counts frames before the Apex event, or all frames if none has it; Apex at index 3 at 12
		// fps gives 0.25 s.
		for (int i = 0; i < clipById.frames.Length; i++)
		{
			if (clipById.frames[i].eventInfo == "Apex")
			{
				break;
			}
			_endTransitionTime += 1f;
		}
		_endTransitionTime /= (float)clipById.fps;
		_jumpInterrupted = false;
		_extraSpeed = 0f;
		if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x != 0f)
		{
			_direction = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
		}
		else
		{
			_direction = _lastActiveDirection;
		}
		_animation = GetMainAnimation();
		_canEnd = false;
		// The take-off impulse is applied before base.InitiateInternal runs.
		SetInitialSpeed();
		_priority = _priorityWhenUsed;
		base.InitiateInternal();
	}

	protected BehaviourAnimation GetMainAnimation()
	{
		OverrideJumpAnimation overrideJumpAnimation = null;
		if ((bool)_manager._lastBehaviour && _overrideMainAnimation.Count > 0)
		{
			// GetEndAnimation repeats this search, so both pick the same override entry.
			overrideJumpAnimation = _overrideMainAnimation.Find((OverrideJumpAnimation p) => p.fromAnimation.Contains(_manager._lastBehaviour._animation));
		}
		if (overrideJumpAnimation != null)
		{
			return overrideJumpAnimation.newMainAnimation;
		}
		return _startAnimation;
	}

	protected BehaviourAnimation GetEndAnimation()
	{
		OverrideJumpAnimation overrideJumpAnimation = null;
		if ((bool)_manager._lastBehaviour && _overrideMainAnimation.Count > 0)
		{
			overrideJumpAnimation = _overrideMainAnimation.Find((OverrideJumpAnimation p) => p.fromAnimation.Contains(_manager._lastBehaviour._animation));
		}
		if (overrideJumpAnimation != null)
		{
			return overrideJumpAnimation.newJumpEndAnimation;
		}
		return _originalJumpEnd;
	}

	protected override void TerminateInternal()
	{
		// Passes the current velocity minus the event boost to the physics manager as an external
		// impulse.
		_manager.physicsManager.ApplyExternalImpulse(_rbProxy.velocity - Vector2.up * _extraSpeed);
		_extraSpeed = 0f;
		_priority = _initialPriority;
		base.TerminateInternal();
	}

	protected virtual void SetInitialSpeed()
	{
		float x = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
		// Keeps the current horizontal speed when it already reaches sideway speed or there is no
		// input; otherwise it sets sideway speed in the input direction.
		if (Mathf.Abs(_rbProxy.velocity.x) >= Mathf.Abs((float)_sidewaySpeed) || x == 0f)
		{
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(_rbProxy.velocity.x, (float)_jumpSpeed), ignoreExternalForce: false);
		}
		else
		{
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(Mathf.Sign(x) * (float)_sidewaySpeed, (float)_jumpSpeed), ignoreExternalForce: false);
		}
	}

	public override bool CanExecute()
	{
		if (_manager.physicsManager.isGrounded)
		{
			_lastGroundedTime = Time.time;
		}
		// Needs a new press, no ceiling nearby and ground within 0.15 s; it is refused only when
		// down input of -0.7 or less meets a passthrough surface.
		if (controller.GetActionStart(InputType.JUMP) && !_manager.physicsManager.isCloseToCeiling && Time.time - _lastGroundedTime < 0.15f && (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y > -0.7f || !_manager.physicsManager.isStandingOnPassthrough))
		{
			return true;
		}
		return false;
	}

	protected override void EventTriggered(string eventName, string eventArg)
	{
		base.EventTriggered(eventName, eventArg);
		if (eventName == "ExtraSpeed")
		{
			// Invariant culture makes "1.5" parse the same in every locale; malformed text throws.
			_extraSpeed = float.Parse(eventArg, CultureInfo.InvariantCulture);
			_manager.physicsManager.ApplyExternalImpulse(_rbProxy.velocity + Vector2.up * _extraSpeed);
		}
		else if (eventName == "CanEnd")
		{
			_canEnd = true;
		}
	}
}
