/*
 * Drives falling. The fall starts after the player has moved downward while ungrounded for at
 * least 0.05 seconds with no ground close below. It picks a fall animation from
 * _animationOverrides based on the previous behaviour's animation and speeds up the descent while
 * down is held. It ends as soon as those conditions stop holding.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerFallBehaviour : PlayerAirBehaviour
{
	public float _downSpeedIncrease = 5;

	public List<AnimationOverride> _animationOverrides = new List<AnimationOverride>();

	private BehaviourAnimation _defaultAnimationName;

	private float _startFallTime;

	private PlayerOneWayPlatformManager _platformManager;

	protected override void Awake()
	{
		// Stored as the fallback animation used when no override matches the previous behaviour.
		_defaultAnimationName = _animation;
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();
		if(!CanFall())
			Terminate();
	}

	protected override float CalculateVerticalModifier()
	{
		// Holding down past -0.5 adds -_downSpeedIncrease per second, so 5 × 0.02 s gives -0.1 for
		// that frame.
		return -((controller.GetNormalizedDirection(InputType.HORIZONTAL,InputType.VERTICAL).y < -0.5f ? _downSpeedIncrease : 0)) * Time.deltaTime;
	}

	protected override void InitiateInternal()
	{
		AnimationOverride animOverride = null;
		if (_manager._lastBehaviour != null)
		{
			animOverride =
				_animationOverrides.Find(p => p.fromAnimation == _manager._lastBehaviour._animation);
		}

		_animation = animOverride != null ? animOverride.overrideAnimation : _defaultAnimationName;

		if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x != 0)
			_direction = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
		else
			_direction = _lastActiveDirection;

		_lastActiveDirection = _direction;
	}

	private void FixedUpdate()
	{
		// Records when falling began. Flying counts only once vertical velocity is no longer
		// positive, and grounding resets the stamp to -1.
		if(!_manager.physicsManager.isGrounded && (!_manager.physicsManager.isFlying || _rbProxy.velocity.y <= 0))
		{
			if(_startFallTime < 0)
				_startFallTime = Time.time;
		}
		else
			_startFallTime = -1;
	}

	protected virtual bool CanFall()
	{
		// The 0.05 second grace period is skipped while all passthrough is ignored.
		if (_rbProxy.velocity.y <= 0 && _startFallTime > 0 && (Time.time - _startFallTime >= 0.05f || _platformManager._ignoreAllPassthrough) && !_manager.physicsManager.isFlying)
		{
			if(_manager.physicsManager.isGrounded)
				return false;
			if(_manager.physicsManager.GetGroundContactPoint(0.5f, 0.1f, false, -1f, null).collider == null)
				return true;
		}
		return false;
	}

	public override bool CanExecute()
	{
		return CanFall();
	}
}
