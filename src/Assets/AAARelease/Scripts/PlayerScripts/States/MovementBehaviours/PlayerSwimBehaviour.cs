/*
 * While the body touches water, this moves it sideways at swim speed and pulls it toward the
 * water's top edge plus _surfaceOffset. isFlying is set for the whole behaviour, and the behaviour
 * ends when no water is touched.
 */
using UnityEngine;

public class PlayerSwimBehaviour : BaseBehaviour
{
    public BalanceDataProperty _swimSpeed = new BalanceDataProperty(4f);
    public float _surfaceOffset;
    public float _floatSpeed = 6f;

    protected override void InitiateInternal()
    {
        _manager.physicsManager.isFlying = true;
    }

    protected override void ExecuteInternal()
    {
        Collider2D water = _manager.physicsManager.GetCurrentlyTouchingCollider(LayerType.WATER, true);
        if (water == null)
        {
            Terminate();
            return;
        }
        _direction = new Vector2(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x, 0f);
        if (_direction.x != 0)
        {
            // Any nonzero input becomes -1 or 1, so swimming is always at full speed.
            _direction.x = Mathf.Sign(_direction.x);
        }
        float surface = water.bounds.max.y + _surfaceOffset;
        // Rise speed is proportional to the gap. With _floatSpeed 6, 0.5 below the surface gives 3
        // up, and 2 below gives 12, clamped to 6.
        float vertical = Mathf.Clamp((surface - _manager.physicsManager.position.y) * _floatSpeed, -_floatSpeed, _floatSpeed);
        _manager.physicsManager.ChangeVelocityInternal(new Vector2(_direction.x * (float)_swimSpeed, vertical));
    }

    protected override void TerminateInternal()
    {
        _manager.physicsManager.isFlying = false;
    }

    protected override bool AllowUpwardMomentum()
    {
        return true;
    }

    public override bool CanExecute()
    {
        // Starts only when the body is not moving upward.
        return _manager.physicsManager.IsTouching(LayerType.WATER, true) && _rbProxy.velocity.y <= 0;
    }
}
