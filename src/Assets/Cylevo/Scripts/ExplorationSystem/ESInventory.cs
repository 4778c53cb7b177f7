/*
 * Counts items and indexes them by property. AddItem bumps a count and files the item under each
 * of its properties, RemoveItem lowers the count and unfiles the item at zero, and GetItemOfType
 * intersects the property sets. Both mutators raise InventoryChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ESInventory
{
    public Dictionary<ItemData, int> _items = new Dictionary<ItemData, int>();
    public Dictionary<ItemProperty, HashSet<ItemData>> _propertyTable = new Dictionary<ItemProperty, HashSet<ItemData>>();

    public Action InventoryChanged;
    public void AddItem(ItemData item)
    {
        if (!_items.ContainsKey(item))
        {
            _items.Add(item, 1);
        }
        else
        {
            _items[item]++;
        }
        
        for (var i = 0; i < item.properties.Count; i++)
        {
            if (!_propertyTable.ContainsKey(item.properties[i]))
            {
                _propertyTable.Add(item.properties[i], new HashSet<ItemData>());
            }
            
            _propertyTable[item.properties[i]].Add(item);
        }
        
        if (InventoryChanged != null)
            InventoryChanged();
    }

    public void RemoveItem(ItemData item)
    {
        if (_items.ContainsKey(item))
        {
            // An item that reaches zero keeps its entry with count 0, which is why HasItem also
            // checks the count; an unknown item changes nothing and raises no event.
            _items[item]--;
            if (_items[item] <= 0)
            {
                for (var i = 0; i < item.properties.Count; i++)
                {
                    if (_propertyTable.ContainsKey(item.properties[i]))
                        _propertyTable[item.properties[i]].Remove(item);
                }
            }
            if (InventoryChanged != null)
                InventoryChanged();
        }
    }

    public bool HasItem(ItemData item)
    {
        return _items.ContainsKey(item) && _items[item] > 0;
    }

    public bool HasItemType(List<ItemProperty> properties)
    {
        return GetItemOfType(properties) != null;
    }

    /// <summary>
    /// Returns an item carrying every listed property, or null for an empty list or a property
    /// never indexed. Example: A indexes {x, y} and B indexes {y}, so [A, B] narrows to [y] and
    /// returns y; with several matches, whichever comes first in the list is returned.
    /// </summary>
    public ItemData GetItemOfType(List<ItemProperty> properties)
    {
        if (properties.Count == 0)
            return null;
        if (!_propertyTable.ContainsKey(properties[0]))
            return null;

        var items = new List<ItemData>(_propertyTable[properties[0]]);
        
        for (int i = 1; i < properties.Count; i++)
        {
            if (!_propertyTable.ContainsKey(properties[i]))
                return null;
            
            items = items.Intersect(_propertyTable[properties[i]]).ToList();

            if (items.Count == 0)
                return null;
        }
        
        if (items.Count > 0)
        {
            return items[0];
        }
        
        return null;
    }
}
