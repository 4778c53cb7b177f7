/*
 * Keeps the chosen option in _usedInputSource, which is looked up in _inputSources from the saved
 * input source when enabled, for the settings to read. Activating steps right, and both directions
 * wrap around the list.
 */
using System;
using System.Collections.Generic;
using Rewired.Platforms;
using TMPro;

// Option cycling the primary input source of Windows (raw input, direct input); applied by the game settings.
public class ChangeInputSourceMenuAction : BaseMenuAction
{
    [Serializable]
    public struct InputSourceOption
    {
        public WindowsStandalonePrimaryInputSource inputSource;
        public LocalizedString text;
    }

    public TextMeshProUGUI _uiText;
    public List<InputSourceOption> _inputSources = new List<InputSourceOption>();

    /// <summary>
    /// Not serialized, so it is rebuilt from the saved options in OnEnable rather than kept from
    /// the inspector.
    /// </summary>
    [NonSerialized]
    public InputSourceOption _usedInputSource;

    private void OnEnable()
    {
        WindowsStandalonePrimaryInputSource saved = SaveManager.GetInstance().GetSaveOptions.inputSourceUsed;
        int index = _inputSources.FindIndex(o => o.inputSource == saved);
        // A saved source missing from the list still shows, as an option without text.
        _usedInputSource = index >= 0 ? _inputSources[index] : new InputSourceOption { inputSource = saved };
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
        if (_inputSources.Count == 0)
        {
            return;
        }
        int index = _inputSources.FindIndex(o => o.inputSource == _usedInputSource.inputSource);
        // A current source not in the list counts as index 0, so right lands on the second entry
        // and left on the last. For example, with 2 entries, index -1 and step -1: (0-1+2)%2 = 1.
        _usedInputSource = _inputSources[(Math.Max(index, 0) + step + _inputSources.Count) % _inputSources.Count];
        UpdateText();
    }

    private void UpdateText()
    {
        if (_uiText != null)
        {
            string label = _usedInputSource.text;
            // An option without text falls back to the enum value's name.
            _uiText.text = string.IsNullOrEmpty(label) ? _usedInputSource.inputSource.ToString() : label;
        }
    }
}
