/*
 * Serializable save record holding two lists of color presets, the second one for the cat.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct OutfitColorSaveData
{
	public List<ColorPreset> savedColors;

	public List<ColorPreset> savedColorsCat;
}
