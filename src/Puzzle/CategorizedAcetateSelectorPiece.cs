/*
 * Assigns acetate item stacks to selector categories. The category comes from the first acetate
 * additional data on the stack's item; anything else, such as non-stacks or items without that
 * data, uses the fallback category.
 */
using UnityEngine;

public class CategorizedAcetateSelectorPiece : CategorizedItemStackSelectorPiece
{
    protected override Category GetSelectorCategory(ICategorizable categorizable)
    {
        ItemStack itemStack = categorizable as ItemStack;
        if (itemStack != null)
        {
            foreach(var additionalDataEntry in itemStack.Item.AdditionalData)
            {
                if(additionalDataEntry is AcetateAdditionalData data)
                {
                    if(data != null)
                    {
                        return data.category;
                    }
                }
            }
        }
        return this._parameters.fallbackCategory;
    }
}
