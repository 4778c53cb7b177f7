/*
 * Jump variant for landing on a BouncingSurface. CanExecute scans the ground contacts for such a
 * surface and stores it for the later steps. A fast enough landing makes it an automatic bounce,
 * sized from the pre-physics falling speed; otherwise the usual jump rules apply. Pressing jump
 * within _jumpButtonTolerance of the bounce adds a bonus once. While falling, a ray ahead sets or
 * clears MIGHT_BOUNCE_SOON.
 */
using UnityEngine;

public class PlayerBounceBehaviour : PlayerJumpBehaviour
{
    public float _jumpButtonTolerance = 0.3f;
    public BalanceDataProperty _autoJumpTreshold;
    public BalanceDataProperty _autoJumpButtonBonus;
    public BalanceDataProperty _maxBounceSpeed;
    /// <summary>
    /// Fixed buffer: only the first 5 contacts are checked.
    /// </summary>
    private ContactPoint2D[] _groundContacts = new ContactPoint2D[5];
    private bool _isAutoJump;
    private BouncingSurface _bounceSurface;
    private bool _appliedBonusSpeed;
    private float _startTime;
    private float _lastButtonDownTime;
    protected override void InitiateInternal()
    {
        _manager.TriggerBehaviourEvent(BehaviourEventType.PLAYER_REFRESH_DOUBLE_JUMP);
        _appliedBonusSpeed = false;
        _startTime = Time.time;
        _bounceSurface.StartBounce();
        base.InitiateInternal();
    }

    protected override void ExecuteInternal()
    {
        base.ExecuteInternal();
        UpdateBounceSoonFlag();
        // The bonus needs an automatic bounce started within the tolerance and a jump press within
        // the tolerance. Because the press time is recorded separately in FixedUpdate, a press
        // slightly before landing also counts.
        if (_isAutoJump && !_appliedBonusSpeed && Time.time - _startTime <= _jumpButtonTolerance && Time.time - _lastButtonDownTime <= _jumpButtonTolerance)
        {
            _appliedBonusSpeed = true;
            // The bonus is capped at _maxBounceSpeed.
            _manager.physicsManager.ApplyInternalImpulse(new Vector2(_manager.physicsManager.velocity.x, Mathf.Min(_manager.physicsManager.velocity.y + (float) _autoJumpButtonBonus, _maxBounceSpeed)));
        }
    }

    protected override void TerminateInternal()
    {
        _manager.RemoveBehaviourFlag(BehaviourFlag.MIGHT_BOUNCE_SOON);
        base.TerminateInternal();
    }

    protected override void SetInitialSpeed()
    {
        if (!_isAutoJump)
        {
            base.SetInitialSpeed();
        }
        else
        {
            Mathf.Max(-_manager.physicsManager.prePhysicsVelocity.y * _bounceSurface._bounceStrength, _jumpSpeed);
            // The bounce speed is the falling speed times _bounceStrength, capped at
            // _maxBounceSpeed but never below _jumpSpeed. For example, falling at 20 with strength
            // 0.8 gives 16, which stays between a jump speed of 10 and a maximum of 25.
            _manager.physicsManager.ApplyInternalImpulse(new Vector2(_manager.physicsManager.prePhysicsVelocity.x, Mathf.Max(Mathf.Min(-_manager.physicsManager.prePhysicsVelocity.y * _bounceSurface._bounceStrength, _maxBounceSpeed), _jumpSpeed)));
        }
    }

    private void FixedUpdate()
    {
        if (controller.GetActionStart(InputType.JUMP))
        {
            _lastButtonDownTime = Time.time;
        }
    }

    public override bool CanExecute()
    {
        int contactCount = _manager.physicsManager._bodyCollider.GetContacts(_manager.physicsManager._groundContactFilter, _groundContacts);
        bool canExecute = base.CanExecute();
        for (int j = 0; j < contactCount; j++)
        {
            // The first bouncing contact found decides the result and becomes _bounceSurface,
            // which InitiateInternal and SetInitialSpeed then use. CanExecute must therefore have
            // succeeded just before the behaviour starts.
            _bounceSurface = _groundContacts[j].collider != null ? _groundContacts[j].collider.GetComponent<BouncingSurface>() : null;
            if (_bounceSurface != null)
            {
                // An automatic bounce needs the pre-physics downward speed to exceed
                // _autoJumpTreshold. Slower landings still bounce if the regular jump conditions
                // hold.
                _isAutoJump = _manager.physicsManager.prePhysicsVelocity.y < -(float) _autoJumpTreshold;
                return _isAutoJump || canExecute;
            }
        }
        UpdateBounceSoonFlag();
        return false;
    }

    private void UpdateBounceSoonFlag()
    {
        if (_rbProxy.velocity.y < -1)
        {
            // The ray length is how far the body falls within the tolerance time. For example,
            // falling at 10 with a 0.3 s tolerance casts 3 units.
            RaycastHit2D contactPoint = _manager.physicsManager.GetGroundContactPoint(Mathf.Abs(_rbProxy.velocity.y) * _jumpButtonTolerance, 0.1f);
            if (contactPoint.collider != null && contactPoint.collider.GetComponent<BouncingSurface>() != null)
            {
                _manager.AddBehaviourFlag(BehaviourFlag.MIGHT_BOUNCE_SOON);
            }
            else
            {
                _manager.RemoveBehaviourFlag(BehaviourFlag.MIGHT_BOUNCE_SOON);    
            }
        }
        else
        {
            _manager.RemoveBehaviourFlag(BehaviourFlag.MIGHT_BOUNCE_SOON);
        }
    }
}
