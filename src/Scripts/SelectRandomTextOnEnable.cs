/*
 * On each enable, picks one of _potentialTexts at random, prepends _prefix, and writes the result
 * to whichever text components are assigned.
 */
using UnityEngine;
using TMPro;

public class SelectRandomTextOnEnable : MonoBehaviour
{
    public TextMesh _text;
    public TMP_Text _textmeshPro;
    public string _prefix;
    public string[] _potentialTexts;
    public bool _isLocalized = true;

    private void OnEnable()
    {
        // The integer overload of Random.Range excludes its maximum, so the index runs from 0 to
        // Length-1. An empty array throws here.
        string selectedText = _prefix + _potentialTexts[Random.Range(0, _potentialTexts.Length)]; // What text is chosen
        if(_text != null)
        {
            // Clearing first makes an identical pick still arrive as a changed value.
            _text.text = "";
            _text.text = selectedText;
        }
        if(_textmeshPro != null)
        {
            _textmeshPro.text = "";
            _textmeshPro.text = selectedText;
        }
    }
}
