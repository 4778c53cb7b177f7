/*
 * Registers this object's renderer with the PaletteSwap whose palette name matches _paletteName,
 * prefixed by a parent PaletteSwapGroup's group when _useSwapGroup is set. It then has that
 * palette update the renderer's material property block. This runs from Start and from OnValidate
 * in the editor. FindObjectsOfType(true) also finds inactive palettes, and the first match ends
 * the search.
 */
using UnityEngine;

public class UsePaletteSwap : MonoBehaviour
{
    public string _paletteName;
    public bool _useSwapGroup;

    private void Start()
    {
        OnValidate();
    }

    public string GetTargetPaletteSwapName()
    {
        PaletteSwapGroup group = _useSwapGroup ? GetComponentInParent<PaletteSwapGroup>() : null;
        return group != null ? group._group + _paletteName : _paletteName;
    }

    public void OnValidate()
    {
        Renderer target = GetComponent<Renderer>();
        if (target == null)
        {
            return;
        }
        string paletteName = GetTargetPaletteSwapName();
        foreach (PaletteSwap palette in FindObjectsOfType<PaletteSwap>(true))
        {
            if (PaletteSwap.GetPaletteName(palette.gameObject) == paletteName)
            {
                if (!palette._swappedRenderers.Contains(target))
                {
                    palette._swappedRenderers.Add(target);
                }
                palette.UpdateMaterialPropertyBlock(target);
                return;
            }
        }
    }
}
