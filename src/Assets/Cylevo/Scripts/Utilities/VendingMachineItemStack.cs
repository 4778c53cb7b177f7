/*
 * One vending slot: an item stack whose availability follows a quest.
 */
using System;
using UnityEngine;

[Serializable]
public class VendingMachineItemStack
{
    public ItemStack itemStack;
    [Tooltip("Undiscovered below DISCOVERED, for sale while ACTIVE, sold out once COMPLETE")]
    public BaseQuest quest;
}
