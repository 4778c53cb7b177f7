/*
 * SerializableItemStack is a save-ready copy of a stack that stores its item by name hash.
 * ItemStack is the live stack, and it reports every quantity change to QuantityChanged listeners
 * as a signed change.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SerializableItemStack : IItemStack
{
    public SerializableItemData item;
    public int quantity;

    public ItemData Item => item;

    public int Quantity => quantity;

    public SerializableItemStack(ItemStack aItemStack)
    {
        // The implicit conversion wraps the item; a null item stays null.
        this.item = aItemStack.Item;
        this.quantity = aItemStack.Quantity;
    }
}

[System.Serializable]
public class ItemStack : IItemStack, ICategorizable
{
    [SerializeField]
    private ItemData _item;
    [SerializeField]
    private int _quantity;
    [HideInInspector]
    public int _maxQuantity;
    public ItemData Item => _item;
    public int Quantity => _quantity;

    /// <summary>
    /// Listeners receive the change in quantity, not the new total.
    /// </summary>
    public ActionDelegate<Action<int>> QuantityChanged = new ActionDelegate<Action<int>>();

    public ItemStack(ItemData item, int quantity)
    {
        _item = item;
        _quantity = quantity;
    }

    public void Add(int quantity = 1)
    {
        _quantity += quantity;
        QuantityChanged.Invoke(quantity);
    }

    public void Remove(int quantity = 1)
    {
        // The quantity is clamped at 0, but the event still reports the full request. Removing 5
        // from 3 leaves 0 and reports -5.
        _quantity = Mathf.Clamp(Quantity - quantity, 0, Quantity);
        QuantityChanged.Invoke(-1 * quantity);
    }

    public static implicit operator bool(ItemStack stack)
    {
        // Lets `if (stack)` stand for a null check.
        return stack != null;
    }

    public Category GetCategory() 
    {
        if (_item == null) return null;
        return _item.GetCategory();
    }
}
