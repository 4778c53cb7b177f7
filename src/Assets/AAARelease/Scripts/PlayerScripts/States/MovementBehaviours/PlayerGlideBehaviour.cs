/*
 * Turns a fall into a glide while jump is held. Vertical speed is blended along _startLerpCurve,
 * over _startLerpTime seconds, from the speed at entry toward a target. The target eases toward
 * -_fallSpeed and is raised by any AirDraft among the touching colliders, and a sudden rise
 * restarts the blend. Turning plays _glideTurnAnimation before the loop, and releasing jump or
 * landing ends the glide.
 */
using UnityEngine;

public class PlayerGlideBehaviour : PlayerFallBehaviour 
{
	public BalanceDataProperty _fallSpeed;
	public BehaviourAnimation _glideLoopAnimation;
	public BehaviourAnimation _glideTurnAnimation;
	[Tooltip("Need a curve from 0 to 1")]
	public AnimationCurve _startLerpCurve;
	public float _startLerpTime = 0.5f;

	/// <summary>
	/// Reused each frame as the buffer for the touching-collider query.
	/// </summary>
	private Collider2D[] _currentlyTouching = new Collider2D[20];

	private float _activeHorizontalDirection;

	private float _activeSpeed;
	private float _previousSpeed;
	private float _startVertcialSpeed;
	private float _startLerpTimer;

	protected override void InitiateInternal()
	{
		_manager.physicsManager.isFlying = true;
		_startLerpTimer = 0f;
		_startVertcialSpeed = _rbProxy.velocity.y;
		base.InitiateInternal();
		_activeHorizontalDirection = _lastActiveDirection.x;
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();
		if(!controller.GetAction(InputType.JUMP))
		{
			Terminate();
			return;
		}

		UpdateActiveSpeed();
		
		if (_direction.x != 0 && Mathf.Sign(_direction.x) != Mathf.Sign(_activeHorizontalDirection))
		{
			_activeHorizontalDirection = _direction.x;
			if (_animation != _glideTurnAnimation)
				_animation = _glideTurnAnimation;
			else if (_glideTurnAnimation != _glideLoopAnimation)
				_restartAnim = true;
		}
		Vector2 glideVelocity = _rbProxy.velocity;
		// With the timer halfway, for example 0.25 of 0.5, the y speed is Lerp(start, target,
		// curve(0.5)); with a curve running from 0 to 1, the blend ends on the target.
		glideVelocity.y = Mathf.Lerp(_startVertcialSpeed, _activeSpeed, _startLerpCurve.Evaluate(_startLerpTimer / _startLerpTime));
		_manager.physicsManager.ApplyExternalImpulse(glideVelocity);
		_startLerpTimer = Mathf.MoveTowards(_startLerpTimer, _startLerpTime, Time.deltaTime);
	}

	protected override float CalculateVerticalModifier()
	{
		return 0;
	}

	private void UpdateActiveSpeed()
	{
		_previousSpeed = _activeSpeed;
		// Before the glide is executing, the target is set straight to -_fallSpeed; afterwards it
		// changes by at most WORLD_GRAVITY × 0.35 per second.
		_activeSpeed = _isExecuting ? Mathf.MoveTowards(_activeSpeed, -(float)_fallSpeed, GameConst.WORLD_GRAVITY * 0.35f * Time.deltaTime) : -(float)_fallSpeed;

		int count = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.COLLIDE_PLAYER_ONLY, true, _currentlyTouching);

		for (int i = 0; i < count; i++)
		{
			AirDraft draft = _currentlyTouching[i].GetComponent<AirDraft>();

			if (draft)
				_activeSpeed = Mathf.Max(_activeSpeed, draft.GetGlideSpeed(_rbProxy.position));
		}


		_activeSpeed = _isExecuting ? _activeSpeed : -(float)_fallSpeed;

		// A rise larger than one normal step, such as entering a draft, restarts the blend from
		// the current velocity.
		if (_activeSpeed - _previousSpeed > GameConst.WORLD_GRAVITY * 0.35f * Time.deltaTime)
		{
			_startLerpTimer = 0f;
			_startVertcialSpeed = _rbProxy.velocity.y;
		}
	}

	protected override void AnimationComplete()
	{
		if (_animation != _glideLoopAnimation)
			_animation = _glideLoopAnimation;
		else
			base.AnimationComplete();
	}

	protected override void TerminateInternal()
	{
		_manager.physicsManager.isFlying = false;
		base.TerminateInternal();
	}

	protected override bool CanFall()
	{
		// Replaces the fall checks: a glide continues for as long as the player is off the ground.
		return !_manager.physicsManager.isGrounded;
	}

	public override bool CanExecute()
	{
		return 
            base.CanExecute() && 
            controller.GetAction(InputType.JUMP) && 
            !_manager.HasBehaviourFlags(BehaviourFlag.MIGHT_BOUNCE_SOON) && 
            controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y > -0.6f &&
            !_manager.physicsManager.isCloseToCeiling &&
			_rbProxy.velocity.y < -GameConst.WORLD_GRAVITY * 0.15f;
	}
}
