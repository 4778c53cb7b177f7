/*
 * Lets a falling player catch the top of a passthrough platform. CanExecute probes for a flat
 * passthrough surface and keeps the hit. InitiateInternal stops vertical motion, sets flying and
 * links the player to a moving platform if there is one. ExecuteInternal holds the player on that
 * same surface with sideways movement, and the GrabEnd animation event sets the player down on it.
 */
using UnityEngine;

public class PlayerGrabLedgeBehaviour : BaseBehaviour 
{
	public BalanceDataProperty _horizontalSpeed;
	public BalanceDataProperty _horiztonalAcceleration;
	
	public BalanceDataProperty _allowedGroundOverlap;

	public BalanceDataProperty _animationAdjustSpeed;

	private RaycastHit2D _canExecuteGroundHit;

	private RaycastHit2D _groundHit;

	private MovingPlatform.MovingPlatformInternal _movingPlatform;
	private PlayerOneWayPlatformManager _platformManager;

	protected override void Awake()
	{
		base.Awake();
		_platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
	}

	protected override void InitiateInternal()
	{
		_manager.physicsManager.isFlying = true;
		_manager.physicsManager.ChangeVelocityInternal(new Vector2(_rbProxy.velocity.x, 0));
		// Uses the hit from the last CanExecute call, so CanExecute must run right before
		// initiating.
		_groundHit = this._canExecuteGroundHit;
		if (this._groundHit.rigidbody != null)
		{
			_movingPlatform = _groundHit.rigidbody.GetComponent<MovingPlatform.MovingPlatformInternal>();
			if (_movingPlatform)
				_movingPlatform.AddLinkedObject(_manager._character.GetComponent<Rigidbody2D>());
		}

	}

	protected override void TerminateInternal()
	{
		base.TerminateInternal();
		if (_movingPlatform)
		{
			_movingPlatform.RemoveLinkedObject(_manager._character.GetComponent<Rigidbody2D>());
			_movingPlatform = null;
		}
		_manager.physicsManager.isFlying = false;
	}

	protected override void ExecuteInternal()
	{
		if (_groundHit.collider == null)
		{
			Terminate();
			return;
		}

		// The probe is repeated only against the grabbed collider; if that collider is lost, the
		// grab ends.
		_groundHit = _manager.physicsManager.GetPassthroughContactPoint(0.0001f, (float)_allowedGroundOverlap, false, 0.001f, _groundHit.collider);

		if (_groundHit.collider != null)
		{
			Vector2 platformPoint = _groundHit.point;

			if (_manager.physicsManager.isFlying)
			{
				float yPosition = Mathf.MoveTowards(_rbProxy.position.y, platformPoint.y, (float)_animationAdjustSpeed * Time.deltaTime);
				_rbProxy.position = new Vector2(_rbProxy.position.x, platformPoint.y);
			}

			_direction = new Vector2(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x, 0);
			if(_direction.sqrMagnitude != 0)
				_direction.Normalize();

			// Horizontal speed moves toward _horizontalSpeed times the input at
			// _horiztonalAcceleration per second: with an acceleration of 10 and 0.02 s frames, it
			// changes by 0.2 per frame.
			float horizontalSpeed = Mathf.MoveTowards(_rbProxy.velocity.x, (float)_horizontalSpeed * _direction.x, (float)_horiztonalAcceleration * Time.deltaTime);
			_manager.physicsManager.ChangeVelocityInternal(new Vector2(horizontalSpeed, 0));

		}
		else
		{
			Terminate();
		}
	}

	public override bool CanExecute()
	{
		Vector2 dir = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);

		// Allowed while falling with input pushed up past 0.6 or near neutral (y above -0.2 and
		// |x| under 0.3); pushing sideways or down skips the grab.
		if (!_manager.physicsManager.isGrounded && _rbProxy.velocity.y < 0 && (dir.y > 0.6f || (dir.y > -0.2f && Mathf.Abs(dir.x) < 0.3f)))
		{
			_canExecuteGroundHit = _manager.physicsManager.GetPassthroughContactPoint(0.0001f, (float)_allowedGroundOverlap, false, 0.001f, null);

			// A normal with |x| over 0.1 marks a sloped or side surface, which is rejected.
			if(_canExecuteGroundHit.collider == null || Mathf.Abs(_canExecuteGroundHit.normal.x) > 0.1f)
				return false;
			
			return true;
		}
		return false;
	}

	protected override void EventTriggered(string eventName, string eventArg)
	{
		if(eventName == "GrabEnd")
		{
			_manager.physicsManager.isFlying = false;

			_groundHit = _manager.physicsManager.GetPassthroughContactPoint(0.0001f, (float)_allowedGroundOverlap, false, -1f, _groundHit.collider);
			if (_groundHit.collider != null)
			{
				Vector2 platformPoint = _groundHit.point;
				Rigidbody2D colliderRB = _groundHit.collider.GetComponent<Rigidbody2D>();
				// Ground is placed 0.01 above the platform point plus one physics step of the
				// platform's velocity: a platform rising at 2 with a 0.02 step adds 0.04.
				_rbProxy.groundPosition = new Vector2(_rbProxy.position.x, platformPoint.y + 0.01f) +
				                          (colliderRB ? colliderRB.velocity * Time.fixedDeltaTime : Vector2.zero);
			}
			_platformManager.DisablePassthrough(_groundHit.collider);
		}
	}
}
