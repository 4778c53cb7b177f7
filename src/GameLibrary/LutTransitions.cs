/*
 * Asset type created from the editor's Create menu that groups water and sky curves, per-layer LUT
 * changes, water and sky colors, a light modifier and tagged color changes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/LutTransitions", order = 3)]
public class LutTransitions : ScriptableObject
{
    public AnimationCurve waterTransition;
    public AnimationCurve skyTransition;

    public List<LutChange> lutChanges = new List<LutChange>();

    [Header("Water")]
    public Color frontWaterColor = Color.red;
    public Color backWaterColor = Color.blue;

    [Header("Sky")]
    public Color skyTopColor = Color.red;
    public Color skyBottomColor = Color.blue;
    [Header("Light")]
    public float lightModifier = 1;

    [Header("Color Changes")]
    public List<ColorChange> colorChanges = new List<ColorChange>();
}
