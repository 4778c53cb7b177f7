/*
 * Keeps a toggle table in step with whether an inventory holds anything, re-checking on enable, on
 * start, when the inventory finishes loading and whenever its item count changes.
 */
using UnityEngine;

public class EnableWhenInventoryHasItems : MonoBehaviour
{
    public Inventory inventory;
    public ToggleTable whileHasItems;

    void OnEnable()
    {
        UpdateToggleCondition();
        inventory.ItemCountChanged += ItemCountChangedCallback;
        // The load callback is only needed while the inventory is not loaded yet, so the toggle is
        // re-checked once its saved contents arrive.
        if (!inventory.isLoaded)
        {
            inventory.Loaded += OnDataLoaded;
        }
    }

    private void OnDataLoaded()
    {
        UpdateToggleCondition();
    }

    void Start()
    {
        UpdateToggleCondition();
    }

    private void OnDisable()
    {
        inventory.ItemCountChanged -= ItemCountChangedCallback;
    }

    private void ItemCountChangedCallback(int count)
    {
        UpdateToggleCondition();
    }

    private void UpdateToggleCondition()
    {
        whileHasItems.Toggle(!inventory.IsEmpty());
    }

    private void Reset()
    {
        // Editor default: uses an Inventory on the same object.
        inventory = GetComponent<Inventory>();
    }
}
