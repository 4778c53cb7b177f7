/*
 * Before derived activity states use it, Initialize caches the BaseMulticharacterActivity on the
 * animator's object and throws MissingComponentException when it is absent.
 */
using UnityEngine;

public class BaseMulticharacterActivityState : BaseStateBehaviour
{
    protected BaseMulticharacterActivity multiCharacterActivity { get; private set; }

    public override void Initialize()
    {
        base.Initialize();

        multiCharacterActivity = animator.GetComponent<BaseMulticharacterActivity>();
        if (multiCharacterActivity == null)
        {
            throw new MissingComponentException("The animator hosting this animation state must be attached to a BaseMulticharacterActivity");
        }
    }
}
