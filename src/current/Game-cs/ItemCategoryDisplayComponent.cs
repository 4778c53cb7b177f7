/// <summary>
/// A slot that shows a category icon plus a hovered variant. It is hidden by zeroing the alpha of
/// both images when empty and shown by raising their alpha when set.
/// </summary>
public class ItemCategoryDisplayComponent : DisplayComponent
{
    public UnityEngine.UI.Image displayImage;

    public UnityEngine.UI.Image hoveredImage;

    public Category currentItemCategory { get; private set; }

    private void Awake()
    {
        this.currentItemCategory = null;
    }

    public void SetAsEmpty()
    {
        this.currentItemCategory = null;
        // Only the main sprite is cleared; the hovered sprite stays assigned but is hidden by its
        // alpha.
        this.displayImage.sprite = null;
        this.MakeImageInvisible();
    }

    public void Set(Category category)
    {
        // category must not be null, since its icon is read right away; use SetAsEmpty to clear
        // the slot.
        this.currentItemCategory = category;
        this.displayImage.sprite = category.icon;
        this.hoveredImage.sprite = category.hoveredIcon;
        this.MakeImageVisible();
    }

    private void MakeImageInvisible()
    {
        UnityEngine.Color color = this.displayImage.color;
        color.a = 0f;
        this.displayImage.color = color;
        color = this.hoveredImage.color;
        color.a = 0f;
        this.hoveredImage.color = color;
    }

    private void MakeImageVisible()
    {
        UnityEngine.Color color = this.displayImage.color;
        color.a = 255f;
        this.displayImage.color = color;
        color = this.hoveredImage.color;
        color.a = 255f;
        this.hoveredImage.color = color;
    }
}
