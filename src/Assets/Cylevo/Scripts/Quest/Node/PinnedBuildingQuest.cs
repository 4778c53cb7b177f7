/*
 * Completes once a boat component built from the configured building's scene exists, and re-checks
 * whenever a building with that scene name is added. Alongside this, it supplies the building's
 * currency cost and item requirements for the quest log, formatted as progress lines.
 */
using System.Collections.Generic;

using UnityEngine;

using XNode;


public class PinnedBuildingQuest : BaseQuest 
{
	[System.Serializable]
	public class PinnedBuildQuestSetup
	{
		public BoatBuildingData building;
	}

	public PinnedBuildQuestSetup _questSetup = new PinnedBuildQuestSetup();

	protected override void InitiateInternal()
	{
		GameUtil.BoatManager.BuildingAdded += OnBuildingAdded;
	}
	
	protected override void TerminateInternal()
	{
		GameUtil.BoatManager.BuildingAdded -= OnBuildingAdded;
	}

	public override bool EvaluateQuest()
	{
		// Matching uses the scene name against each component's originalScene, so any instance
		// counts, including ones placed before the quest started.
		return GameUtil.BoatManager.GetBoatComponents<BoatComponent>().Find(p => p.originalScene == _questSetup.building.scene.Name) != null;
	}

	private void OnBuildingAdded(string buildingName, bool wasAdded)
	{
		if (wasAdded && buildingName == _questSetup.building.scene.Name)
		{
			NotifyQuestProgressChanged();
		}
	}

	/********* Quest log Components *********/
	public int GetGlimCost()
	{
		if (_questSetup.building != null)
		{
			return _questSetup.building.GetGlimCost();
		}

		return 0;
	}

	public List<ItemStack> GetItemRequirements()
	{
		if (_questSetup.building != null)
		{
			return _questSetup.building.GetItemRequirements();
		}

		return new List<ItemStack>();
	}

	public override List<string> GetQuestStepsDescription()
	{
		List<string> questStepDescription = new List<string>();

		if (GetGlimCost() > 0)
		{
			// The shown amount is capped by the cost: 150 currency against a cost of 100 reads
			// (100/100).
			questStepDescription.Add(GameUtil.CurrencyManager._currencyWord + " (" + Mathf.Min(GameUtil.CurrencyManager.currency, GetGlimCost()) + "/" + GetGlimCost() + ")");
		}

		foreach (ItemStack itemStack in GetItemRequirements())
		{
			int playerItemCount = 0;
			
			// Spirit-flower requirements count every item carrying the spirit-flower property, not
			// just the listed item.
			if (itemStack.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
			{
				playerItemCount = GameUtil.MainInventory.CountItemOfType(GameUtil.MainInventory._spiritFlowerProperty);
			}
			else
			{
				playerItemCount = GameUtil.MainInventory.GetItemCount(itemStack.Item);
			}

			questStepDescription.Add(itemStack.Item.displayName + " (" + Mathf.Min(playerItemCount, itemStack.Quantity) + "/" + itemStack.Quantity + ")");
		}

		return questStepDescription;
	}
}
