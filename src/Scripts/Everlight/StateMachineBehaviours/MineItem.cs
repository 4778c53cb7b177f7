/*
 * Applies the swing's hits to the rock's cracks on entering this state.
 */
using UnityEngine;

public class MineItem : BaseMiningState
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        miningMinigame.Hit();
    }
}
