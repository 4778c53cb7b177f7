/*
 * On entry, applies a hammer hit using the swing time left by the charge state, then sets one of
 * three triggers. Success is checked first, so it wins even when strain has also reached the
 * maximum.
 */
using System;
using UnityEngine;

public class HitMaterialWorkstationState : BaseWorkstationState
{
	public String failTrigger;
	public String continueTrigger;
	public String successTrigger;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		workstation.HitHammer(workstation.swingTime);

		if(workstation.forgeProgress >= workstation.currentMinigameRecipe.craftSuccessfulValue) {
			animator.SetTrigger(successTrigger);
		}else if(workstation.strain >= workstation._parameters.maxHammerStrain) {
			animator.SetTrigger(failTrigger);
		}else {
			animator.SetTrigger(continueTrigger);
		}
	}
}
