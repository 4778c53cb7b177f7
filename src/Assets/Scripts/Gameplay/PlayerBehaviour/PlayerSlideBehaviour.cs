/*
 * Slides the character down a slope within a configured angle range. It starts from the current
 * downward speed, accelerates toward a target speed along the slope, and hands the remaining
 * velocity back as an impulse when it ends. While sliding, one-way platforms are passed through
 * except the one it started on.
 */
using UnityEngine;

public class PlayerSlideBehaviour : BaseBehaviour
{
    public BalanceDataProperty _speed;
    public BalanceDataProperty _acceleration;

    public BalanceDataProperty _minSlideAngle;
    public BalanceDataProperty _maxSlideAngle;

    float _currentSpeed;

    PlayerOneWayPlatformManager _platformManager;

    protected override void Awake()
    {
        base.Awake();
        _platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
    }

    protected override void InitiateInternal()
    {
        // A fall of 5 units per second downward gives a starting slide speed of 5.
        _currentSpeed = -_rbProxy.velocity.y;
        _platformManager._automaticPassthrough = true;
        _manager.physicsManager._snapToGround = true;

        RaycastHit2D contact = _manager.physicsManager.GetGroundContactPoint(10, 1f);

        // The platform under the character is kept solid while every other one-way platform is
        // passed through.
        _platformManager._ignoreAllPassthroughException = contact.collider;

        base.InitiateInternal();
    }

    protected override void TerminateInternal()
    {
        Vector2 velocity = _rbProxy.velocity;
        // Only the downward part of the velocity is dropped, so the slide's horizontal momentum
        // carries into the next behaviour.
        velocity.y = Mathf.Max(0, velocity.y);

        _manager.physicsManager.ApplyExternalImpulse(velocity);
        _manager.physicsManager._snapToGround = false;

        _platformManager._automaticPassthrough = false;

        _platformManager._ignoreAllPassthroughException = null;

        _sprite.transform.localRotation = Quaternion.identity;

        base.TerminateInternal();
    }

    protected override void ExecuteInternal()
    {
        Vector2 normal = _manager.physicsManager.GetGroundNormal(_platformManager._ignoreAllPassthroughException, true, 10f);

        if (normal != Vector2.zero)
        {
            _sprite.transform.localRotation = Quaternion.FromToRotation(Vector2.up, normal);
        }

        // With no ground found while still grounded, the slide is over. In the air, any downward
        // component is cleared instead.
        if (normal == Vector2.zero) { 
            if (_manager.physicsManager.isGrounded)
            {
                Terminate();
                return;
            }

            _direction.y = Mathf.Max(0, _direction.y);
        }
        else
        {
            // Takes the slope tangent that points downhill, so a normal of (0.6, 0.8) gives a
            // direction of (0.8, -0.6).
            _direction = new Vector2(Mathf.Abs(normal.y) * Mathf.Sign(normal.x), -Mathf.Abs(normal.x));
            _lastActiveDirection = _direction;
        }

        _currentSpeed = Mathf.MoveTowards(_currentSpeed, _speed, _acceleration * Time.deltaTime);

        _manager.physicsManager.ChangeVelocityInternal(_currentSpeed * _direction);
    }

    bool IsAngleValid(float angle)
    {
        if (angle >= _minSlideAngle && angle <= _maxSlideAngle)
            return true;

        return false;
    }

    public override bool CanExecute()
    {
        if (!_manager.physicsManager.isGrounded || !_manager.physicsManager.IsOnGroundSlope(_minSlideAngle, _maxSlideAngle))
        {
            return false;
        }

        Vector2 normal = _manager.physicsManager.GetGroundNormal();

        // The normal's x is mirrored first, so left and right slopes give the same angle. A normal
        // of (-0.5, 0.866) gives 30 degrees.
        float angle = Mathf.Abs(Vector2.Angle(Vector2.up, new Vector2(Mathf.Abs(normal.x), normal.y)));

        return IsAngleValid(angle);
    }
}
