/*
 * Keeps a full list of the inventory's stacks and a filtered list of those that are non-null and
 * pass every filter. Assigning an inventory subscribes to its add and remove events so both lists
 * follow it. Any filter change rebuilds the filtered list from the full one. Subclasses hear the
 * changes through the abstract hooks only while the display is visible, and OnShown resends the
 * whole filtered list to catch up on changes made while hidden.
 */
using System.Collections.Generic;
using UnityEngine;

// Selector of a player's item stacks: keeps the stacks of its inventory, the ones passing its filters, and hands them to its subclass while visible.
public abstract class BasePlayerInventoryDisplay : ObjectSelectorPiece<ItemStack>
{
    public InputPromptControllerPiece _promptController;

    private Inventory _inventory;
    private List<ItemStack> _items = new List<ItemStack>();
    private List<ItemStack> _filteredItems = new List<ItemStack>();
    private List<IFilterer<ItemStack>> _filters = new List<IFilterer<ItemStack>>();

    protected List<ItemStack> filteredItems => _filteredItems;

    public Inventory inventory
    {
        get
        {
            return _inventory;
        }
        set
        {
            // The old inventory's handlers are removed first so a replaced inventory stops
            // updating this display.
            if (_inventory != null)
            {
                _inventory.ItemStackAdded -= Add;
                _inventory.ItemStackRemoved -= Remove;
            }
            _inventory = value;
            if (_inventory != null)
            {
                _inventory.ItemStackAdded += Add;
                _inventory.ItemStackRemoved += Remove;
                // Null slots are dropped before the stacks are stored.
                Set(_inventory.GetItems().FindAll(stack => stack != null));
            }
            else
            {
                Clear();
            }
        }
    }

    public void AddFilter(IFilterer<ItemStack> filter)
    {
        _filters.Add(filter);
        // Re-running Set from the current full list reapplies every filter from scratch.
        Set(new List<ItemStack>(_items));
    }

    public void RemoveFilter(IFilterer<ItemStack> filter)
    {
        // Nothing is rebuilt when the filter was not registered.
        if (_filters.Remove(filter))
        {
            Set(new List<ItemStack>(_items));
        }
    }

    public void ClearFilters()
    {
        _filters.Clear();
        Set(new List<ItemStack>(_items));
    }

    private bool Pass(ItemStack stack)
    {
        // With no filters, TrueForAll is true, so every non-null stack passes.
        return stack != null && _filters.TrueForAll(filter => filter.Pass(stack));
    }

    public override void Set(IEnumerable<ItemStack> stacks)
    {
        _items = new List<ItemStack>(stacks);
        _filteredItems = _items.FindAll(Pass);
        // While hidden, only the lists change; OnShown later sends the whole filtered list.
        if (visible)
        {
            OnFilteredItemsSet();
        }
    }

    public override void Add(ItemStack stack)
    {
        // The stack joins the full list even when it fails the filters, so a later filter change
        // can reveal it.
        _items.Add(stack);
        if (Pass(stack))
        {
            _filteredItems.Add(stack);
            if (visible)
            {
                OnFilteredStackAdded(stack);
            }
        }
    }

    public override void AddRange(IEnumerable<ItemStack> stacks)
    {
        List<ItemStack> added = new List<ItemStack>(stacks);
        _items.AddRange(added);
        added = added.FindAll(Pass);
        _filteredItems.AddRange(added);
        // The subclass is called only when at least one added stack passed.
        if (visible && added.Count > 0)
        {
            OnFilteredStacksAdded(added);
        }
    }

    public override void Remove(ItemStack stack)
    {
        _items.Remove(stack);
        // The subclass is told only about stacks it had been shown.
        if (_filteredItems.Remove(stack) && visible)
        {
            OnFilteredStackRemoved(stack);
        }
    }

    public override void Clear()
    {
        _items.Clear();
        _filteredItems.Clear();
        if (visible)
        {
            OnFilteredItemsCleared();
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        // The whole filtered list is sent so changes made while hidden reach the subclass.
        OnFilteredItemsSet();
        if (_promptController != null)
        {
            _promptController.Show();
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        if (_promptController != null)
        {
            _promptController.Hide();
        }
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        if (_promptController != null)
        {
            _promptController.Focus(activeController);
        }
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        if (_promptController != null)
        {
            _promptController.UnFocus();
        }
    }

    protected abstract void OnFilteredItemsSet();

    protected abstract void OnFilteredItemsCleared();

    protected abstract void OnFilteredStackAdded(ItemStack stack);

    protected abstract void OnFilteredStacksAdded(IEnumerable<ItemStack> stacks);

    protected abstract void OnFilteredStackRemoved(ItemStack stack);
}
