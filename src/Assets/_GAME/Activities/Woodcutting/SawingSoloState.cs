/*
 * Solo sawing: the main character's action comes from horizontal input as in co-op, while the
 * other character's action comes from the sign of the minigame's _AIPushPullCurve. The curve is
 * sampled at the time since entering minus _aiDelay. OnStateUpdate computes that force before
 * calling the base update, so GetSawAction reads the value for the current frame.
 */
using UnityEngine;

public class SawingSoloState : BaseSawingState
{
    public float _aiDelay;

    private float _startTime;
    private float _currentOtherCharSawForce;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _startTime = Time.time;
        base.OnStateEnter(animator, animatorStateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Example: with _aiDelay 1.5, two seconds after entering the curve is evaluated at 0.5;
        // before 1.5 seconds the force is 0, which gives None.
        float secondsSinceStart = Time.time - _startTime - _aiDelay;
        if (secondsSinceStart < 0.0f)
        {
            _currentOtherCharSawForce = 0.0f;
        }
        else
        {
            _currentOtherCharSawForce = woodcuttingMinigame._AIPushPullCurve.Evaluate(secondsSinceStart);
        }

        base.OnStateUpdate(animator, animatorStateInfo, layerIndex);
    }

    protected override SawAction GetSawAction(Character character)
    {
        // Positive force is Pushing, negative is Pulling and zero is None. The base update may
        // still replace this with the inverse of the main character's action when the main
        // character is player-controlled and the other is not.
        if (character == woodcuttingMinigame.otherCharacter)
        {
            SawAction action = SawAction.None;
            if (_currentOtherCharSawForce > 0.0f)
            {
                action = SawAction.Pushing;
            }
            if (_currentOtherCharSawForce < 0.0f)
            {
                action = SawAction.Pulling;
            }

            return action;
        }
        else
        {
            if (character._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x > 0.0f)
            {
                if (!character._animator.Sprite.FlipX)
                {
                    return SawAction.Pushing;
                }
                else
                {
                    return SawAction.Pulling;
                }
            }
            else if (character._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x < 0.0f)
            {
                if (!character._animator.Sprite.FlipX)
                {
                    return SawAction.Pulling;
                }
                else
                {
                    return SawAction.Pushing;
                }
            }
            else
            {
                return SawAction.None;
            }
        }
    }
}
