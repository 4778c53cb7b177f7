/*
 * ItemStack specialisation of the generic selectable piece events, with no added members.
 */
using UnityEngine;

public class ItemStackSelectablePieceEvents : SelectableObjectPieceEvents<ItemStack>
{
}
