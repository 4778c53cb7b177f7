using System.Collections.Generic;

// An animation the interact behaviour plays first when the previous behaviour's animation is one of fromAnimationNames.
[System.Serializable]
public class TransitionAnimation
{
    /// <summary>
    /// Several previous animations can share the one transition below.
    /// </summary>
    public List<BehaviourAnimation> fromAnimationNames = new List<BehaviourAnimation>();
    public BehaviourAnimation transitionAnimationName;
}
