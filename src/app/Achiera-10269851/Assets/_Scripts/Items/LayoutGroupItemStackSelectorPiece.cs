/*
 * ItemStack specialisation of the generic layout-group selector, with no added members.
 */
using UnityEngine;

public class LayoutGroupItemStackSelectorPiece : LayoutGroupObjectSelectorPiece<ItemStack>
{
}
