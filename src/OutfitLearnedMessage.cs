// The celebration shown when an outfit is unlocked.
using TMPro;
using UnityEngine.UI;

public class OutfitLearnedMessage : ActivityLogMessage
{
    public TextMeshProUGUI _outfitNameText;
    public Image _outfitSprite;

    public void Set(BaseOutfitPresetData outfit)
    {
        _outfitNameText.text = outfit._name;
        _outfitSprite.sprite = outfit._sprite;
    }
}
