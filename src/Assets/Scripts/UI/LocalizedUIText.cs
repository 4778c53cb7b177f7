using System;
using TMPro;
using UnityEngine;

// Puts a localized string on the text of its object, again when the locale changes; input tags ($ACTION$) become the glyphs of the player.
public class LocalizedUIText : MonoBehaviour
{
    public LocalizedString _localizedText;
    public TMP_Text _text;

    private int _forcedPlayerId = -1;

    public int forcedPlayerId
    {
        get
        {
            return _forcedPlayerId;
        }
        set
        {
            _forcedPlayerId = value;
            UpdateText();
        }
    }

    private void OnEnable()
    {
        Localization.LocaleChanged += UpdateText;
        UpdateText();
    }

    private void OnDisable()
    {
        Localization.LocaleChanged -= UpdateText;
    }

    private void UpdateText()
    {
        if (_text == null)
        {
            _text = GetComponent<TMP_Text>();
        }
        if (_text == null || _localizedText == null)
        {
            return;
        }
        string text = _localizedText;
        if (text.IndexOf('$') >= 0 && GameUtil.GlyphsManager != null)
        {
            GameUtil.ReplaceGlyphs(Math.Max(_forcedPlayerId, 0), _text, text);
        }
        else
        {
            _text.text = text;
        }
    }
}
