/*
 * A menu option that steps one player's forced glyph through _glyphOptions, in both directions.
 * Each step stores the choice in the save options, writes the options file at once and refreshes
 * the label. On enable the stored value is mapped back to a list index. An empty stored value
 * stands for AUTO.
 */
using System;
using System.Collections.Generic;
using TMPro;

// Option cycling the button glyphs forced for a player ("AUTO" follows the connected controller), kept in the save options.
public class ChangeForceGlyphMenuAction : BaseMenuAction
{
    public const string AutoGlyph = "AUTO";

    [Serializable]
    public struct GlyphOption
    {
        public string glyphName;
        public LocalizedString text;
    }

    public int _playerId;
    public TextMeshProUGUI _uiText;
    public List<GlyphOption> _glyphOptions = new List<GlyphOption>();

    private int _index;

    /// <summary>
    /// _playerId 0 reads and writes player 1's field; any other id uses player 2's.
    /// </summary>
    private string ForcedGlyph
    {
        get
        {
            SaveOptions options = SaveManager.GetInstance().GetSaveOptions;
            return _playerId == 0 ? options.forcedGlyphPlayer1 : options.forcedGlyphPlayer2;
        }
        set
        {
            SaveOptions options = SaveManager.GetInstance().GetSaveOptions;
            if (_playerId == 0)
            {
                options.forcedGlyphPlayer1 = value;
            }
            else
            {
                options.forcedGlyphPlayer2 = value;
            }
        }
    }

    private void OnEnable()
    {
        string forced = string.IsNullOrEmpty(ForcedGlyph) ? AutoGlyph : ForcedGlyph;
        // An unknown stored name gives FindIndex -1, which is clamped to the first option.
        _index = Math.Max(0, _glyphOptions.FindIndex(o => o.glyphName == forced));
        UpdateText();
    }

    public override void Activate()
    {
        CycleRight();
    }

    public override void CycleRight()
    {
        Cycle(1);
        base.CycleRight();
    }

    public override void CycleLeft()
    {
        Cycle(-1);
        base.CycleLeft();
    }

    private void Cycle(int step)
    {
        if (_glyphOptions.Count == 0)
        {
            return;
        }
        // Count is added before the modulo so stepping left from 0 wraps. For example, with 3
        // options, (0 - 1 + 3) % 3 = 2.
        _index = (_index + step + _glyphOptions.Count) % _glyphOptions.Count;
        // AUTO is stored as an empty string, the same value OnEnable reads back as AUTO.
        ForcedGlyph = _glyphOptions[_index].glyphName == AutoGlyph ? "" : _glyphOptions[_index].glyphName;
        SaveManager.GetInstance().SaveOptionsFile();
        UpdateText();
    }

    private void UpdateText()
    {
        if (_uiText != null && _index < _glyphOptions.Count)
        {
            string label = _glyphOptions[_index].text;
            // When the localized label is empty, the raw glyph name is shown instead.
            _uiText.text = string.IsNullOrEmpty(label) ? _glyphOptions[_index].glyphName : label;
        }
    }
}
