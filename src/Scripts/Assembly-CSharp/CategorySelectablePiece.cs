/*
 * Renders a Category on a selectable tab: its icon, hovered icon and localized name, or a blank
 * tab when the category is null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CategorySelectablePiece : SelectableObjectPiece<Category>
{
    public Image displayImage;
    public Image selectedImage;
    public TextMeshProUGUI nameText;

    protected override void OnObjectChanged(Category oldCategory, Category newCategory)
    {
        if (newCategory != null)
        {
            // Reads the current target rather than the newCategory argument.
            SetAsItemCategory(target);
            return;
        }

        SetAsEmpty();
    }

    public void SetAsEmpty()
    {
        displayImage.sprite = null;
        // Clearing the sprite and zeroing alpha keeps an empty Image from rendering as a plain
        // rectangle.
        MakeImageInvisible();

        // nameText is optional on this prefab.
        if (nameText != null)
        {
            nameText.text = "";
        }
    }

    public void SetAsItemCategory(Category category)
    {
        displayImage.sprite = category.icon;
        selectedImage.sprite = category.hoveredIcon;
        MakeImageVisible();

        if (nameText != null)
        {
            nameText.text = category.displayNameLOC;
        }
    }

    private void MakeImageInvisible()
    {
        Color tempColor = displayImage.color;
        tempColor.a = 0f;
        displayImage.color = tempColor;
    }

    private void MakeImageVisible()
    {
        Color tempColor = displayImage.color;
        tempColor.a = 255f;
        displayImage.color = tempColor;
    }
}
