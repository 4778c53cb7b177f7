using UnityEngine;

/// <summary>
/// Keeps a temporary flag set while the inventory count lies inclusively between the minimum and
/// maximum. The count is checked on enable and again on every ItemCountChanged event until the
/// component is disabled.
/// </summary>
public class TempFlagOnInventoryCount : MonoBehaviour
{
	public Inventory _inventory;
	public SearchableGameFlag _flag;
	public int _minCount;
	public int _maxCount;

	private void Reset()
	{
		// Editor reset fills the inventory from the same object.
		_inventory = GetComponent<Inventory>();
	}

	private void OnEnable()
	{
		if(_inventory != null)
		{
			// The first check uses the inventory's maximum count. Later checks use the value
			// passed by ItemCountChanged.
			ValidateItemCount(_inventory.GetMaxItemCount());
			_inventory.ItemCountChanged += ValidateItemCount;
		}
	}

	private void OnDisable()
	{
		if(_inventory != null)
		{
			_inventory.ItemCountChanged -= ValidateItemCount;
		}
	}

	void ValidateItemCount(int count)
	{
		if(count >= _minCount && count <= _maxCount)
		{
			GameUtil.AddTempFlag(_flag);
		}
		else
		{
			GameUtil.RemoveTempFlag(_flag);
		}
	}
}
