/*
 * Asset that holds one color, creatable from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorData", menuName = "Cylevo/Data/ColorData", order = 1)]
public class ColorData : ScriptableObject
{
    public Color color;
}
