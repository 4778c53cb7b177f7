/*
 * Starting an interaction shows a focus piece and focuses it for the interacting character's
 * controller. Hiding the piece elsewhere ends the interaction.
 */
using UnityEngine;

public class FocusUIPieceInteractionResponse : InteractionResponse
{
    public UIFocusPiece _UIPiece;

    protected override void OnInteractionStart()
    {
        _UIPiece.PieceHidden += OnPieceHidden;
        _UIPiece.Show();
        _UIPiece.Focus(interactingCharacter._controller);
    }

    protected override void OnInteractionEnd()
    {
        // Unsubscribes before Hide so that the PieceHidden raised by Hide does not call
        // InteractEnd again.
        _UIPiece.PieceHidden -= OnPieceHidden;
        _UIPiece.UnFocus();
        _UIPiece.Hide();
    }

    private void OnPieceHidden()
    {
        this.InteractEnd();
    }
}
