/*
 * Applies outfit color presets to a player palette and a cat palette, and keeps two sets of colors
 * for each character. Pending colors change on every ModifyColor call, while saved colors in
 * OutfitColorSaveData change only on non-temporary calls or SaveAndApplyColorState. A temporary
 * change can be committed with SaveAndApplyColorState or undone with the reset methods, which copy
 * saved back into pending and repaint. ColorChanged fires only when saved data changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OutfitModifier : MonoBehaviour
{
    public PaletteSwap _paletteSwap;
    public PaletteSwap _catPaletteSwap;

    public event Action ColorChanged;

    private OutfitColorSaveData _saveData = new OutfitColorSaveData { savedColors = new List<ColorPreset>(), savedColorsCat = new List<ColorPreset>() };
    private readonly List<ColorPreset> _pendingColors = new List<ColorPreset>();
    private readonly List<ColorPreset> _pendingColorsCat = new List<ColorPreset>();

    public OutfitColorSaveData OutfitSaveData
    {
        get { return _saveData; }
    }

    public void ModifyColor(BaseOutfitPresetData preset, PaletteSwap paletteSwap, bool temporary)
    {
        bool cat = preset._outfitCharacterType == OutfitCharacterType.CAT;
        // The preset's character type picks which own palette also receives the colors; the passed
        // palette is painted first and not painted twice when it is that same palette.
        PaletteSwap characterPalette = cat ? _catPaletteSwap : _paletteSwap;
        ColorPreset[] colors = preset.GetPresetData();
        Apply(paletteSwap, colors);
        if (characterPalette != paletteSwap)
        {
            Apply(characterPalette, colors);
        }
        // Pending always records the change; saved only when it is not temporary.
        Store(cat ? _pendingColorsCat : _pendingColors, colors);
        if (!temporary)
        {
            Store(cat ? _saveData.savedColorsCat : _saveData.savedColors, colors);
            if (ColorChanged != null)
            {
                ColorChanged();
            }
        }
    }

    public void ResetPlayerColorStateToSaved()
    {
        Reset(_pendingColors, _saveData.savedColors, _paletteSwap);
    }

    public void ResetCatColorStateToSaved()
    {
        Reset(_pendingColorsCat, _saveData.savedColorsCat, _catPaletteSwap);
    }

    public void SaveAndApplyColorState()
    {
        Store(_saveData.savedColors, _pendingColors.ToArray());
        Store(_saveData.savedColorsCat, _pendingColorsCat.ToArray());
        Apply(_paletteSwap, _saveData.savedColors.ToArray());
        Apply(_catPaletteSwap, _saveData.savedColorsCat.ToArray());
        if (ColorChanged != null)
        {
            ColorChanged();
        }
    }

    private static void Reset(List<ColorPreset> pending, List<ColorPreset> saved, PaletteSwap palette)
    {
        // Pending is cleared before refilling, so ids added since the last save are dropped; the
        // palette is repainted from saved, but swaps whose ids saved doesn't list keep their
        // current color.
        pending.Clear();
        Store(pending, saved.ToArray());
        Apply(palette, saved.ToArray());
    }

    /// <summary>
    /// Upserts by id and stores copies, so later edits to the preset objects don't reach the stored
    /// lists; e.g. storing id 3 red into [id 3 blue, id 5 green] replaces the first entry in place.
    /// </summary>
    private static void Store(List<ColorPreset> target, ColorPreset[] colors)
    {
        foreach (ColorPreset color in colors)
        {
            ColorPreset copy = new ColorPreset(color.id) { name = color.name, color = color.color };
            int index = target.FindIndex(p => p.id == color.id);
            if (index >= 0)
            {
                target[index] = copy;
            }
            else
            {
                target.Add(copy);
            }
        }
    }

    /// <summary>
    /// A null palette is ignored, ids without a matching ColorSwap are skipped, and the lookup
    /// table is regenerated once after all swaps are set.
    /// </summary>
    private static void Apply(PaletteSwap palette, ColorPreset[] colors)
    {
        if (palette == null)
        {
            return;
        }
        foreach (ColorPreset color in colors)
        {
            ColorSwap swap = palette._paletteSwaps.Find(p => p.id == color.id);
            if (swap != null)
            {
                swap.toColor = color.color;
            }
        }
        palette.GenerateSwapLut();
    }
}
