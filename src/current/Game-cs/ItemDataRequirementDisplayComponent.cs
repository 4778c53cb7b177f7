/// <summary>
/// Shows an item's icon, name and current/required count, and can colour the count by whether the
/// requirement is met.
/// </summary>
public class ItemDataRequirementDisplayComponent : DisplayComponent
{
    public UnityEngine.UI.Image icon;

    public TMPro.TextMeshProUGUI itemName;

    public TMPro.TextMeshProUGUI quantity;

    public bool conditionalTextColors;

    public UnityEngine.Color hasEnoughCurrency;

    public UnityEngine.Color needsMoreCurency;

    public void Set(ItemData item, int currentCurrency, int requiredCurrency)
    {
        this.icon.sprite = item.sprite;
        this.itemName.text = item.displayName;
        // For example, 3 and 5 give "3/5".
        this.quantity.text = currentCurrency.ToString() + "/" + requiredCurrency.ToString();
        if (this.conditionalTextColors)
        {
            // Equal counts are treated as enough. With conditionalTextColors off, the text colour
            // is left unchanged.
            if (currentCurrency < requiredCurrency)
            {
                this.quantity.color = this.needsMoreCurency;
                return;
            }
            this.quantity.color = this.hasEnoughCurrency;
        }
    }
}
