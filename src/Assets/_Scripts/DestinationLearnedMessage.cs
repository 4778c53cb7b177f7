/*
 * Shows a destination name in an activity log message, or the localized hint text while the
 * destination is only hinted. The destination is kept in currentKnowledge.
 */
using UnityEngine;
using TMPro;

public class DestinationLearnedMessage : ActivityLogMessage
{
    public string _hintedText;
    public LocalizedString _locHintedText;
    public NavDestination currentKnowledge { get; private set; }


    public TextMeshProUGUI _destinationNameText;


    public void Set(NavDestination destination)
    {
        currentKnowledge = destination;
        // A HINTED destination shows _locHintedText and never its real name.
        if (destination._state.visibility == NavVisibility.HINTED)
        {
            _destinationNameText.text = (string)_locHintedText;
        }
        else
        {
            _destinationNameText.text = (string)destination._displayBoxInfo._nameLOC;
        }
    }
}
