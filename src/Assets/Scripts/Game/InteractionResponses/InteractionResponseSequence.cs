/*
 * Plays an InteractionResponse as one step of a sequence. Enabling starts the sequence and starts
 * the response for the caller's sequence character, or for null when there is no caller. The end
 * of the response ends the sequence.
 */
using UnityEngine;

public class InteractionResponseSequence : SequentiableBehaviour
{
    public InteractionResponse _interactionResponse;

    private void OnEnable()
    {
        StartSequence();
        _interactionResponse.InteractionEnded += OnInteractionEnded;
        _interactionResponse.InteractStart(caller != null ? caller.sequenceCharacter : null, null);
    }

    private void OnDisable()
    {
        _interactionResponse.InteractionEnded -= OnInteractionEnded;
    }

    private void OnInteractionEnded()
    {
        // The handler removes itself on the first end, so EndSequence runs only once per enabling.
        _interactionResponse.InteractionEnded -= OnInteractionEnded;
        EndSequence();
    }
}
