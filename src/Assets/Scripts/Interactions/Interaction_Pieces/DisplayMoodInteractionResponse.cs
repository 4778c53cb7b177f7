/*
 * Creates a hidden MoodDisplay under this object in Awake. At start it links the display to the
 * parent SpiritManager, shows and focuses it, and ends the interaction when the display reports
 * itself hidden.
 */
using UnityEngine;

public class DisplayMoodInteractionResponse : InteractionResponse
{
	public MoodDisplay _displayTemplate;

	private MoodDisplay _display;

	private void Awake()
	{
		_display = Instantiate(_displayTemplate, transform);
		_display.Hide();
		_display.UnFocus();
	}

	protected override void OnInteractionStart()
	{
		_display.SetSpiritManager(GetComponentInParent<SpiritManager>());
		_display.Focus(interactingCharacter._controller);
		_display.Show();
		_display.PieceHidden += Terminate;
	}

	protected override void OnInteractionEnd()
	{
		_display.Hide();
		_display.UnFocus();
	}

	private void Terminate()
	{
		// PieceHidden can fire when no interaction is running; only a running one is ended.
		if (running)
		{
			InteractEnd();
		}
	}
}
