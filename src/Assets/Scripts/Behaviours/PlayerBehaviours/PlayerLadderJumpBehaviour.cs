/*
 * Jump off a ladder, reusing the ground jump. It starts on a jump press while touching a ladder,
 * unless down input is -0.6 or less. Priority stays at the initial value while still on the ladder
 * and rising, and is raised once off it or not rising. It ends on landing. Initial speed divides
 * jump speed by gravity scale and scales sideway speed by a ratio.
 */
using UnityEngine;

public class PlayerLadderJumpBehaviour : PlayerJumpBehaviour
{
	public float _maxInitialSideSpeedRatio = 0.75f;

	protected override void InitiateInternal()
	{
		base.InitiateInternal();
		// Undoes the base class raising priority at initiation.
		_priority = _initialPriority;
	}

	protected override void ExecuteInternal()
	{
		if (!_manager.physicsManager.IsTouching(LayerType.LADDER, true) || _rbProxy.velocity.y <= 0f)
		{
			_priority = _priorityWhenUsed;
		}
		base.ExecuteInternal();
		// _isExecuting is checked because the base call may already have terminated.
		if (_manager.physicsManager.isGrounded && _isExecuting)
		{
			Terminate();
		}
	}

	protected override void SetInitialSpeed()
	{
		float horizontalInput = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x;
		// Example: sideway speed 8 with ratio 0.75 gives 6.
		float sideSpeed = Mathf.Sign(horizontalInput) * (float)_sidewaySpeed * _maxInitialSideSpeedRatio;
		float verticalSpeed = (float)_jumpSpeed / _rbProxy.gravityScale;
		if (horizontalInput == 0f)
		{
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(_rbProxy.velocity.x, verticalSpeed), ignoreExternalForce: false);
		}
		else if (Mathf.Sign(horizontalInput) != Mathf.Sign(_rbProxy.velocity.x))
		{
			// Input against the current motion takes sideSpeed. Input with it keeps the larger
			// magnitude; Mathf.Sign(0) is 1, so standing still counts as positive.
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(sideSpeed, verticalSpeed), ignoreExternalForce: false);
		}
		else
		{
			_manager.physicsManager.ApplyInternalImpulse(new Vector2(Mathf.Max(Mathf.Abs(sideSpeed), Mathf.Abs(_rbProxy.velocity.x)) * Mathf.Sign(horizontalInput), verticalSpeed), ignoreExternalForce: false);
		}
	}

	public override bool CanExecute()
	{
		if (controller.GetActionStart(InputType.JUMP) && _manager.physicsManager.IsTouching(LayerType.LADDER, true) && controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y > -0.6f)
		{
			return true;
		}
		return false;
	}
}
