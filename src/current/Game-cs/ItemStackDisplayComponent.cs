/// <summary>
/// A slot that shows an item stack's sprite and quantity. When empty, the image is hidden through
/// alpha and the quantity is blank.
/// </summary>
public class ItemStackDisplayComponent : DisplayComponent
{
    public UnityEngine.UI.Image displayImage;

    public TMPro.TextMeshProUGUI quantityText;

    public ItemStack currentItemStack { get; private set; }

    private void Awake()
    {
        this.currentItemStack = null;
    }

    public void SetAsEmpty()
    {
        this.currentItemStack = null;
        this.displayImage.sprite = null;
        this.MakeImageInvisible();
        if (this.quantityText != null)
        {
            this.quantityText.text = "";
        }
    }

    public void Set(ItemStack stack)
    {
        // stack and its Item must not be null. The quantity label is optional and is skipped when
        // unassigned.
        this.currentItemStack = stack;
        this.displayImage.sprite = stack.Item.sprite;
        this.MakeImageVisible();
        if (this.quantityText != null)
        {
            this.quantityText.text = stack.Quantity.ToString();
        }
    }

    /// <summary>
    /// Only the alpha changes, so the image keeps its tint and Set can fill the slot again.
    /// </summary>
    private void MakeImageInvisible()
    {
        UnityEngine.Color color = this.displayImage.color;
        color.a = 0f;
        this.displayImage.color = color;
    }

    private void MakeImageVisible()
    {
        UnityEngine.Color color = this.displayImage.color;
        color.a = 255f;
        this.displayImage.color = color;
    }
}
