/*
 * Serializable holders for a LUT change per layer and a color per tag, plus ColorChangeDispatcher,
 * which maps integer tags to colors that callers set and read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class LutChange
{
    public LutLayerType lutLayerType;
    public Texture2D lut;
    public AnimationCurve transition;
}

[System.Serializable]
public class ColorChange
{
    public ColorChangeTag colorChangeTag;
    public Color color;
}

public class ColorChangeDispatcher
{
    private Dictionary<int, Color> tagColors = new Dictionary<int, Color>();

    /**
     * Add or Update given color with given tag.
     */ 
    public void SetColor(int tag, Color color)
    {
        if (!tagColors.ContainsKey(tag))
        {
            tagColors.Add(tag, color);
        }
        else
        { 
            tagColors[tag] = color;
        }
    }

    public Color GetColor(int tag)
    {
        // An unset tag reads as Color.clear, fully transparent.
        if (tagColors.ContainsKey(tag)) {
            return tagColors[tag];
        }

        return Color.clear;
    }
}
