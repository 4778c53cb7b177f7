/*
 * Creates a SpiritInfoDisplay under this object in Awake, opens it with the parent SpiritManager
 * and the character's controller at start, and closes it at end.
 */
using UnityEngine;

public class DisplaySpiritInfoInteractionResponse : InteractionResponse
{
	public SpiritInfoDisplay _displayTemplate;

	private SpiritInfoDisplay _display;

	private void Awake()
	{
		_display = Instantiate(_displayTemplate, transform);
	}
	
	protected override void OnInteractionStart()
	{
		_display.Open(GetComponentInParent<SpiritManager>(), interactingCharacter._controller);
	}

	protected override void OnInteractionEnd()
	{
		_display.Close();
	}
}
