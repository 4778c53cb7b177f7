/*
 * Base for animator states that need the InteractionResponse on the animator's object; Initialize
 * fetches it and throws if there is none.
 */
using UnityEngine;

public abstract class BaseInteractionResponseState : BaseStateBehaviour
{
    protected InteractionResponse interactionResponse { get; private set; }

    public override void Initialize()
    {
        base.Initialize();
        interactionResponse = animator.GetComponent<InteractionResponse>();
        if (interactionResponse == null)
        {
            throw new MissingComponentException("The animator hosting this animation state must be attached to an interaction response");
        }
    }
}
