// The celebration shown when a boat improvement (a building's upgrade blueprint) is unlocked.
using TMPro;
using UnityEngine.UI;

public class ImprovementLearnedMessage : ActivityLogMessage
{
    public TextMeshProUGUI _improvementNameText;
    public Image _improvementSprite;

    public void Set(BoatStructureDecorationKnowledge improvement)
    {
        _improvementNameText.text = improvement._nameLOC;
        _improvementSprite.sprite = improvement._sprite;
    }
}
