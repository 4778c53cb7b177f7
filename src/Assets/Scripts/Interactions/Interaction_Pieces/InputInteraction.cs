/*
 * Adds an input gate to Interaction. An attempt succeeds only when the base checks pass and the
 * character's controller reports, this frame, the start of the main input or of any alternative.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputInteraction : Interaction
{
    public InputType _startInteractionInput = InputType.INTERACT;
    public List<InputType> _alternativeStartInteractionInputs = new List<InputType>();

    public override bool AttemptInteraction(Character character)
    {
        BaseController controller = character._controller;
        // Characters without a controller can never start an input interaction.
        if (controller == null || !base.AttemptInteraction(character))
        {
            return false;
        }
        if (controller.GetActionStart(_startInteractionInput))
        {
            return true;
        }
        // The alternatives are tried in list order and the first match wins; an empty list means
        // only the main input counts.
        foreach (InputType input in _alternativeStartInteractionInputs)
        {
            if (controller.GetActionStart(input))
            {
                return true;
            }
        }
        return false;
    }
}
