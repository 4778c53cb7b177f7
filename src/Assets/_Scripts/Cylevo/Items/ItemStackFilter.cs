/*
 * Asset filter that ANDs every rule. An item must have every required property and none of the
 * excluded ones, match every required category and item, and avoid every excluded one. An empty
 * list imposes nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemFilter", menuName = "Cylevo/Item/ItemFilter")]
public class ItemStackFilter : BaseItemFilter
{
    public List<ItemProperty> requiredProperties;
    public List<ItemProperty> notPremittedProperties;
    public List<Category> requiredCategories;
    public List<Category> notPermittedCategories;
    public List<ItemData> requiredItems;
    public List<ItemData> notPermittedItems;

    public override bool Pass(ItemStack stack)
    {
        // A missing stack or item always fails.
        if (stack == null || stack.Item == null) return false;

        bool pass = true;
        foreach (ItemProperty requiredProperty in requiredProperties)
        {
            pass &= stack.Item.IsProperty(requiredProperty);
        }
        foreach (ItemProperty notPremittedProperty in notPremittedProperties)
        {
            // Listing ALL here excludes every item, because IsProperty(ALL) is always true.
            pass &= !stack.Item.IsProperty(notPremittedProperty);
        }
        foreach (Category requiredCategory in requiredCategories)
        {
            // Every entry must match, so two different required categories can never both pass.
            // The same holds for requiredItems.
            pass &= stack.GetCategory() == requiredCategory;
        }
        foreach (Category notPermittedCategory in notPermittedCategories)
        {
            pass &= stack.GetCategory() != notPermittedCategory;
        }
        foreach (ItemData requiredItem in requiredItems)
        {
            pass &= stack.Item == requiredItem;
        }
        foreach (ItemData notPermittedItem in notPermittedItems)
        {
            pass &= stack.Item != notPermittedItem;
        }
        return pass;
    }
}
