/*
 * Opens the filing cabinet display for the interacting character's controller, and ends the
 * interaction when the display is hidden, for example by the back input.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilingCabinetInteractionResponse : InteractionResponse
{
    public FilingCabinetDisplay _display;

    protected override void OnInteractionStart()
    {
        _display.Show();
        _display.Focus(interactingCharacter._controller);
        _display.PieceHidden += Terminate;
    }

    protected override void OnInteractionEnd()
    {
        _display.Hide();
        _display.UnFocus();
    }

    private void Terminate()
    {
        if (running)
        {
            InteractEnd();
        }
    }
}
