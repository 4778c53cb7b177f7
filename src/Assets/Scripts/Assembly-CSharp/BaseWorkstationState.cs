/*
 * Base for workstation animator states: Initialize finds the WorkstationMinigame on the animator's
 * object and throws if none is there, so later hooks can use workstation without a null check.
 */
using UnityEngine;

public class BaseWorkstationState : BaseInteractionResponseState
{
	protected WorkstationMinigame workstation { get; private set; }

	public override void Initialize()
	{
		base.Initialize();

		workstation = animator.GetComponent<WorkstationMinigame>();

		if(workstation == null) {
			throw new MissingComponentException("The animator hosting this animation state must be attached to a workstation");
		}
	}
}
