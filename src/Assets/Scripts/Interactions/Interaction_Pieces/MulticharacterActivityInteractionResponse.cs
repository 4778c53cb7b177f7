/*
 * Joins the interacting character to a shared activity for the length of the interaction. It
 * listens for characters leaving and for the activity ending. When the activity ends, the
 * interaction is cancelled if _endOnActivityEnd is set, and then unlocked. End detaches both
 * handlers and calls LeaveActivity only if the character has not already left.
 */
using UnityEngine;

public class MulticharacterActivityInteractionResponse : InteractionResponse
{
    [Space(10)]
    public BaseMulticharacterActivity _multicharacterActivity;
    [Tooltip("Whether to end this interaction when the game ends, or wait until character leaves organically")]
    public bool _endOnActivityEnd;
    
    private bool _characterJoined;

    protected override void OnInteractionStart()
    {
        _multicharacterActivity.JoinActivity(interactingCharacter);
        _multicharacterActivity.CharacterLeft += CharacterLeftCallback;
        _multicharacterActivity.ActivityEnded += ActivityEndedCallback;
        _characterJoined = true;
    }

    private void ActivityEndedCallback()
    {
        if (_endOnActivityEnd)
        {
            InteractCancel();    
        }

        Unlock();
    }

    private void CharacterLeftCallback(Character character)
    {
        // Only the interacting character's departure counts; other characters leaving are ignored.
        if (character == interactingCharacter)
        {
            _characterJoined = false;
        }
    }

    protected override void OnInteractionEnd()
    {
        _multicharacterActivity.CharacterLeft -= CharacterLeftCallback;
        _multicharacterActivity.ActivityEnded -= ActivityEndedCallback;
        if (_characterJoined)
        {
            _multicharacterActivity.LeaveActivity(interactingCharacter);    
        }
    }

    public override void InteractCancel()
    {
        // The Lock here is released by Unlock in ActivityEndedCallback. The activity is asked to
        // cancel the character only while it is running.
        if (_cancelable && _multicharacterActivity.state == BaseMulticharacterActivity.ActivityState.Running)
        {
            Lock();
            _multicharacterActivity.CancelCharacter(interactingCharacter);
        }
        base.InteractCancel();
    }
}
