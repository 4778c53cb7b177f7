/*
 * On each enable, sends _text, with _secondText on a new line when that is not empty, to the
 * shared DynamicTextManager to fade after _fadeDelay seconds.
 */
using UnityEngine;

public class ShowDynamicText : MonoBehaviour
{
    public string _text = "Replace this text!";
    public string _secondText = string.Empty;
    public float _fadeDelay = 3.0f;

    private void OnEnable()
    {
        string textBlob = _text;
        if(_secondText != "" && _secondText != string.Empty)
        {
            textBlob += "\n" + _secondText;
        }

        GameUtil.DynamicTextManager.DisplayText(textBlob, _fadeDelay); // Send the text to the main screen
    }
}
