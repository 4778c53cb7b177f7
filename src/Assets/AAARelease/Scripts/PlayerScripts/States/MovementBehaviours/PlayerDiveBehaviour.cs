/*
 * Handles diving at the water surface. The player's velocity is held against the boat's speed
 * while a dive animation plays for _diveTime seconds of normal time. A resurface animation is then
 * picked, depending on whether a treasure was touched at the start, and the behaviour ends when
 * either resurface clip finishes. Treasure contents are collected when the timer runs out, either
 * spawned through the treasure's spawner or added straight to the inventory and logged.
 */
using UnityEngine;

public class PlayerDiveBehaviour : BaseBehaviour
{
	public BehaviourAnimation _diveAnimation;
	public BehaviourAnimation _resurfaceAnimation;
	public BehaviourAnimation _resurfaceWithTreasureAnimation;

	[Tooltip("The duration for which the player will dive")]
	public float _diveTime;

	public LayerType _treaureCollisionLayer;
	[Tooltip("Used to activate water behaviours at a different y value from the surface of the water.")]
	public float _waterHeightOffset;

	private DivingTreasure _treasure;

	private float _timeRemaining;
	private float _lastTime;

	protected override void InitiateInternal()
	{
		_lastTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
		_manager.physicsManager.isFlying = true;
		// Velocity is set to the negated boat speed, or to zero when there is no boat movement
		// manager.
		float boatSpeed = GameUtil.BoatMovementManager == null ? 0 : -GameUtil.BoatMovementManager.currentBoatSpeed;
		_manager.physicsManager.ChangeVelocityInternal(new Vector2(boatSpeed, 0));
		// Subscribed here and removed in TerminateInternal, so the callback only acts during a
		// dive.
		_animator.AnimationCompleted += AnimationCompletedCallback;
		_animation = _diveAnimation;
		_terminateOnAnimationEnd = false;
		_timeRemaining = _diveTime;

		// The treasure is read once at entry, so one touched later in the dive is not collected.
		this._treasure = _manager.physicsManager.GetCurrentlyTouchingComponent<DivingTreasure>(_treaureCollisionLayer, true);
		base.InitiateInternal();
	}

	public override bool CanBeInterrupted()
	{
		return false;
	}

	private void AnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip == _animator.GetClipById(_resurfaceWithTreasureAnimation.clipId) || clip == _animator.GetClipById(_resurfaceAnimation.clipId))
		{
			Terminate();
		}
	}

	protected override void ExecuteInternal()
	{
		// Once a resurface animation has been chosen this returns early, so the collection block
		// runs a single time.
		if(_animation != _diveAnimation)
			return;
		float boatSpeed = GameUtil.BoatMovementManager == null ? 0 : -GameUtil.BoatMovementManager.currentBoatSpeed;
		_manager.physicsManager.ChangeVelocityInternal(new Vector2(boatSpeed, 0));
		if(_timeRemaining <= 0)
		{
			if(_treasure != null)
			{ 
				_animation = _resurfaceWithTreasureAnimation;
				if(_treasure._spawner != null)
					_treasure._spawner.SpawnGroup(_treasure.Collect());
				else
				{
					foreach(ItemData item in _treasure.Collect())
					{
						_manager._character._inventory.AddItem(item, 1, false);
						GameUtil.ActivityLog.SendItemCollectMessage(item, 1);
					}
				}
			}
			else
				_animation = _resurfaceAnimation;
		}
		else
		{
			float currentTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
			// Elapsed time is taken from GameUtil's NORMAL_TIME clock rather than Time.deltaTime.
			_timeRemaining -= currentTime - _lastTime;
			_lastTime = currentTime;
		}
	}

	protected override void TerminateInternal()
	{
		_manager.physicsManager.isFlying = false;
		_animator.AnimationCompleted -= AnimationCompletedCallback;
		base.TerminateInternal();
	}

	public override bool CanExecute()
	{
		if(_manager.physicsManager.IsTouching(LayerType.WATER, true))
		{
			Collider2D watercollider = _manager.physicsManager.GetCurrentlyTouchingCollider(LayerType.WATER, true);
			if(watercollider == null)
				return false;
			// The dive is allowed only inside a thin band at the surface: with the collider top at
			// 5 and offset 0, y must lie between 4.75 and 5.001.
			float waterHeight = watercollider.bounds.max.y + _waterHeightOffset;
			
			return this.controller.GetActionStart(InputType.JUMP)
				&& this.controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) == Vector2.down
				&& _manager.physicsManager.position.y <= waterHeight + 0.001f
				&& _manager.physicsManager.position.y >= waterHeight - 0.25f;
		}
		return false;
	}
}
