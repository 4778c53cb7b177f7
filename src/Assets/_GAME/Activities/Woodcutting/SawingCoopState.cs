/*
 * Co-op sawing: each character's action comes from its own horizontal input, read relative to the
 * way its sprite faces. Pressing toward the facing side is Pushing, pressing away is Pulling, and
 * no horizontal input is None.
 */
using UnityEngine;

public class SawingCoopState : BaseSawingState
{
    protected override SawAction GetSawAction(Character character)
    {
        // Example: right input with an unflipped sprite pushes, and with a flipped sprite pulls.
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
