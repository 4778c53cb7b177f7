/*
 * On state entry, sets one of two triggers depending on whether the rock's hits have reached the
 * number required to break it.
 */
using UnityEngine;
using UnityEngine.Animations;

public class SetTriggerIfBroken : BaseMiningState
{
    public string brokenTriggerName;
    public string notBrokenTriggerName;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (this.miningMinigame.broken)
        {
            animator.SetTrigger(brokenTriggerName);
        }
        else
        {
            animator.SetTrigger(notBrokenTriggerName);
        }
    }
}
