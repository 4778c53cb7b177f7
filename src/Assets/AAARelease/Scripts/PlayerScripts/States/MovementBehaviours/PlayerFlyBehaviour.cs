/*
 * Provides free flight while the FLY input is held. Raw input is clamped to unit length, and
 * vertical velocity is scaled by _verticalSpeedModifier with a per-frame gravity term added. There
 * is no deceleration, and ground snapping is switched off on entry.
 */
using UnityEngine;

public class PlayerFlyBehaviour : PlayerMoveBehaviour
{
	public BalanceDataProperty _verticalSpeedModifier;

	private PlayerOneWayPlatformManager _platformManager;

	protected override void Awake()
	{
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
	}

	protected override bool AllowUpwardMomentum()
	{
		return true;
	}

	protected override Vector2 ModifyMoveVelcoity(Vector2 velocity)
	{
		velocity.y *= (float)_verticalSpeedModifier;
		velocity.y += GameConst.WORLD_GRAVITY * Time.deltaTime;
		return velocity;
	}

	protected override void InitiateInternal()
	{
		base.InitiateInternal();
		_manager.physicsManager._snapToGround = false;
	}

	protected override void ExecuteInternal()
	{
		// isFlying is set every frame from _startMoving and cleared when the behaviour ends.
		_manager.physicsManager.isFlying = !_startMoving;
		base.ExecuteInternal();
		if(!this.controller.GetAction(InputType.FLY) && _isExecuting)
			Terminate();
	}

	protected override void TerminateInternal()
	{
		_manager.physicsManager.isFlying = false;
		base.TerminateInternal();
	}

	protected override float GetDeccelerationSpeed()
	{
		return 0;
	}

	protected override void AnimationComplete()
	{
		_isTransitionAnim = false;
		base.AnimationComplete();
	}

	protected override void UpdateDirection()
	{
		// Clamping turns a diagonal (1,1) into about (0.71,0.71) while leaving smaller stick
		// values unchanged.
		_direction = Vector2.ClampMagnitude(controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL), 1);
	}

	public override bool CanExecute()
	{
		return base.CanExecute() && this.controller.GetAction(InputType.FLY);
	}
}
