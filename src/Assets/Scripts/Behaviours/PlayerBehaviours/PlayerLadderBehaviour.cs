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

	private Collider2D[] ladderColliders = new Collider2D[5];

	private RaycastHit2D[] resultsBuffer = new RaycastHit2D[5];

	private PlayerOneWayPlatformManager _platformManager;

	private const float LADDER_IN_OUT_FLEXIBLITY = 4f;

	private bool _isAI;

	private bool _slowDown;

	private float _lastExecutionTime;

	private BasePathfinder.Waypoint _endOfLadderWaypoint;

	private BasePathfinder.Waypoint _lastFailedTest;
	private Collider2D lastLadderCollider;

	protected override void Awake()
	{
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
		_isAI = _manager._controller is AdditionalPlayerController || _manager._controller is AIController;
	}

	protected override void InitiateInternal()
	{
		_isTransitionAnim = false;
		_slowDown = false;
		_manager.physicsManager.isFlying = true;
		_manager.AddBehaviourFlag(BehaviourFlag.ON_LADDER);
		_manager.TriggerBehaviourEvent(BehaviourEventType.PLAYER_REFRESH_DOUBLE_JUMP);
		float num = Time.timeSinceLevelLoad - _lastExecutionTime;
		AnimationOverride animationOverride = null;
		if (num > 0.05f && (bool)_manager._lastBehaviour)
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
		bool flag = _direction.y >= 0f;
		int num = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.LADDER, includeTriggers: true, ladderColliders);
		float num2 = float.MinValue;
		Collider2D collider2D = null;
		for (int i = 0; i < num; i++)
		{
			float num3 = (flag ? ladderColliders[i].bounds.max.y : -ladderColliders[i].bounds.min.y);
			if (num3 > num2)
			{
				num2 = num3;
				collider2D = ladderColliders[i];
			}
		}
		bool flag2 = false;
        if (collider2D != null && collider2D != lastLadderCollider)
        {
			flag2 = true;
        }
		if (_manager.pathfindingWaypoint != null && _manager.pathfindingWaypoint != _endOfLadderWaypoint && (_manager.pathfindingWaypoint != _lastFailedTest || flag2))
		{
			int num4 = Physics2D.RaycastNonAlloc(_manager.pathfindingWaypoint.position, Vector2.up, resultsBuffer, 1f, 1 << (int)LayerType.LADDER);
			bool flag3 = false;
			for (int j = 0; j < num4; j++)
			{
				if (resultsBuffer[j].collider == collider2D)
				{
					flag3 = true;
					break;
				}
			}
			if (flag3)
			{
				_endOfLadderWaypoint = _manager.pathfindingWaypoint;
			}
			else
			{
				_lastFailedTest = _manager.pathfindingWaypoint;
			}
		}
		if (collider2D != null)
		{
			Vector2 target = new Vector2(collider2D.bounds.center.x, _rbProxy.position.y);
			bool flag4 = _isAI && _manager._controller.GetActionStart(InputType.INTERACT_OPEN_DOOR);
			if (Mathf.Abs(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x) > 0.6f | flag4)
			{
				_platformManager._automaticPassthrough = false;
				float y = _manager.physicsManager._bodyCollider.bounds.min.y;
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
						float num5 = Mathf.Abs(groundContactPoint.point.y - y);
						if (Mathf.Abs(groundContactPoint2.point.y - y) < num5)
						{
							groundContactPoint = groundContactPoint2;
						}
					}
				}
				if (_endOfLadderWaypoint != null)
				{
					RaycastHit2D raycastHit2D = Physics2D.Raycast(_endOfLadderWaypoint.position, Vector2.down, 5f, (1 << (int)LayerType.WATER) | (1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
					if (raycastHit2D.collider != null)
					{
						groundContactPoint = raycastHit2D;
					}
				}
				if (groundContactPoint.collider != null)
				{
					Vector2 vector = _rbProxy.position + (groundContactPoint.point.y - y + 0.05f) * Vector2.up;
					Vector2 vector2 = _rbProxy.position - vector;
					if (vector2.magnitude > (float)_animationAdjustSpeed * Time.deltaTime)
					{
						_rbProxy.position = Vector2.MoveTowards(_rbProxy.position, vector, (float)_animationAdjustSpeed * Time.deltaTime);
					}
					else
					{
						_rbProxy.position = vector;
						_platformManager.DisablePassthrough(groundContactPoint.collider);
						_manager.physicsManager.CheckGroundedEvent(forceGrounded: true);
						Terminate();
					}
				}
			}
			else
			{
				_platformManager._automaticPassthrough = _manager.physicsManager._bodyCollider.bounds.min.y - collider2D.bounds.min.y > 0.5f;
			}
			float y2 = (_manager._controller.IsPlayerControlled() ? _manager.physicsManager._bodyCollider.bounds.max.y : _manager.physicsManager._bodyCollider.bounds.center.y);
			if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0.6f && collider2D.bounds.max.y > y2)
			{
				if (!_isTransitionAnim)
				{
					_animation = _climbLeftAnimation;
				}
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
				if (_manager.physicsManager.isGrounded && _manager.physicsManager._bodyCollider.bounds.min.y - collider2D.bounds.min.y < 0.5f || controller.GetActionStart(InputType.JUMP))
				{
					Terminate();
				}
				else
				{
					if (!_isTransitionAnim)
					{
						_animation = ((_optionalSlideAnimation.clipId == -1) ? _climbLeftAnimation : _optionalSlideAnimation);
						if (collider2D.CompareTag("PreventLadderSliding"))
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
		_slowDown = false;
	}

	protected override void TerminateInternal()
	{
		_manager.physicsManager.isFlying = false;
		_platformManager._automaticPassthrough = false;
		_manager.RemoveBehaviourFlag(BehaviourFlag.ON_LADDER);
		_lastExecutionTime = Time.timeSinceLevelLoad;
	}

	public override bool CanExecute()
	{
		if (_manager.physicsManager.IsTouching(LayerType.LADDER, true))
		{
			int currentlyTouchingColliders = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.LADDER, includeTriggers: true, ladderColliders);
			for (int i = 0; i < currentlyTouchingColliders; i++)
			{
				Collider2D collider2D = ladderColliders[i];
				if ((bool)collider2D)
				{
					if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0.6f && collider2D.bounds.max.y > _manager.physicsManager._bodyCollider.bounds.max.y + 0.9f)
					{
						return true;
					}
					if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y <= -0.6f && _manager.physicsManager.isGrounded && collider2D.bounds.min.y < _manager.physicsManager._bodyCollider.bounds.min.y - 1f)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
