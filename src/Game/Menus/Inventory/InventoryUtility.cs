using System.Collections.Generic;
using UnityEngine;

public class InventoryUtility
{
    /// <summary>
    /// As you may guess, this is a weird function, but it works.
    /// 
    /// If you have A, and you remove/add from it so that the new state is B, this function will return
    /// a list that tells you how to transform A into B. This is used when new inventories get created, because
    /// we want new items that are marked "Starting Inventory" to be added to to even saved inventories.
    /// 
    /// If A = B, nothing is returned
    /// </summary>
    /// <returns></returns>
    public static List<ItemStack> DiffItemStacks(IEnumerable<IItemStack> a, IEnumerable<IItemStack> b)
    {
        List<ItemStack> result = new List<ItemStack>();

        Dictionary<ItemData, int> diffStacks = new Dictionary<ItemData, int>();

        if(a != null)
        {
            foreach (IItemStack nextStack in a)
            {
                if (!diffStacks.ContainsKey(nextStack.Item))
                {
                    diffStacks.Add(nextStack.Item, nextStack.Quantity);
                }
                else
                {
                    diffStacks[nextStack.Item] += nextStack.Quantity;
                }
            }
        }

        if(b != null)
        {
            foreach (IItemStack nextStack in b)
            {
                if (!diffStacks.ContainsKey(nextStack.Item))
                {
                    diffStacks.Add(nextStack.Item, -nextStack.Quantity);
                }
                else
                {
                    diffStacks[nextStack.Item] -= nextStack.Quantity;
                }
            }
        }

        foreach (KeyValuePair<ItemData, int> nextStack in diffStacks)
        {
            if(nextStack.Key != null && nextStack.Value != 0)
            {
                result.Add(new ItemStack(nextStack.Key, nextStack.Value));
            }
        }

        return result;
    }

    /// <summary>
    /// Same as DiffItemStacks, but every entry counts as one unit. Entries of b are converted from
    /// SerializableItemData to ItemData before keying.
    /// </summary>
    public static List<ItemStack> DiffItemDatas(IEnumerable<ItemData> a, IEnumerable<SerializableItemData> b)
    {
        List<ItemStack> result = new List<ItemStack>();

        Dictionary<ItemData, int> diffStacks = new Dictionary<ItemData, int>();

        if (a != null)
        {
            foreach (ItemData nextStack in a)
            {
                if (!diffStacks.ContainsKey(nextStack))
                {
                    diffStacks.Add(nextStack, 1);
                }
                else
                {
                    diffStacks[nextStack] += 1;
                }
            }
        }

        if (b != null)
        {
            foreach (ItemData nextStack in b)
            {
                if (!diffStacks.ContainsKey((ItemData)nextStack))
                {
                    diffStacks.Add(nextStack, -1);
                }
                else
                {
                    diffStacks[nextStack] -= 1;
                }
            }
        }

        foreach (KeyValuePair<ItemData, int> nextStack in diffStacks)
        {
            if (nextStack.Key != null && nextStack.Value != 0)
            {
                result.Add(new ItemStack(nextStack.Key, nextStack.Value));
            }
        }

        return result;
    }
}
