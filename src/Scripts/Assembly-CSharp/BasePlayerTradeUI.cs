/*
 * Extends an inventory display into a trade panel with a target inventory, a shared list of price
 * modifiers and a set of disable filters. Setting targetInventory moves the add and remove event
 * subscriptions from the old inventory to the new one, then tells the subclass through
 * OnTargetInventoryChanged. Hiding the panel sets the target to null. A filtered item is disabled
 * when at least one filter rejects it. Filter changes are recomputed only while the panel is
 * visible, and again each time it is shown. Price modifiers live in _priceModifiers and are
 * mirrored onto every piece in _updatePriceModifiersFor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class BasePlayerTradeUI : BasePlayerInventoryDisplay
{
	public ActionDelegate<Action> TradeCommitted = new ActionDelegate<Action>();

	public ActionDelegate<Action<Inventory, ItemStack>> TradeItem = new ActionDelegate<Action<Inventory, ItemStack>>();

	/// <summary>
	/// Value pieces that receive every price modifier added here. Their modifier lists are rebuilt
	/// from _priceModifiers each time the panel is shown.
	/// </summary>
	public List<ItemGlimValuePiece> _updatePriceModifiersFor = new List<ItemGlimValuePiece>();

	private List<ItemStack> _disabledItems = new List<ItemStack>();

	private List<ITradePriceModifier> _priceModifiers = new List<ITradePriceModifier>();

	private List<IFilterer<ItemStack>> _disableFilters = new List<IFilterer<ItemStack>>();

	private Inventory _targetInventory;

	protected List<ItemStack> disabledItems => _disabledItems;

	public Inventory targetInventory
	{
		get
		{
			return _targetInventory;
		}
		set
		{
			// Detaching from the previous inventory first keeps its add and remove events from
			// reaching this panel after the swap. Assigning the same inventory again detaches and
			// then re-attaches, so it still ends with one subscription.
			if (_targetInventory != null)
			{
				_targetInventory.ItemStackAdded -= OnTargetItemAddedCallback;
				_targetInventory.ItemStackRemoved -= OnTargetItemRemovedCallback;
			}
			_targetInventory = value;
			if (_targetInventory != null)
			{
				_targetInventory.ItemStackAdded += OnTargetItemAddedCallback;
				_targetInventory.ItemStackRemoved += OnTargetItemRemovedCallback;
			}
			OnTargetInventoryChanged();
		}
	}

	protected abstract void OnTargetInventoryChanged();

	protected abstract void OnDisabledItemsSet();

	protected abstract void OnDisabledItemAdded(ItemStack stack);

	protected abstract void OnDisabledItemRemoved(ItemStack stack);

	protected override void OnHidden()
	{
		base.OnHidden();
		// Clearing the target while hidden removes this panel's handlers from the inventory's
		// events.
		targetInventory = null;
	}

	protected override void OnShown()
	{
		base.OnShown();
		// Filter edits made while hidden were only stored, so the disabled set is recomputed here.
		RefreshDisableFilters();
		foreach (ItemGlimValuePiece item in _updatePriceModifiersFor)
		{
			// Clearing before re-adding means modifiers already pushed by AddPriceModifier are not
			// added a second time.
			item.ClearPriceModifiers();
			foreach (ITradePriceModifier priceModifier in _priceModifiers)
			{
				item.AddPriceModifer(priceModifier);
			}
		}
	}

	private void OnTargetItemAddedCallback(ItemStack stack)
	{
		OnItemTraded(stack);
	}

	private void OnTargetItemRemovedCallback(ItemStack stack)
	{
		OnItemReturned(stack);
	}

	public void AddPriceModifier(ITradePriceModifier modifier)
	{
		_priceModifiers.Add(modifier);
		foreach (ItemGlimValuePiece item in _updatePriceModifiersFor)
		{
			item.AddPriceModifer(modifier);
		}
	}

	public void RemovePriceModifier(ITradePriceModifier modifier)
	{
		_priceModifiers.Remove(modifier);
		foreach (ItemGlimValuePiece item in _updatePriceModifiersFor)
		{
			item.RemovePriceModifier(modifier);
		}
	}

	public void ClearPriceModifiers()
	{
		_priceModifiers.Clear();
		foreach (ItemGlimValuePiece item in _updatePriceModifiersFor)
		{
			item.ClearPriceModifiers();
		}
	}

	public void AddDisableFilter(IFilterer<ItemStack> filter)
	{
		_disableFilters.Add(filter);
		// While hidden the filter is only stored. OnShown applies it later through
		// RefreshDisableFilters.
		if (visible)
		{
			RefreshDisableFilters();
		}
	}

	public void AddDisableFilters(IEnumerable<IFilterer<ItemStack>> filters)
	{
		_disableFilters.AddRange(filters);
		if (visible)
		{
			RefreshDisableFilters();
		}
	}

	public void RemoveDisableFilter(IFilterer<ItemStack> filter)
	{
		_disableFilters.Remove(filter);
		if (visible)
		{
			RefreshDisableFilters();
		}
	}

	public void ClearDisableFilters()
	{
		_disableFilters.Clear();
		if (visible)
		{
			RefreshDisableFilters();
		}
	}

	public override void Add(ItemStack stack)
	{
		base.Add(stack);
		if (!visible)
		{
			return;
		}
		foreach (IFilterer<ItemStack> disableFilter in _disableFilters)
		{
			// One rejecting filter is enough to disable a stack. The break keeps it from being
			// added once for each filter that fails.
			if (!disableFilter.Pass(stack))
			{
				disabledItems.Add(stack);
				OnDisabledItemAdded(stack);
				break;
			}
		}
	}

	public override void AddRange(IEnumerable<ItemStack> stacks)
	{
		base.AddRange(stacks);
		if (!visible)
		{
			return;
		}
		// Runs over every item in filteredItems after the base add, not only the stacks just
		// passed in.
		foreach (ItemStack filteredItem in filteredItems)
		{
			foreach (IFilterer<ItemStack> disableFilter in _disableFilters)
			{
				if (!disableFilter.Pass(filteredItem))
				{
					disabledItems.Add(filteredItem);
					OnDisabledItemAdded(filteredItem);
					break;
				}
			}
		}
	}

	public override void Remove(ItemStack stack)
	{
		base.Remove(stack);
		// The subclass is notified only when the stack was actually in the disabled list.
		if (visible && disabledItems.Remove(stack))
		{
			OnDisabledItemRemoved(stack);
		}
	}

	public override void Clear()
	{
		base.Clear();
		if (visible)
		{
			// Empties the filtered view and reports it through OnFilteredItemsSet.
			filteredItems.Clear();
			OnFilteredItemsSet();
		}
	}

	public override void Set(IEnumerable<ItemStack> stacks)
	{
		base.Set(stacks);
		if (visible)
		{
			RefreshDisableFilters();
		}
	}

	public void RefreshDisableFilters()
	{
		// Rebuilds from scratch and sends a single OnDisabledItemsSet call instead of one call per
		// item. Example: filteredItems [A, B, C] with one filter that rejects only B gives
		// disabledItems [B].
		disabledItems.Clear();
		foreach (ItemStack filteredItem in filteredItems)
		{
			foreach (IFilterer<ItemStack> disableFilter in _disableFilters)
			{
				if (!disableFilter.Pass(filteredItem))
				{
					disabledItems.Add(filteredItem);
					break;
				}
			}
		}
		OnDisabledItemsSet();
	}

	public override void DisableOption(ItemStack disableObject)
	{
		disabledItems.Add(disableObject);
		OnDisabledItemAdded(disableObject);
	}

	public override void EnableOption(ItemStack enableObject)
	{
		disabledItems.Remove(enableObject);
		OnDisabledItemRemoved(enableObject);
	}

	public override void EnableAll()
	{
		// Unlike DisableAll, this also drops every disable filter, so a later refresh will not
		// disable anything again.
		disabledItems.Clear();
		_disableFilters.Clear();
		OnDisabledItemsSet();
	}

	public override void DisableAll()
	{
		disabledItems.Clear();
		// Filters are left unchanged, so the next RefreshDisableFilters replaces this list with
		// the filters' result.
		disabledItems.AddRange(filteredItems);
		OnDisabledItemsSet();
	}

	/// <summary>
	/// Called when the target inventory gains a stack. The default does nothing.
	/// </summary>
	protected virtual void OnItemTraded(ItemStack item)
	{
	}

	/// <summary>
	/// Called when the target inventory loses a stack. The default does nothing.
	/// </summary>
	protected virtual void OnItemReturned(ItemStack item)
	{
	}

	/// <summary>
	/// Text override hooks for subclasses. Each default ignores the text.
	/// </summary>
	public virtual void OverrideTradeText(string textOverride)
	{
	}

	public virtual void OverrideCommitText(string textOverride)
	{
	}

	public virtual void OverrideTargetWindowTitle(string textOverride)
	{
	}

	public virtual void OverrideCategoryTitle(string textOverride)
	{
	}
}
