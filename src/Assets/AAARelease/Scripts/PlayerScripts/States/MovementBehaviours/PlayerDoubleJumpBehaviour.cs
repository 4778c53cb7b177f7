/*
 * Adds an air jump on top of the normal jump. It requires the player to have been airborne for
 * _airTimeRequired seconds and is spent on use. It is given back on landing or by a
 * PLAYER_REFRESH_DOUBLE_JUMP behaviour event.
 */
using UnityEngine;
using System;

public class PlayerDoubleJumpBehaviour : PlayerJumpBehaviour
{
	public float _airTimeRequired = 1;

	public float _maxInitialSideSpeedRatio = 0.75f;

	private bool _canDoubleJump = true;

	private float _airTimeTimer = 0;

	private void Start()
	{
		_manager.physicsManager.ReachedGround += ReachedGround;
		_manager.BehaviourEvent += RefreshDoubleJump;
	}

	public void FixedUpdate()
	{
		// Air time is counted in physics steps and reset to zero whenever the player is grounded.
		if(_manager.physicsManager.isGrounded)
			_airTimeTimer = 0;
		else
			_airTimeTimer += Time.fixedDeltaTime;
	}

	protected override void InitiateInternal()
	{
		base.InitiateInternal();
		_canDoubleJump = false;
	}

	private void RefreshDoubleJump(BehaviourEventType behaviourEvent)
	{
		if (behaviourEvent == BehaviourEventType.PLAYER_REFRESH_DOUBLE_JUMP)
			_canDoubleJump = true;
	}

	protected override void SetInitialSpeed()
	{
		float dirX = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
		float maxSidwaysVelocity = Mathf.Sign(dirX) * (float)_sidewaySpeed * _maxInitialSideSpeedRatio;

		// The jump speed is divided by gravityScale: a jump speed of 10 with a scale of 2 gives an
		// upward impulse of 5.
		float gravityAdjustedJumpSpeed = ((float)_jumpSpeed / (_rbProxy.gravityScale));

		// No input keeps the current x velocity, and input against the current motion snaps to the
		// capped side speed. Input along the motion keeps whichever is larger, so with a cap of 6
		// (8 × 0.75) and a current speed of 9 the jump keeps 9.
		if (dirX == 0 || _maxInitialSideSpeedRatio == 0)
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(_rbProxy.velocity.x, gravityAdjustedJumpSpeed), false);
		else if (Mathf.Sign(dirX) != Mathf.Sign(_rbProxy.velocity.x))
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(maxSidwaysVelocity, gravityAdjustedJumpSpeed), false);
		else
			_manager.physicsManager.ApplyInternalImpulse(new Vector2((Mathf.Max(Math.Abs(maxSidwaysVelocity), Math.Abs(_rbProxy.velocity.x)) * Mathf.Sign(dirX)), gravityAdjustedJumpSpeed), false);
	}

	public void ReachedGround()
	{
		_canDoubleJump = true;
	}

	public override bool CanExecute()
	{
		if (this.controller.GetActionStart(InputType.JUMP) 
			&& !_manager.HasBehaviourFlags(BehaviourFlag.MIGHT_BOUNCE_SOON)
			&& _airTimeTimer >= _airTimeRequired 
			&& _canDoubleJump
			&& !_manager.physicsManager.isTouchingWall)
		{
			// Holding straight down right after a zipline blocks the double jump.
			if(this.controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) == Vector2.down && _manager._lastBehaviour is PlayerZiplineBehaviour)
				return false;
            return true;
		}
		return false;
	}
}
