/*
 * Shows or hides three groups of GameObjects to match whether the linked Inventory is empty, full
 * or neither. The groups are set once when the component is enabled and again on every
 * ItemCountChanged event until it is disabled.
 */
using UnityEngine;

public class InventoryToggle : MonoBehaviour
{
    public Inventory _inventory;
    public GameObject[] _enabledIfEmpty;
    public GameObject[] _enabledIfFull;
    public GameObject[] _enabledIfNeither;

    private void Reset()
    {
        // When the component is added or reset in the editor, Unity calls Reset, which fills in an
        // Inventory found on the same GameObject.
        _inventory = GetComponent<Inventory>();
    }

    private void OnEnable()
    {
        if (_inventory != null)
        {
            // The count passed in is ignored; ValidateItemCount asks the inventory for its empty
            // and full state itself.
            ValidateItemCount(_inventory.GetMaxItemCount());
            _inventory.ItemCountChanged += ValidateItemCount;
        }
    }

    private void OnDisable()
    {
        if (_inventory != null)
        {
            // Unsubscribing here keeps the inventory from calling back into a disabled toggle.
            _inventory.ItemCountChanged -= ValidateItemCount;
        }
    }

    private void ValidateItemCount(int count)
    {
        bool empty = _inventory.IsEmpty();
        bool full = _inventory.IsFull();

        // Null slots in the arrays are skipped, so empty inspector entries are allowed.
        for (int i = 0; i < _enabledIfEmpty.Length; i++)
        {
            if (_enabledIfEmpty[i] != null)
            {
                _enabledIfEmpty[i].SetActive(empty);
            }
        }
        for (int i = 0; i < _enabledIfFull.Length; i++)
        {
            if (_enabledIfFull[i] != null)
            {
                _enabledIfFull[i].SetActive(full);
            }
        }
        for (int i = 0; i < _enabledIfNeither.Length; i++)
        {
            if (_enabledIfNeither[i] != null)
            {
                // The "neither" group is on only for a partly filled inventory.
                _enabledIfNeither[i].SetActive(!full && !empty);
            }
        }
    }
}
