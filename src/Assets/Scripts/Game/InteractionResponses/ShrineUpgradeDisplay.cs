// The shrine's upgrade screen: shows and focuses its upgrade track, plays the shrine's sequence on each purchase, closes on its close input.
using UnityEngine;

public class ShrineUpgradeDisplay : UIFocusPiece
{
    public UIFocusPiece _track;
    public UpgradeTrackDisplay _trackDisplay;
    public ConfigurableInput _closeInput;

    private PlaySequence _sequence;

    public void SetSequenceValues(PlaySequence sequence)
    {
        _sequence = sequence;
    }

    protected override void OnShown()
    {
        base.OnShown();
        _track.Show();
        _trackDisplay.Purchased += OnPurchased;
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _trackDisplay.Purchased -= OnPurchased;
        _track.Hide();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        Show(); // the shrine focuses the display before showing it: its track is shown, and so ready, first
        _track.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _track.UnFocus();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        if (_closeInput.GetInputPositive(activeController))
        {
            Hide();
        }
    }

    private void OnPurchased()
    {
        if (_sequence != null)
        {
            _sequence.gameObject.SetActive(false);
            _sequence.gameObject.SetActive(true);
        }
    }
}
