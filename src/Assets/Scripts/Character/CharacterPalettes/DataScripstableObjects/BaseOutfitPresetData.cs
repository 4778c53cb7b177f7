/*
 * A knowable outfit preset holding a name, sprite, types and color presets. Its specific game
 * event is OUTFIT_UNLOCKED, carrying this preset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OutfitPreset", menuName = "Cylevo/CharacterPalettes/OutfitPreset", order = 1)]
public class BaseOutfitPresetData : Knowledge
{
    public string _name;
    public Sprite _sprite;
    public OutfitCharacterType _outfitCharacterType;
    public OutfitPresetType _outfitPresetType;
    public bool _isKnownByDefault;
    public bool _dontCelebrate;

    [SerializeField]
    private ColorPreset[] _presetData = new ColorPreset[0];

    public ColorPreset[] GetPresetData()
    {
        return _presetData;
    }

    public void SetPresetData(ColorPreset[] presetData)
    {
        // Null is stored as an empty array, so this setter never leaves the data null.
        _presetData = presetData ?? new ColorPreset[0];
    }

    protected override void FireSpecificGameEvent()
    {
        GameUtil.EventManager.FireEvent(GameEventType.OUTFIT_UNLOCKED, new OutfitUnlockedEventParams(this));
    }
}
