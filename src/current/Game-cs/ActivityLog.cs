// The activity log's base: stacks the messages it is given and lets each one run out its time.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActivityLog : MonoBehaviour
{
    public Transform _messageContainer;
    public int _maxDisplayedMessages = 5;

    private List<ActivityLogMessage> _displayedMessages = new List<ActivityLogMessage>();

    public void DisplayMessage(ActivityLogMessage message)
    {
        if (message == null)
        {
            return;
        }
        // Remove fails only for a message not yet listed, so the handler is added once, and a
        // message shown again just moves to the end.
        if (!_displayedMessages.Remove(message))
        {
            message.Removed += MessageRemoved;
        }
        _displayedMessages.Add(message);
        message.transform.SetParent(_messageContainer != null ? _messageContainer : transform, false);
        message.transform.SetAsLastSibling();
        message.gameObject.SetActive(true);
        message.Display();

        // Only unexpired messages count toward the cap, oldest first: with a cap of 5 and 7
        // unexpired, the first two unexpired in the list get Expire.
        int excess = _displayedMessages.FindAll(p => !p.expired).Count - _maxDisplayedMessages;
        for (int i = 0; i < _displayedMessages.Count && excess > 0; i++)
        {
            if (!_displayedMessages[i].expired)
            {
                _displayedMessages[i].Expire();
                excess--;
            }
        }
    }

    /// <summary>
    /// Unsubscribing here lets a reused message subscribe again when it is shown.
    /// </summary>
    private void MessageRemoved(ActivityLogMessage message)
    {
        _displayedMessages.Remove(message);
        message.Removed -= MessageRemoved;
    }
}
