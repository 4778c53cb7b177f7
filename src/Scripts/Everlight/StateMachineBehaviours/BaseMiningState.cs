/*
 * Base for mining animator states. On initialization it finds the MiningMinigame on the animator's
 * object for subclasses to use, and throws if there is none.
 */
using UnityEngine;
using UnityEngine.Animations;

public abstract class BaseMiningState : BaseInteractionResponseState
{
    protected MiningMinigame miningMinigame { get; private set; }
    public override void Initialize()
    {
        base.Initialize();
        this.miningMinigame = animator.GetComponent<MiningMinigame>();
        if (this.miningMinigame == null)
        {
            throw new MissingComponentException(
                "The animator hosting this animation state must be attached to a Mining Minigame to function");
        }
    }
}
