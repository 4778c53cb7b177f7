/// <summary>
/// Fills an item details panel from an ItemData, running the description through the shared text
/// parser. It also toggles a separate section that shows the item's glim value. Setting
/// displayedItem always hides that section, so ShowGlimValue must be called after the item is set.
/// </summary>
public class ItemDetailsDisplay : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Image itemSprite;

    public UnityEngine.GameObject additionalInformation;

    public TMPro.TextMeshProUGUI itemNameText;

    public TMPro.TextMeshProUGUI itemGlimValueText;

    public TMPro.TextMeshProUGUI itemDescriptionText;

    private ItemData _displayedItem;

    public ItemData displayedItem
    {
        get
        {
            return this._displayedItem;
        }
        set
        {
            // A null item leaves the old visuals on screen, but it still clears the stored item
            // and hides the extra section.
            if (value != null)
            {
                if (this.itemSprite != null)
                {
                    this.itemSprite.sprite = value.sprite;
                }
                if (this.itemNameText != null)
                {
                    this.itemNameText.text = value.displayName;
                }
                if (this.itemDescriptionText != null)
                {
                    // GameUtil.CylevoTextParser must already be registered when this runs.
                    this.itemDescriptionText.text = GameUtil.CylevoTextParser.Parse(value.descriptionWithDescriptors);
                }
            }
            this._displayedItem = value;
            if (this.additionalInformation != null)
            {
                this.additionalInformation.gameObject.SetActive(false);
            }
        }
    }

    public void ShowGlimValue(int glimValue)
    {
        if (this.additionalInformation != null)
        {
            this.additionalInformation.gameObject.SetActive(true);
        }
        if (this.itemGlimValueText != null)
        {
            this.itemGlimValueText.text = glimValue.ToString();
        }
    }

    /// <summary>
    /// Shows or hides the glim section without changing its text.
    /// </summary>
    public void RefreshGlimValueDisplay(bool showGlimValueDisplay)
    {
        if (this.additionalInformation != null)
        {
            this.additionalInformation.gameObject.SetActive(showGlimValueDisplay);
        }
    }
}
