/*
 * On each enable, shows _onText on the attached TextMeshProUGUI when every flag in _completeFlags
 * is set and none in _incompleteFlags is; otherwise it shows _offText. Empty arrays leave the
 * condition true. The text is not re-evaluated until the next enable.
 */
using UnityEngine;
using TMPro;

public class FlagDependentLocalizedText : MonoBehaviour
{
    public string _onText;
    public string _offText;

    public SearchableGameFlag[] _completeFlags;
    public SearchableGameFlag[] _incompleteFlags;

    // Check to see if the flags are on or off, and set the text
    private void OnEnable()
    {
        bool isComplete = true;
        foreach (SearchableGameFlag flag in _completeFlags)
        {
            if(!GameFlagManager.GetInstance().HasFlag(flag))
            {
                isComplete = false;
            }
        }

        foreach (SearchableGameFlag flag in _incompleteFlags)
        {
            if (GameFlagManager.GetInstance().HasFlag(flag))
            {
                isComplete = false;
            }
        }

        // A TextMeshProUGUI must be on this same object.
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();

        if (isComplete)
        {
            text.text = _onText;
        }
        else
        {
            text.text = _offText;
        }
    }
}
