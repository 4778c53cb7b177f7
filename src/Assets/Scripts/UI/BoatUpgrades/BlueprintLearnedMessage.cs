/*
 * Shows a learned-blueprint log entry with the component's blueprint sprite and name. The first
 * conditional name whose condition holds replaces the default name.
 */
using UnityEngine;
using TMPro;


public class BlueprintLearnedMessage : ActivityLogMessage
{
    public BoatComponentData currentKnowledge { get; private set; }
    public TextMeshProUGUI _blueprintNameText;
    public UnityEngine.UI.Image _blueprintSprite;



    public void Set(BoatComponentData boatComponent)
    {
        // Stored so other code can read which component this message shows.
        currentKnowledge = boatComponent;
        _blueprintSprite.sprite = currentKnowledge._blueprintSprite;
        _blueprintNameText.text = boatComponent._componentNameLOC;
        foreach (var condLocString in boatComponent._conditionalBoatNames)
        {
            if (condLocString.condition.Evaluate())
            {
                _blueprintNameText.text = condLocString.locString;
                return;
            }
        }
    }
}
