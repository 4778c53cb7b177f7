/*
 * Holds a temporary game flag while the parent agenda entry is active. With
 * _mustBeAtTargetPosition set, the flag is added on arrival and removed on leaving; otherwise it
 * is added on Started. Ended and disabling the component always remove it.
 */
using UnityEngine;

public class FlagWhileEntryIsActive : MonoBehaviour
{
    public SearchableGameFlag _flag;
    public bool _mustBeAtTargetPosition = true;

    private BaseAgendaEntry _entry;

    private void Awake()
    {
        _entry = GetComponentInParent<BaseAgendaEntry>();
    }

    private void OnEnable()
    {
        if (_entry != null)
        {
            _entry.Started += EntryStarted;
            _entry.IsAtPosition += EntryAtPosition;
            _entry.LeftPosition += LeftPosition;
            _entry.Ended += EntryEnded;

            // Replays Started when enabled mid-entry; with arrival required, the flag waits for
            // the next IsAtPosition event.
            if (_entry.isActive)
            {
                EntryStarted(_entry);
            }
        }
    }

    private void OnDisable()
    {
        if (_entry != null)
        {
            _entry.Started -= EntryStarted;
            _entry.IsAtPosition -= EntryAtPosition;
            _entry.LeftPosition -= LeftPosition;
            _entry.Ended -= EntryEnded;
            
            // Removes the flag on disable so it cannot outlive the subscription.
            GameUtil.RemoveTempFlag(_flag);
        }
    }

    private void EntryStarted(BaseAgendaEntry entry)
    {
        if (!_mustBeAtTargetPosition)
        {
           GameUtil.AddTempFlag(_flag);
        }
    }

    private void EntryEnded(BaseAgendaEntry entry)
    {
        GameUtil.RemoveTempFlag(_flag);
    }

    private void EntryAtPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            GameUtil.AddTempFlag(_flag);
        }
    }

    private void LeftPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            GameUtil.RemoveTempFlag(_flag);
        }
    }
}
