/*
 * On entering, sets the animator trigger named by _coopModeTriggerName.
 */
using UnityEngine;

public class DecideWoodcuttingGamemodeState : BaseWoodcuttingMinigameState
{
    public string _coopModeTriggerName;
    public string _soloModeTriggerName;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.SetTrigger(_coopModeTriggerName);
    }
}
