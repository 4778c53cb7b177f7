/*
 * Holds the chosen cap in _usedTargetFramerate, which is read from the saved options when enabled
 * and exposed for the settings to apply. Activating steps right, and both directions wrap around
 * _framerates.
 */
using System.Collections.Generic;
using TMPro;

// Option cycling the framerate cap (0 or less: no cap); applied by the video settings.
public class ChangeFramerateCapMenuAction : BaseMenuAction
{
    public TextMeshProUGUI _uiText;
    public List<int> _framerates = new List<int> { 30, 60, 120, 144, -1 };
    public LocalizedString _unlimitedText;

    private int _usedTargetFramerate;

    public int UsedTargetFramerate => _usedTargetFramerate;

    private void OnEnable()
    {
        _usedTargetFramerate = SaveManager.GetInstance().GetSaveOptions.targetFramerate;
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
        // With an empty list, the value and the text are left alone.
        if (_framerates.Count == 0)
        {
            return;
        }
        int index = _framerates.IndexOf(_usedTargetFramerate);
        // A saved value that isn't in the list starts from the first entry (right) or the last
        // (left). Otherwise the index wraps: in five entries, index 4 plus 1 gives (4+1+5)%5 = 0.
        index = index < 0 ? (step > 0 ? 0 : _framerates.Count - 1) : (index + step + _framerates.Count) % _framerates.Count;
        _usedTargetFramerate = _framerates[index];
        UpdateText();
    }

    private void UpdateText()
    {
        if (_uiText != null)
        {
            _uiText.text = _usedTargetFramerate > 0 ? _usedTargetFramerate.ToString() : (string)_unlimitedText;
        }
    }
}
