/*
 * A yes/no answer, which the player gives by accepting the highlighted entry or by cancelling, is
 * passed to ResponseReceived together with a UI sound.
 */
using System;
using UnityEngine;

// Yes/no question: the player moves between the two answers and accepts one (or cancels, which answers no).
public class CylevoYesNoMenuSelectorPiece : FreeFormSelectorPiece
{
    public int _yesIndex = 0;
    public InputType _acceptInput = InputType.ACTION_ACCEPT;
    public InputType _cancelInput = InputType.ACTION_CANCEL;

    public ActionDelegate<Action<bool>> ResponseReceived = new ActionDelegate<Action<bool>>();

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        // Input is ignored while hidden and for 0.17 s of real time after focus, so a press at the
        // moment of focusing is not read as an answer; real time keeps counting while the game is
        // paused.
        if (!visible || Time.realtimeSinceStartup < realTimeFocused + 0.17f)
        {
            return;
        }
        if (activeController.GetActionStart(_acceptInput))
        {
            // Yes only if the highlighted index is _yesIndex: with it at 0, accepting at index 1
            // answers no.
            Answer(currentIndex == _yesIndex);
        }
        else if (activeController.GetActionStart(_cancelInput))
        {
            Answer(false);
        }
    }

    private void Answer(bool answerIsYes)
    {
        AudioManager.PlaySound("UI", answerIsYes ? "Action" : "Cancel");
        ActionDelegateOverride.Invoke(ResponseReceived, answerIsYes);
    }
}
