/*
 * On each enable, resolves a target object, through an ObjectTarget if one is present, and finds
 * its inventory on the Character or else in its children. It then applies each listed
 * modification: positive quantities add items, negative ones remove the absolute amount, and zero
 * does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModifyInventoryOnEnable : MonoBehaviour
{
    public List<InventoryModification> modifications = new List<InventoryModification>();

    public Transform _target;

    [System.Serializable]
    public struct InventoryModification
    {
        public ItemData item;
        public int quantity;
    }

    private void OnEnable()
    {
        GameObject targetGo;
        ObjectTarget objectTarget = _target.GetComponent<ObjectTarget>();
        if (objectTarget != null)
        {
            targetGo = objectTarget.GetTarget();
        }
        else
        {
            targetGo = _target.gameObject;
        }

        Inventory inventory;
        Character character = targetGo.GetComponent<Character>();
        if (character != null && character._inventory != null)
        {
            inventory = character._inventory;
        }
        else
        {
            // Fallback used when the target has no Character or the Character has no inventory
            // assigned.
            inventory = targetGo.GetComponentInChildren<Inventory>();
        }

        if (inventory == null)
        {
            Debug.LogError("No inventory found on target for ModifyInventoryOnEnable", this.gameObject);
            return;
        }
        Debug.Log(inventory, inventory.gameObject);
        foreach (InventoryModification modif in modifications)
        {
            if (modif.quantity > 0)
            {
                inventory.AddItem(modif.item, modif.quantity);
            }
            if (modif.quantity < 0)
            {
                // Example: a quantity of -3 removes 3 of the item.
                inventory.RemoveItem(modif.item, Mathf.Abs(modif.quantity));
            }
        }
    }
}
