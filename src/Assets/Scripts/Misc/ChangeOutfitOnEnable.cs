/*
 * On each enable, applies the outfit's colours through the outfit modifier. It uses the main
 * palette swap for the STELLA type and the cat palette swap for any other type.
 */
using UnityEngine;

public class ChangeOutfitOnEnable : MonoBehaviour
{
    public BaseOutfitPresetData outfit;

    public void OnEnable()
    {
        PaletteSwap paletteSwap;
        if (outfit._outfitCharacterType == OutfitCharacterType.STELLA)
        {
            paletteSwap = GameUtil.OutfitModifierManager._paletteSwap;
        } else
        {
            paletteSwap = GameUtil.OutfitModifierManager._catPaletteSwap;
        }
        GameUtil.OutfitModifierManager.ModifyColor(outfit, paletteSwap, false);
    }
}
