/*
 * Requirement stated as item stacks plus a glim cost.
 */
using System.Collections.Generic;

public interface IInventoryRequirement
{
	List<ItemStack> GetItemRequirements();

	int GetGlimCost();
}
