/*
 * Runs a dash move: when the dash input starts and the everlight cooldown allows it, the behaviour
 * raises its own priority, fires one impulse and stamps the cooldown. It then holds until an
 * animation event permits ending on the ground or until water is touched, and restores the
 * priority on exit.
 */
using UnityEngine;

public class PlayerDashBehaviour : BaseBehaviour
{
	public int _priorityWhenInUse = 20;

	public float _airDeccelerationSpeed = 17.0f;
	public float _groundDeccelerationSpeed = 70.0f;

	public BalanceDataProperty _initialImpulseX;
	public BalanceDataProperty _initialImpulseY;

	private bool _canEnd = false;
	private int _initialPriority;

	private EverlightCooldown _everlightCooldown;

	protected override void Awake()
	{
		base.Awake();
		_everlightCooldown = _objectRoot.GetComponentInChildren<EverlightCooldown>();
	}

	protected override void InitiateInternal()
	{
		// The priority at entry is saved so TerminateInternal can put it back; the higher
		// _priorityWhenInUse applies only while dashing.
		_initialPriority = _priority;
		_priority = _priorityWhenInUse;

		if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x != 0)
			_direction = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
		else
			_direction = _lastActiveDirection;

		// The x sign comes from _lastActiveDirection, so with _initialImpulseX 8 and a last
		// direction of (-1,0) the push is (-8, _initialImpulseY) whatever _direction became above.
		_manager.physicsManager.ApplyInternalImpulse(new Vector2(Mathf.Sign(_lastActiveDirection.x) * (float)_initialImpulseX, (float)_initialImpulseY), false);
		_everlightCooldown.LastActivationTime = Time.time;
		_canEnd = false;
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();

		// Landing ends the dash only after the CanEnd event has arrived, while touching water ends
		// it at once.
		if((_canEnd && _manager.physicsManager.isGrounded) || _manager.physicsManager.IsTouching(LayerType.WATER, true))
			Terminate();
	}

	protected override void TerminateInternal()
	{
		base.TerminateInternal();
	    _priority = _initialPriority;
	}

	protected override float GetDeccelerationSpeed()
	{
		if (!_manager.physicsManager.isGrounded)
			return _airDeccelerationSpeed;
		return _groundDeccelerationSpeed;
	}

	public override bool CanExecute()
	{
		return this.controller.GetActionStart(InputType.DASH) && _everlightCooldown.CanUseEverlight();
	}

	protected override bool AllowUpwardMomentum()
	{
		return true;
	}

	protected override void EventTriggered(string eventName, string eventArg)
	{
		if (eventName == "CanEnd")
			_canEnd = true;
	}
}
