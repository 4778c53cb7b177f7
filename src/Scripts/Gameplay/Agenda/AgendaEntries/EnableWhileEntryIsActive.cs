/*
 * Toggles two sets of GameObjects while the parent agenda entry runs: _enabledWhileActive are
 * switched on and _disabledWhileActive off, and the reverse restores them. With
 * _mustBeAtTargetPosition set, the switch follows the entry's IsAtPosition and LeftPosition
 * events; otherwise it happens on Started. Ended and disabling this component always restore the
 * idle state.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableWhileEntryIsActive : MonoBehaviour
{
    public List<GameObject> _enabledWhileActive;
    public List<GameObject> _disabledWhileActive;
    public bool _mustBeAtTargetPosition = true;

    private BaseAgendaEntry _entry;

    private void Awake()
    {
        // Awake runs before OnEnable on the same component, so the entry is known when
        // subscribing; with no parent entry the component does nothing.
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

            // Replays Started for an entry already running; when arrival is required, this replay
            // changes nothing until the next IsAtPosition event.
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

            // Restores the objects on disable so none stay in their active-entry state after
            // unsubscribing.
            foreach (GameObject go in _enabledWhileActive)
            {
                go.SetActive(false);
            }

            foreach (GameObject go in _disabledWhileActive)
            {
                go.SetActive(true);
            }
        }
    }

    private void EntryStarted(BaseAgendaEntry entry)
    {
        if (!_mustBeAtTargetPosition)
        {
            foreach (GameObject go in _enabledWhileActive)
            {
                go.SetActive(true);
            }

            foreach (GameObject go in _disabledWhileActive)
            {
                go.SetActive(false);
            }
        }
    }

    private void EntryEnded(BaseAgendaEntry entry)
    {
        foreach (GameObject go in _enabledWhileActive)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in _disabledWhileActive)
        {
            go.SetActive(true);
        }
    }

    private void EntryAtPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            foreach (GameObject go in _enabledWhileActive)
            {
                go.SetActive(true);
            }

            foreach (GameObject go in _disabledWhileActive)
            {
                go.SetActive(false);
            }
        }
    }

    private void LeftPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            foreach (GameObject go in _enabledWhileActive)
            {
                go.SetActive(false);
            }

            foreach (GameObject go in _disabledWhileActive)
            {
                go.SetActive(true);
            }
        }
    }
}
