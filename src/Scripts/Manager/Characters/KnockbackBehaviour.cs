/*
 * Knockback that, once requested, pushes the character with a single impulse and runs until its
 * end time. It cannot be interrupted and blocks turning.
 */
using UnityEngine;

public class KnockbackBehaviour : BaseBehaviour
{
    private float _speed;
    private float _endTime;
    private float _priorityModifier;
    private Vector2 _knockbackDirection;
    private bool _pending;

    public void ApplyKnockback(float speed, float time, Vector2 direction, float priorityModifier)
    {
        float remaining = Mathf.Max(0f, _endTime - Time.time);
        // A new knockback replaces a pending or running one only if its speed × time × modifier is
        // not smaller than the old speed × remaining time × modifier. For example, speed 10 with
        // 0.2 s left at modifier 1 gives 2, so speed 5 for 0.3 s at modifier 1 (1.5) is ignored.
        if ((_pending || _isExecuting) && speed * time * priorityModifier < _speed * remaining * _priorityModifier)
        {
            return;
        }
        _speed = speed;
        _endTime = Time.time + time;
        _priorityModifier = priorityModifier;
        _knockbackDirection = direction.normalized;
        _pending = true;
        if (_isExecuting)
        {
            InitiateInternal();
        }
    }

    protected override void InitiateInternal()
    {
        _pending = false;
        _direction = _knockbackDirection;
        _manager.physicsManager.ApplyExternalImpulse(_knockbackDirection * _speed);
    }

    protected override void ExecuteInternal()
    {
        if (Time.time >= _endTime)
        {
            Terminate();
        }
    }

    protected override bool AllowUpwardMomentum()
    {
        return true;
    }

    public override bool CanTurn()
    {
        return false;
    }

    public override bool CanBeInterrupted()
    {
        return false;
    }

    public override bool CanExecute()
    {
        return _pending && Time.time < _endTime;
    }
}
