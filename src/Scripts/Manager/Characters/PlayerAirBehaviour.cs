/*
 * Steers a body in the air from horizontal input. Each frame, horizontal velocity moves toward a
 * target speed of _sidewaySpeed in the input's direction, or toward zero with no input. The step
 * is limited to _sidewayAdjustSpeed per second and never overshoots. Vertical velocity keeps its
 * value plus a modifier that subclasses can provide.
 */
using UnityEngine;

public class PlayerAirBehaviour : BaseBehaviour
{
    public BalanceDataProperty _sidewaySpeed;
    public BalanceDataProperty _sidewayAdjustSpeed;
    protected override void ExecuteInternal()
    {
        float sidewayObjectiveSpeed = (float) _sidewaySpeed * (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x != 0 ? Mathf.Sign(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x) : 0);
        float remainingObjective = sidewayObjectiveSpeed - _rbProxy.velocity.x;
        float usedSidewaySpeed = (float) _sidewayAdjustSpeed;

        // When moving faster than the target in the same direction, the rate drops to a tenth.
        // Extra speed from an external push then fades slowly instead of being cut off.
        if (sidewayObjectiveSpeed != 0 && Mathf.Sign(sidewayObjectiveSpeed) == Mathf.Sign(_rbProxy.velocity.x) && Mathf.Abs(sidewayObjectiveSpeed) < Mathf.Abs(_rbProxy.velocity.x))
        {
            usedSidewaySpeed *= 0.1f;
        }

        // For example, a target of 5, velocity 2, rate 20 and dt 0.02 give a step of min(0.4, 3) =
        // 0.4, so the new velocity is 2.4.
        float calculatedHorizontalSpeed =
            _rbProxy.velocity.x + Mathf.Min(usedSidewaySpeed * Time.deltaTime, Mathf.Abs(remainingObjective)) * Mathf.Sign(remainingObjective);
        if (sidewayObjectiveSpeed != 0)
        {
            _direction = new Vector2(sidewayObjectiveSpeed, 0);
            _lastActiveDirection = _direction;
        }
        _manager.physicsManager.ChangeVelocityInternal(new Vector2(calculatedHorizontalSpeed, _rbProxy.velocity.y + CalculateVerticalModifier()));
    }

    protected virtual float CalculateVerticalModifier()
    {
        return 0f;
    }
}
