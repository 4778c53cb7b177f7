// The activity log's item message: an item and how many of it were gained (or lost).
using TMPro;
using UnityEngine.UI;

public class ItemCollectActivityMessage : ActivityLogMessage
{
    public TMP_Text _itemNameText;
    public TMP_Text _countText;
    public Image _itemSprite;

    public ItemData currentlyDisplaying { get; private set; }
    public int currentCount { get; private set; }

    public void SetDisplay(ItemData item, int count)
    {
        currentlyDisplaying = item;
        currentCount = count;
        if (_itemNameText != null)
        {
            _itemNameText.text = item.displayName;
        }
        if (_countText != null)
        {
            _countText.text = count.ToString("+0;-0");
        }
        if (_itemSprite != null)
        {
            _itemSprite.sprite = item.sprite;
        }
    }
}
