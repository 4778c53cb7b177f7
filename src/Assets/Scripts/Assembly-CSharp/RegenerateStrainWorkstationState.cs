/*
 * Calls the workstation's RegenerateStrain on every animator update while this state is active,
 * after the base update runs.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class RegenerateStrainWorkstationState : BaseWorkstationState
{
	public RegenerateStrainWorkstationState() : base()
	{}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);
		workstation.RegenerateStrain();
	}
}
