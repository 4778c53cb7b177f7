using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asset preset for a button's sprites, tint colours, sounds and transition. Presets differ per
/// state, so no field can be assumed constant.
/// </summary>
[Serializable]
[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/UI/ButtonData", order = 1)]
public class ButtonData : ScriptableObject
{
    // Color tint properties

    [Range(0f, 5f)]
    public float colorMultiplier;

    [Space(10)]
    [Header("SpriteSwap transition properties")]

    // Spritswap references: some properties need evaluating as your select a new Preset in order to get the right settings.
    // For example, in the active state the transition of a Toggle will be "None", but in the off state the transition will
    // be "SpriteSwap". Therefore, do not write anything here assuming certain properties will stay the same from state to state.
    public Sprite normalSprite;
    /// <summary>
    /// These sprites are only used when the transition is SpriteSwap.
    /// </summary>
    public Sprite highlightedSprite;
    public Sprite pressedSprite;
    public Sprite disabledSprite;
    public Sprite selectedSprite;

    [Header("Sounds")]
    public string selectSound = "";
    public string actionSound = "";
    public string cycleSound = "";
    public string cancelSound = "";

    // Transition
    [Space(10)]
    [Header("Transition")]
    public Selectable.Transition transition = Selectable.Transition.ColorTint;
    /// <summary>
    /// Every tint defaults to opaque white, which leaves the graphic's own colour unchanged under
    /// ColorTint.
    /// </summary>
    [Header("ColorTint transition properties")]
    public Color normalColor = new Color(1.0F, 1.0F, 1.0F, 1.0F);
    public Color highlightedColor = new Color(1.0F, 1.0F, 1.0F, 1.0F);
    public Color pressedColor = new Color(1.0F, 1.0F, 1.0F, 1.0F);
    public Color disabledColor = new Color(1.0F, 1.0F, 1.0F, 1.0F);
    public Color selectedColor = new Color(1.0F, 1.0F, 1.0F, 1.0F);

    // Properties for the text, kind of out of the scope of the actual button template, but still
    // justifiable to be included here since it is related on how the button looks visually.
    // Font swap, Stylistic alignment, Text move, are other examples.
    public bool _changeTextColor = true;

    // Color fade duration for state changes
    [Range(0f, 10f)]
    public float fadeDuration = 0.1F;
}
