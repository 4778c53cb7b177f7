/*
 * One entry in the color menu's lists, set up either as a category icon or as an outfit preset
 * swatch. ColorMenuDisplay fills it, and ChangeColor previews the preset on the assigned UI
 * PaletteSwap. Entries set up as no-modifications keep the preset's sprite and skip both color
 * changes and the selected/unselected sprite swaps. The full-outfit subclass also tints three
 * extra images from fixed color slots of the preset before running the base setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ColorMenuDisplayComponent : DisplayComponent
{
    public BaseOutfitPresetData currentPresetStack { get; private set; }
    public Image displayImage;
    public Image selectedImage;
    public OutfitCategory currentCategory;
    public Sprite _selectedPresetSprite;
    public Sprite _normalSprite;
    public TMPro.TMP_Text _name;
    public bool _isCharacterComponent;
    /// <summary>
    /// Set by SetAsItemStack. When true, the entry shows the preset's sprite, and ChangeColor and
    /// the icon swaps do nothing.
    /// </summary>
    bool _isPresetWithoutModifications;

    private PaletteSwap _UIPaletteSwap;
    public PaletteSwap UIPaletteSwap
    {
        get
        {
            return _UIPaletteSwap;
        }
        set
        {
            _UIPaletteSwap = value;
        }
    }
    public Type type = Type.PresetStack;
    public enum Type
    {
        Category,
        PresetStack,
        Empty
    }


    /// <summary>
    /// Clears currentCategory so the entry no longer counts as a category. A normal preset is shown
    /// as a swatch tinted with its first color, so GetPresetData has to return at least one entry.
    /// </summary>
    public virtual void SetAsItemStack(BaseOutfitPresetData preset, bool noModifications = false)
    {
        _name.text = preset._name;
        _isPresetWithoutModifications = noModifications;
        type = Type.PresetStack;
        currentCategory = null;
        currentPresetStack = preset;
        if (noModifications)
        {
            displayImage.sprite = preset._sprite;
        }
        else
        {
            displayImage.color = preset.GetPresetData()[0].color;
        }

        MakeImageVisible();
    }

    public void SetAsCategory(OutfitCategory category)
    {
        type = Type.Category;
        currentCategory = category;
        displayImage.sprite = category._displayIcon;
        selectedImage.sprite = category._selectedDisplayIcon;
        MakeImageVisible();
    }

    public void ChangeColor()
    {
        // Passes the preset and the assigned UI PaletteSwap to ModifyColor. Nothing happens when
        // the manager or the preset is null.
        if (!_isPresetWithoutModifications && GameUtil.OutfitModifierManager != null && currentPresetStack != null)
        {
            GameUtil.OutfitModifierManager.ModifyColor(currentPresetStack, _UIPaletteSwap,true);
        }
    }

    void MakeImageInvisible()
    {
        Color displayColor = displayImage.color;
        displayColor.a = 0f;
        displayImage.color = displayColor;
    }

    void MakeImageVisible()
    {
        Color displayColor = displayImage.color;
        displayColor.a = 255;
        displayImage.color = displayColor;
    }

    public void ChangeIconToSelected()
    {
        if (!_isPresetWithoutModifications)
        {
            displayImage.sprite = _selectedPresetSprite;
            // The tint is set only when the preset has at least one color.
            if (currentPresetStack != null && currentPresetStack.GetPresetData().Length > 0)
            {
                displayImage.color = currentPresetStack.GetPresetData()[0].color;
            }
        }
    }

    public void ChangeIconToUnselected()
    {
        if (!_isPresetWithoutModifications)
        {
            displayImage.sprite = _normalSprite;
        }
    }
}

public class ColorMenuDisplayComponentFullOutfit : ColorMenuDisplayComponent
{
    public Image display2;
    public Image display3;
    public Image display4;
    /// <summary>
    /// Needs at least nine colors, since indexes 4, 5 and 8 are read. The extra images are tinted
    /// before the base call sets the name, sprite or main tint.
    /// </summary>
    public override void SetAsItemStack(BaseOutfitPresetData preset, bool noModifications = false)
    {
        this.display2.color = preset.GetPresetData()[4].color;
        this.display3.color = preset.GetPresetData()[5].color;
        this.display4.color = preset.GetPresetData()[8].color;
        base.SetAsItemStack(preset, noModifications);
    }
}
