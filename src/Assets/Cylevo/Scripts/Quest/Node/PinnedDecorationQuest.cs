/*
 * Completes when a build-mode decoration-added event names the configured decoration. It also
 * supplies that decoration's cost and item requirements as quest-log progress lines, in the same
 * format the building quest uses.
 */
using System.Collections.Generic;

using UnityEngine;

using XNode;


public class PinnedDecorationQuest : BaseQuest 
{
	[System.Serializable]
	public class PinnedDecorationQuestSetup
	{
		public BoatStructureDecorationKnowledge decoration;
	}

	public PinnedDecorationQuestSetup _questSetup = new PinnedDecorationQuestSetup();
	/// <summary>
	/// Set only by OnDecorationAdded and never cleared here, so only decorations added while the
	/// quest is active count.
	/// </summary>
	private bool _isDecorationBuilt;

	protected override void InitiateInternal()
	{
		GameUtil.EventManager.SubscribeToEvent(GameEventType.BUILDMODE_DECORATION_ADDED, OnDecorationAdded);
	}
	
	protected override void TerminateInternal()
	{
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BUILDMODE_DECORATION_ADDED, OnDecorationAdded);
	}

	public override bool EvaluateQuest()
	{
		return _isDecorationBuilt;
	}

	private void OnDecorationAdded(GameEventType gameEvent, IGameEventParams eventParams)
	{
		GenericGameEventParams genericGameEventParams = eventParams as GenericGameEventParams;

		// The event's info string is compared to the decoration asset's name; events carrying
		// other parameter types are ignored.
		if (genericGameEventParams != null && genericGameEventParams.info == _questSetup.decoration.name)
		{
			_isDecorationBuilt = true;
			NotifyQuestProgressChanged();
		}
	}

	/********* Quest log Components *********/
	public int GetGlimCost()
	{
		if (_questSetup.decoration != null)
		{
			return _questSetup.decoration.GetGlimCost();
		}
		
		return 0;
	}
	
	public List<ItemStack> GetItemRequirements()
	{
		if (_questSetup.decoration != null)
		{
			return _questSetup.decoration.GetItemRequirements();
		}

		return new List<ItemStack>();		
	}

	public override List<string> GetQuestStepsDescription()
	{
		List<string> questStepDescription = new List<string>();

		if (GetGlimCost() > 0)
		{
			// This line is omitted when the cost is zero or the decoration is unset, because
			// GetGlimCost then returns 0.
			questStepDescription.Add(GameUtil.CurrencyManager._currencyWord + " (" + Mathf.Min(GameUtil.CurrencyManager.currency, GetGlimCost()) + "/" + GetGlimCost() + ")");
		}
		
		// Each line reads name (have/need) with have capped at need, so holding 3 of 2 required
		// items shows (2/2).
		foreach (ItemStack itemStack in GetItemRequirements())
		{
			int playerItemCount = 0;
			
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
