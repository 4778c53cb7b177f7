/*
 * Base for the woodcutting animator states, which finds the WoodcuttingMinigame on the animator's
 * object once for subclasses.
 */
using UnityEngine;

public class BaseWoodcuttingMinigameState : BaseMulticharacterActivityState
{
    protected WoodcuttingMinigame woodcuttingMinigame { get; private set; }

    public override void Initialize()
    {
        base.Initialize();

        woodcuttingMinigame = animator.GetComponent<WoodcuttingMinigame>();
        // Initialization throws if that component is absent.
        if (woodcuttingMinigame == null)
        {
            throw new MissingComponentException("The animator hosting this animation state must be attached to a WoodcuttingMinigame");
        }
    }
}
