/// <summary>
/// Shows a category's icon, name and description in whichever UI fields are assigned whenever the
/// displayedCategory property is set.
/// </summary>
public class ItemCategoryDisplay : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Image categorySprite;

    public TMPro.TextMeshProUGUI categoryNameText;

    public TMPro.TextMeshProUGUI categoryDescriptionText;

    private Category _displayedCategory;

    public Category displayedCategory
    {
        get
        {
            return this._displayedCategory;
        }
        set
        {
            // A null category updates no visuals, so the previous category's icon and texts stay
            // on screen while the stored value becomes null.
            if (value != null)
            {
                if (this.categorySprite != null)
                {
                    this.categorySprite.sprite = value.icon;
                }
                if (this.categoryNameText != null)
                {
                    this.categoryNameText.text = value.displayNameLOC;
                }
                if (this.categoryDescriptionText != null)
                {
                    this.categoryDescriptionText.text = value.description;
                }
            }
            this._displayedCategory = value;
        }
    }
}
