/*
 * On entering, calls ClipCat or UnclipCat on the minigame according to _clip, then sets
 * _exitTrigger on the animator if one is given.
 */
using UnityEngine;

public class ClipCatState : BaseWoodcuttingMinigameState
{
    public bool _clip;
    public string _exitTrigger;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (_clip)
        {
            woodcuttingMinigame.ClipCat();
        }
        else
        {
            woodcuttingMinigame.UnclipCat();
        }

        if (!string.IsNullOrEmpty(_exitTrigger))
        {
            animator.SetTrigger(_exitTrigger);
        }
    }
}
