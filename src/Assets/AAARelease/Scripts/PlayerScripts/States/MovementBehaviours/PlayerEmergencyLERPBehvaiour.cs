/*
 * Moves the player to _manager.behaviourTarget without physics when the EMERGENCY_LERP flag is set
 * and the character is not player controlled. The rigidbody is taken out of simulation and the
 * feet slide toward the target at _speed each frame. On arrival within 0.1 units, physics is
 * restored and the player is placed on the ground below.
 */
using UnityEngine;

public class PlayerEmergencyLERPBehvaiour : PlayerMoveBehaviour {

	private PlayerOneWayPlatformManager _platformManager;
	private Rigidbody2D _rb;

	protected override void Awake() {
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
		_rb = _manager.physicsManager.GetComponentInChildren<Rigidbody2D>();
	}

	protected override bool AllowUpwardMomentum() {
		return true;
	}
	
	protected override void InitiateInternal()
	{
		_manager.RemoveBehaviourFlag(BehaviourFlag.EMERGENCY_LERP);

		base.InitiateInternal();
		_rb.simulated = false;
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();
		// Physics velocity is kept at zero, so only the MoveTowards in Update moves the body.
		_manager.physicsManager.ChangeVelocityInternal(Vector2.zero);
		if(Vector2.Distance(_manager.physicsManager.feetPosition, _manager.behaviourTarget) <= 0.1f)
			Terminate();
	}

	void Update()
	{
		if(_isExecuting)
			_manager.physicsManager.feetPosition = Vector2.MoveTowards(_manager.physicsManager.feetPosition, _manager.behaviourTarget, (float)_speed * (Time.inFixedTimeStep ? Time.fixedDeltaTime : Time.deltaTime));
	}

	protected override void TerminateInternal()
	{
		base.TerminateInternal();
		_rb.simulated = true;
		RaycastHit2D hit = _manager.physicsManager.GetGroundContactPoint(0.0001f, 1f, false, -1f, null);
		if(hit.collider != null)
		{
			// The player is grounded 0.01 above the hit point, and passthrough is disabled for
			// that platform.
			_rbProxy.groundPosition = new Vector2(_rbProxy.position.x, hit.point.y + 0.01f);
			_platformManager.DisablePassthrough(hit.collider);
		}
	}

	protected override void UpdateDirection()
	{
		_direction = (_manager.behaviourTarget - _rbProxy.position).normalized;
	}

	public override bool CanExecute()
	{
		// Player control clears the flag, so a pending emergency move is dropped rather than kept
		// for later.
		if (_manager._controller.IsPlayerControlled()) {
			_manager.RemoveBehaviourFlag(BehaviourFlag.EMERGENCY_LERP);
			return false;
		}
		return _manager.HasBehaviourFlags(BehaviourFlag.EMERGENCY_LERP) && !_manager._controller.IsPlayerControlled();
	}
}
