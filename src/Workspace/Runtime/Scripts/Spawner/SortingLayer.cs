/*
 * Sorting layer names kept as string constants, so sorting layers can be referred to by name. Each
 * value must match a sorting layer name in the project settings exactly, since Unity looks sorting
 * layers up by name. sortingLayerStringArray lists all nine names in the order the constants are
 * declared.
 */
using UnityEngine;

public class SortingLayer
{
    public const string BACKGROUND = "Background";
    public const string MIDGROUND_BEHIND_CYLEVO = "Midground_Behind_Cylevo";
    public const string MIDGROUND_CYLEVO = "Midground_Cylevo";
	public const string MIDGROUND_BETWEEN = "Midground_Between";
	public const string DEFAULT = "Default";
    public const string MIDGROUND_FRONT = "Midground_Front";
    public const string FOREGROUND = "Foreground";
    public const string MUSICMINIGAME1 = "MusicMinigame1";
    public const string MUSICMINIGAME2 = "MusicMinigame2";

    public static string[] sortingLayerStringArray = new string[]
    {
        BACKGROUND,
        MIDGROUND_BEHIND_CYLEVO,
        MIDGROUND_CYLEVO,
        MIDGROUND_BETWEEN,
        DEFAULT,
        MIDGROUND_FRONT,
        FOREGROUND,
        MUSICMINIGAME1,
        MUSICMINIGAME2
    };
}
