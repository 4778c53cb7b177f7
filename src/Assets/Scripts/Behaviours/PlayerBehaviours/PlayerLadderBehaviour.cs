/*
 * Ladder climbing. CanExecute starts it with up input when a touched ladder reaches 0.9 above the
 * head, or with down input while grounded when it reaches 1 below the feet. InitiateInternal sets
 * flying, the ladder flag and passthrough, and may play an in-animation. ExecuteInternal picks the
 * ladder reaching farthest in the climb direction and tracks the pathfinding waypoint at the
 * ladder's end. A sideways exit eases the character onto nearby ground and ends the climb;
 * otherwise it climbs, slides or idles while centring on the ladder. TerminateInternal undoes the
 * flags and records the time.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerLadderBehaviour : BaseBehaviour
{
	public BalanceDataProperty _climbSpeed;

	public BalanceDataProperty _slideSpeed;

	public BalanceDataProperty _animationAdjustSpeed;

	public BehaviourAnimation _climbLeftAnimation;

	public BehaviourAnimation _climbRightAnimation;

	public BehaviourAnimation _idleLeftAnimation;

	public BehaviourAnimation _idleRightAnimation;

	public BehaviourAnimation _optionalSlideAnimation;

	[Tooltip("Animation wih a priority under 0 will be more important than the turn animation")]
	public List<AnimationOverride> _inAnimationOverrides = new List<AnimationOverride>();

	[Tooltip("For spirits with long InAnimation transitions")]
	public bool _slowDownDuringInAnimation;

	/// <summary>
	/// Reused query buffers of five entries each.
	/// </summary>
	private Collider2D[] ladderColliders = new Collider2D[5];

	private RaycastHit2D[] resultsBuffer = new RaycastHit2D[5];

	private PlayerOneWayPlatformManager _platformManager;

	private const float LADDER_IN_OUT_FLEXIBLITY = 4f;

	private bool _isAI;

	private bool _slowDown;

	private float _lastExecutionTime;

	private BasePathfinder.Waypoint _endOfLadderWaypoint;

	/// <summary>
	/// Waypoint whose ladder raycast failed; it is not retested until the waypoint or ladder
	/// collider changes.
	/// </summary>
	private BasePathfinder.Waypoint _lastFailedTest;
	private Collider2D lastLadderCollider;

	protected override void Awake()
	{
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
		// Only these two controller types count as AI, which enables the door-action exit.
		_isAI = _manager._controller is AdditionalPlayerController || _manager._controller is AIController;
	}

	protected override void InitiateInternal()
	{
		_isTransitionAnim = false;
		_slowDown = false;
		_manager.physicsManager.isFlying = true;
		_manager.AddBehaviourFlag(BehaviourFlag.ON_LADDER);
		_manager.TriggerBehaviourEvent(BehaviourEventType.PLAYER_REFRESH_DOUBLE_JUMP);
		float timeSinceLastExecution = Time.timeSinceLevelLoad - _lastExecutionTime;
		AnimationOverride animationOverride = null;
		// The in-animation override is used only if more than 0.05 s passed since the last climb
		// ended, so an immediate regrab skips it.
		if (timeSinceLastExecution > 0.05f && (bool)_manager._lastBehaviour)
		{
			animationOverride = _inAnimationOverrides.Find((AnimationOverride p) => p.fromAnimation == _manager._lastBehaviour._animation);
		}
		if (animationOverride != null)
		{
			_animation = animationOverride.overrideAnimation;
			_isTransitionAnim = true;
			if (_slowDownDuringInAnimation)
			{
				_slowDown = true;
			}
		}
		else
		{
			_animation = _climbLeftAnimation;
		}
		_platformManager.EnablePassthrough();
		_endOfLadderWaypoint = _manager.pathfindingWaypoint;
	}

	protected override void ExecuteInternal()
	{
		_lastActiveDirection = (_direction = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL));
		// Zero vertical input counts as climbing up.
		bool climbingUp = _direction.y >= 0f;
		int ladderCount = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.LADDER, includeTriggers: true, ladderColliders);
		float bestExtent = float.MinValue;
		Collider2D ladderCollider = null;
		for (int i = 0; i < ladderCount; i++)
		{
			// Going up, the highest top wins; going down, the lowest bottom wins, through the
			// negation.
			float extent = (climbingUp ? ladderColliders[i].bounds.max.y : -ladderColliders[i].bounds.min.y);
			if (extent > bestExtent)
			{
				bestExtent = extent;
				ladderCollider = ladderColliders[i];
			}
		}
		bool changedLadder = false;
        // A ladder collider differing from lastLadderCollider lets a previously failed waypoint be
        // tested again.
        if (ladderCollider != null && ladderCollider != lastLadderCollider)
        {
			changedLadder = true;
        }
		if (_manager.pathfindingWaypoint != null && _manager.pathfindingWaypoint != _endOfLadderWaypoint && (_manager.pathfindingWaypoint != _lastFailedTest || changedLadder))
		{
			// Casts 1 unit up from the waypoint on the ladder layer; a hit on the chosen ladder
			// marks that waypoint as the ladder's end.
			int hitCount = Physics2D.RaycastNonAlloc(_manager.pathfindingWaypoint.position, Vector2.up, resultsBuffer, 1f, 1 << (int)LayerType.LADDER);
			bool waypointReachesLadder = false;
			for (int j = 0; j < hitCount; j++)
			{
				if (resultsBuffer[j].collider == ladderCollider)
				{
					waypointReachesLadder = true;
					break;
				}
			}
			if (waypointReachesLadder)
			{
				_endOfLadderWaypoint = _manager.pathfindingWaypoint;
			}
			else
			{
				_lastFailedTest = _manager.pathfindingWaypoint;
			}
		}
		if (ladderCollider != null)
		{
			Vector2 target = new Vector2(ladderCollider.bounds.center.x, _rbProxy.position.y);
			// AI controllers can request an exit with the door action.
			bool aiRequestsExit = _isAI && _manager._controller.GetActionStart(InputType.INTERACT_OPEN_DOOR);
			if (Mathf.Abs(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x) > 0.6f | aiRequestsExit)
			{
				_platformManager._automaticPassthrough = false;
				float feetY = _manager.physicsManager._bodyCollider.bounds.min.y;
				// Two ground probes; the one whose hit lies vertically nearer the feet is kept.
				RaycastHit2D groundContactPoint = _manager.physicsManager.GetGroundContactPoint(0.2f, 4f);
				RaycastHit2D groundContactPoint2 = _manager.physicsManager.GetGroundContactPoint(4f, 0.2f);
				if (groundContactPoint2.collider != null)
				{
					if (groundContactPoint.collider == null)
					{
						groundContactPoint = groundContactPoint2;
					}
					else
					{
						float currentGroundDistance = Mathf.Abs(groundContactPoint.point.y - feetY);
						if (Mathf.Abs(groundContactPoint2.point.y - feetY) < currentGroundDistance)
						{
							groundContactPoint = groundContactPoint2;
						}
					}
				}
				if (_endOfLadderWaypoint != null)
				{
					// Ground found within 5 units below the end waypoint, on water, level bound or
					// passthrough, overrides the probe result.
					RaycastHit2D groundBelowWaypoint = Physics2D.Raycast(_endOfLadderWaypoint.position, Vector2.down, 5f, (1 << (int)LayerType.WATER) | (1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
					if (groundBelowWaypoint.collider != null)
					{
						groundContactPoint = groundBelowWaypoint;
					}
				}
				if (groundContactPoint.collider != null)
				{
					// Places the feet 0.05 above the contact; for example, feet at 2.0 and ground
					// at 1.5 means moving down 0.45.
					Vector2 standPosition = _rbProxy.position + (groundContactPoint.point.y - feetY + 0.05f) * Vector2.up;
					Vector2 offset = _rbProxy.position - standPosition;
					// Moves at most adjustSpeed * dt per frame; within one step it snaps, disables
					// passthrough for that ground, forces grounded and terminates.
					if (offset.magnitude > (float)_animationAdjustSpeed * Time.deltaTime)
					{
						_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, standPosition, (float)_animationAdjustSpeed * Time.deltaTime);
					}
					else
					{
						_rbProxy.position = standPosition;
						_platformManager.DisablePassthrough(groundContactPoint.collider);
						_manager.physicsManager.CheckGroundedEvent(forceGrounded: true);
						Terminate();
					}
				}
			}
			else
			{
				// Automatic passthrough stays on while the feet are more than 0.5 above the ladder
				// bottom.
				_platformManager._automaticPassthrough = _manager.physicsManager._bodyCollider.bounds.min.y - ladderCollider.bounds.min.y > 0.5f;
			}
			// Players compare the top of the body, AI the centre; climbing continues while the
			// ladder top is above that point.
			float climbReferenceY = (_manager._controller.IsPlayerControlled() ? _manager.physicsManager._bodyCollider.bounds.max.y : _manager.physicsManager._bodyCollider.bounds.center.y);
			if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0.6f && ladderCollider.bounds.max.y > climbReferenceY)
			{
				if (!_isTransitionAnim)
				{
					_animation = _climbLeftAnimation;
				}
				// During a slowed in-animation the character drifts down at 10% of climb speed and
				// centres at 10% speed. This lasts until the transition clip is the climb clip or
				// AnimationComplete clears it.
				if (_slowDown)
				{
					if (_isTransitionAnim && _animation == _climbLeftAnimation)
					{
						_isTransitionAnim = false;
						_slowDown = false;
					}
					_manager.physicsManager.ChangeVelocityInternal(Vector2.down * (float)_climbSpeed * 0.1f);
					_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, target, (float)_animationAdjustSpeed * Time.deltaTime * 0.1f);
				}
				else
				{
					_manager.physicsManager.ChangeVelocityInternal(Vector2.up * (float)_climbSpeed);
					_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, target, (float)_animationAdjustSpeed * Time.deltaTime);
				}
			}
			else if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y <= -0.6f)
			{
				// Ends when grounded within 0.5 of the ladder bottom, or on any jump press.
				if (_manager.physicsManager.isGrounded && _manager.physicsManager._bodyCollider.bounds.min.y - ladderCollider.bounds.min.y < 0.5f || controller.GetActionStart(InputType.JUMP))
				{
					Terminate();
				}
				else
				{
					if (!_isTransitionAnim)
					{
						// Clip id -1 means no slide clip is set; the PreventLadderSliding tag also
						// forces the climb clip.
						_animation = ((_optionalSlideAnimation.clipId == -1) ? _climbLeftAnimation : _optionalSlideAnimation);
						if (ladderCollider.CompareTag("PreventLadderSliding"))
						{
							_animation = _climbLeftAnimation;
						}
					}
					if (_slowDown)
					{
						if (_isTransitionAnim && _animation == _climbLeftAnimation)
						{
							_isTransitionAnim = false;
							_slowDown = false;
						}
						_manager.physicsManager.ChangeVelocityInternal(Vector2.down * (float)_slideSpeed * 0.1f);
						_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, target, (float)_animationAdjustSpeed * Time.deltaTime * 0.1f);
					}
					else
					{
						_manager.physicsManager.ChangeVelocityInternal(Vector2.down * (float)_slideSpeed);
						_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, target, (float)_animationAdjustSpeed * Time.deltaTime);
					}
				}
			}
			else
			{
				// Without enough vertical input the character stops and is no longer centred.
				_animation = _idleLeftAnimation;
				_manager.physicsManager.ChangeVelocityInternal(Vector2.zero);
			}
		}
		else
		{
			Terminate();
		}
	}

	protected override void AnimationComplete()
	{
		if (_isTransitionAnim)
		{
			_isTransitionAnim = false;
		}
		// Any completed clip clears the slowdown.
		_slowDown = false;
	}

	protected override void TerminateInternal()
	{
		_manager.physicsManager.isFlying = false;
		_platformManager._automaticPassthrough = false;
		_manager.RemoveBehaviourFlag(BehaviourFlag.ON_LADDER);
		// Read by InitiateInternal's 0.05 s regrab check.
		_lastExecutionTime = Time.timeSinceLevelLoad;
	}

	public override bool CanExecute()
	{
		if (_manager.physicsManager.IsTouching(LayerType.LADDER, true))
		{
			int ladderCount = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.LADDER, includeTriggers: true, ladderColliders);
			for (int i = 0; i < ladderCount; i++)
			{
				Collider2D ladderCollider = ladderColliders[i];
				if ((bool)ladderCollider)
				{
					if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0.6f && ladderCollider.bounds.max.y > _manager.physicsManager._bodyCollider.bounds.max.y + 0.9f)
					{
						return true;
					}
					if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y <= -0.6f && _manager.physicsManager.isGrounded && ladderCollider.bounds.min.y < _manager.physicsManager._bodyCollider.bounds.min.y - 1f)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
