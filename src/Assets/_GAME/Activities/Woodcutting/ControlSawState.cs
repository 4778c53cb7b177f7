/*
 * On entering, brings the minigame's saw to the foreground when _sawForeground is set, and
 * otherwise reverts its sorting layer.
 */
using UnityEngine;

public class ControlSawState : BaseWoodcuttingMinigameState
{ 
    public bool _sawForeground;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (_sawForeground)
        {
            woodcuttingMinigame.BringSawToForeground();
        }
        else
        {
            woodcuttingMinigame.RevertSawSortingLayer();
        }
    }
}
