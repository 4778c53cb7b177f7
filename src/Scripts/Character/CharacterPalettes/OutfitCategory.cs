/*
 * Serializable pairing of outfit preset and character types with a display name string and two
 * icons.
 */
using System;
using UnityEngine;

[Serializable]
public class OutfitCategory
{
    public OutfitPresetType _outfitCategory;
    public OutfitCharacterType _outfitCharacter;
    public string _displayNameLoc;
    public Sprite _displayIcon;
    public Sprite _selectedDisplayIcon;
}
