/*
 * A switch that can always be used and flips its state on each InteractStart. InteractEnd only
 * marks the interaction as done.
 */
using UnityEngine;

public class InteractSwitch : BaseSwitch
{
    private bool _interactionDone = true;

    public override bool CanBeUsed()
    {
        return true;
    }

    public void InteractStart(BehaviourManager manager, Inventory inventory)
    {
        _interactionDone = false;
        ToggleSwitch(!_isActive);
        // The flag is false only during the toggle, so IsInteractionDone reads true outside
        // InteractStart.
        _interactionDone = true;
    }

    public void InteractEnd(BehaviourManager manager, Inventory inventory)
    {
        _interactionDone = true;
    }

    public bool IsInteractionDone()
    {
        return _interactionDone;
    }
}
