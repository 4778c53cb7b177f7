/// <summary>
/// Holds a sprite renderer, a quantity label and an item stack for display.
/// </summary>
public class InventoryItemComponent : DisplayComponent
{
    public UnityEngine.SpriteRenderer _sprite;

    public TMPro.TMP_Text _quantity;

    public ItemStack _data;
}
