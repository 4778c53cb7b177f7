/*
 * Opens a collections display that lists every item needed by each collection as one-unit stacks,
 * and disables the items the player has not yet seen. Awake prepares a copy of the recipe table
 * sorted by each recipe's first-stage output. For one named category, that copy decides order and
 * removes duplicates. When the display raises PieceHidden, the interaction ends, and
 * OnInteractionEnd clears, hides and unfocuses the display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


public class SeeCollectionsInteractionResponse : InteractionResponse
{
	public CollectionsDisplay _display;
	public RecipeTable _recipeBookTable;
	private List<RecipeKnowledge> _sortedRecipesList = new List<RecipeKnowledge>();
	public UnityEvent OnRewardAcquired;

	private void Awake()
	{
		_sortedRecipesList = new List<RecipeKnowledge>(_recipeBookTable._recipes);

		// Requires every recipe to have at least one stage, because index 0 is read.
		_sortedRecipesList.Sort((RecipeKnowledge a, RecipeKnowledge b) => RecipeBookDisplay.GetSortingValue(a._stages[0].output).CompareTo(RecipeBookDisplay.GetSortingValue(b._stages[0].output)));
	}

	protected override void OnInteractionStart()
	{
		_display._interactingCharacter = interactingCharacter;
		_display._seeCollectionsInteractionResponse = this;
		List<ItemStack> list = new List<ItemStack>();
		foreach (CollectionData collection in GameUtil.CollectionsManager._collections)
		{
			var tempList = new List<ItemStack>();
			// For this category, each item appears once, ordered by sorting value. Other
			// categories keep their listed order, including any repeats.
			if (collection._category.name.Equals("SimpleDishesCategory"))
			{
				List<ItemStack> groupedStacks = new List<ItemStack>();
				// Recipe outputs that belong to the collection go in first, in sorted recipe
				// order.
				foreach (RecipeKnowledge item2 in this._sortedRecipesList)
				{
					foreach (ItemData collectionItem in collection._itemsNeededToCompleteCollection)
					{
						if (item2.GetOutput() == collectionItem && groupedStacks.Find(p => p.Item == collectionItem) == null)
						{
							groupedStacks.Add(new ItemStack(collectionItem, 1));
						}
					}
				}

				// Collection items that no recipe outputs are appended after the recipe-matched
				// ones.
				foreach (ItemData collectionItem in collection._itemsNeededToCompleteCollection)
				{
					if (groupedStacks.Find(p => p.Item == collectionItem) == null)
					{
						groupedStacks.Add(new ItemStack(collectionItem, 1));
					}
				}

				// OrderBy is stable, so items with equal sorting values keep the recipe-first
				// order built above.
				groupedStacks = groupedStacks.OrderBy(a => RecipeBookDisplay.GetSortingValue(a.Item)).ToList();

				tempList.AddRange(groupedStacks);
			}
			else
			{
				foreach (ItemData collectionItem in collection._itemsNeededToCompleteCollection)
				{
					tempList.Add(new ItemStack(collectionItem, 1));
				}
			}

			list.AddRange(tempList);
		}

		_display.Set(list);

		// All options are re-enabled first, so items disabled in a previous session are
		// re-evaluated.
		_display._castedItemStackSelector.EnableAll();
		// change their  blocks if not seen
		var collectionsSeenAll = GameUtil.CollectionsManager.AllItemsInCollectionsSeenOnce;

		foreach (var itemStack in list)
		{
			// Items absent from the seen-once set stay visible but cannot be selected.
			if(!collectionsSeenAll.Contains(itemStack.Item))
			{
				_display._castedItemStackSelector.DisableOption(itemStack);
			}
		}

		_display.Show();
		_display.Focus(interactingCharacter._controller);
		_display.PieceHidden += new System.Action(Terminate);
	}

	public void RewardAcquired()
	{
		OnRewardAcquired.Invoke();
	}


	protected override void OnInteractionEnd()
	{
		_display.Clear();
		_display.Hide();
		_display.UnFocus();
	}

	private void Terminate()
	{
		// Guards against ending an interaction that has already stopped.
		if (running)
		{
			InteractEnd();
		}
	}
}
