/*
 * Shows the shrine upgrade display, driven by the inherited sequence. Start saves and forces
 * _restartOnEnable and assigns the character like the base class, but passes the sequence to the
 * display instead of activating it. Hiding the display ends the interaction. The empty
 * InteractCancel means cancel requests do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using Rewired;

public class OpenShrineDisplayInteractionResponse : PlaySequenceInteractionResponse
{
	public ShrineUpgradeDisplay _display;
	
	protected override void OnInteractionStart()
	{
		base._oldRestartOnEnable = base._sequence._restartOnEnable;
		base._sequence._restartOnEnable = true;
		base._sequence.sequenceCharacter = interactingCharacter;
		_display.SetSequenceValues(_sequence);
		_display.Focus(interactingCharacter._controller);
		_display.Show();
		_display.PieceHidden += Terminate;
	}

	protected override void OnInteractionEnd()
	{
		base.OnInteractionEnd();
		_display.Hide();
		_display.UnFocus();
	}

	public override void InteractCancel ()
	{
	}

	private void Terminate()
    {
		if(running)
		{
			InteractEnd();
		}
    }
}
