/*
 * Idle and run behaviour variants that allow upward momentum; the run variant also keeps the
 * rigidbody's current vertical velocity instead of the computed one.
 */
using UnityEngine;


public class FlipIdle : PlayerIdleBehaviour
{
    protected override bool AllowUpwardMomentum()
    {
        return true;
    }
}

public class FlipRun : PlayerMoveBehaviour
{
    protected override bool AllowUpwardMomentum()
    {
        return true;
    }

    protected override Vector2 ModifyMoveVelcoity(Vector2 velocity)
    {
        velocity.y = _rbProxy.velocity.y;
        return velocity;
    }
}
