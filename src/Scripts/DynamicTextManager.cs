using UnityEngine;
using TMPro;

public class DynamicTextManager : MonoBehaviour
{
    public GameObject _dynamicText;
    public FadeEverything _fadeOut;

    TextMeshPro _textMeshPro;

    private void Start()
    {
        // Takes the first TextMeshPro below _dynamicText, including inactive ones. Throws if there
        // is none.
        _textMeshPro = _dynamicText.GetComponentsInChildren<TextMeshPro>(true)[0];
    }

    public void DisplayText(string text, float fadeDelay = 9.0f, bool isOptional = false)
    {
        // Non-optional text always replaces what is showing.
        if(!isOptional || !_dynamicText.activeSelf) // Optional text never replaces text that is already on screen
        {
            string localizedText = text;

            GameUtil.ReplaceGlyphs(0, _textMeshPro, localizedText);
            _fadeOut._timeBeforeFade = fadeDelay; // You can say 9.0f which might be shorter than the time it will naturally stay on screen, but this is based off of _fadeTime

            // Activate to send to front
            _dynamicText.SetActive(false);
            // Toggling off and on re-runs OnEnable on the object and its children, even when it
            // was already active.
            _dynamicText.SetActive(true);
        }
    }
}
