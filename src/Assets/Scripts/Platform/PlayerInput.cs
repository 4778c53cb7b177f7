/*
 * Tracks input and cursor state for Rewired players. Disabling is counted per player and per map
 * category, and a category's maps stay enabled only while its counter is zero, so every Disable
 * must be matched by an Enable. The cursor is shown while at least one object has asked for it,
 * unless forced hidden or running on a console.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInput
{
    private bool _forceCursorInvisible = false;
    public bool forceCursorInvisible
    {
        get
        {
            return _forceCursorInvisible;
        }
        set
        {
            _forceCursorInvisible = value;
            UpdateCursorState();
        }
    }

    /// <summary>
    /// Counters keyed by Rewired player id, filled with zero for each player in the constructor;
    /// IsEnabled and CheckPlayerInputState read both dictionaries directly, so player ids are
    /// expected to be ones filled here.
    /// </summary>
    Dictionary<int, int> _disableCounts = new Dictionary<int, int>();
    Dictionary<int, int> _uiDisableCounts = new Dictionary<int, int>();
    public ActionDelegate<Action> ActiveControllerChanged = new ActionDelegate<System.Action>();

    /// <summary>
    /// Objects currently asking for the cursor; a set, so repeated AddShowCursor calls from one
    /// object are undone by a single RemoveShowCursor.
    /// </summary>
    HashSet<object> _showCursors = new HashSet<object>();

    public PlayerInput()
    {
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            _disableCounts.Add(i, 0);
            _uiDisableCounts.Add(i, 0);
        }
        // The request set is still empty here, so the cursor starts hidden.
        Cursor.visible = GetCursorActive();
        ReInput.ControllerConnectedEvent += ControllerConnectedEvent;
    }

    ~PlayerInput()
    {
        ReInput.ControllerConnectedEvent -= ControllerConnectedEvent;
    }

    private void ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        // A newly connected controller gets player 0's current map state applied.
        CheckPlayerInputState(0);
    }

    public bool IsEnabled(int playerId, CategoryType type = CategoryType.DEFAULT)
    {
        switch(type)
        {
            case CategoryType.DEFAULT: return _disableCounts[playerId] == 0;
            case CategoryType.UI: return _uiDisableCounts[playerId] == 0;
            // Categories without a counter are always reported as enabled.
            default: return true;
        }
    }

    public void Enable(int playerId, CategoryType type = CategoryType.DEFAULT)
    {
        int disableCount;
        switch (type)
        {
            case CategoryType.DEFAULT:
                disableCount = _disableCounts.ContainsKey(playerId) ? _disableCounts[playerId] : 0;
                // Clamped at zero so extra Enable calls cannot bank credit: Disable twice then
                // Enable once leaves 1 and the maps stay off; one more Enable reaches 0 and turns
                // them on.
                _disableCounts[playerId] = Mathf.Max(0, disableCount - 1);
                break;
            case CategoryType.UI:
                disableCount = _uiDisableCounts.ContainsKey(playerId) ? _uiDisableCounts[playerId] : 0;
                _uiDisableCounts[playerId] = Mathf.Max(0, disableCount - 1);
                break;
        }
        CheckPlayerInputState(playerId);
    }

    public void Disable(int playerId, CategoryType type = CategoryType.DEFAULT)
    {
        int disableCount;
        switch (type)
        {
            case CategoryType.DEFAULT:
                disableCount = _disableCounts.ContainsKey(playerId) ? _disableCounts[playerId] : 0;
                // Each Disable adds one level; the maps are switched off by CheckPlayerInputState
                // as soon as the count is above zero.
                _disableCounts[playerId] = disableCount + 1;
                break;
            case CategoryType.UI:
                disableCount = _uiDisableCounts.ContainsKey(playerId) ? _uiDisableCounts[playerId] : 0;
                _uiDisableCounts[playerId] = disableCount + 1;
                break;
        }
        CheckPlayerInputState(playerId);
    }

    public void EnableAllPlayersInput(CategoryType type = CategoryType.DEFAULT)
    {
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            Enable(i, type);
        }
    }

    public void DisableAllPlayersInput(CategoryType type = CategoryType.DEFAULT)
    {
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            Disable(i, type);
        }
    }

    private void CheckPlayerInputState(int playerId)
    {
        // The CategoryType value is passed as the Rewired map category id, so the DEFAULT and UI
        // enum values must match the category ids set up in Rewired.
        ReInput.players.GetPlayer(playerId).controllers.maps.SetMapsEnabled(_disableCounts[playerId] == 0, (int)CategoryType.DEFAULT);
        ReInput.players.GetPlayer(playerId).controllers.maps.SetMapsEnabled(_uiDisableCounts[playerId] == 0, (int)CategoryType.UI);
    }

    public void NotifyActiveControllerChanged()
    {
        ActiveControllerChanged.Invoke();
    }

    public bool JoystickAvailable()
    {
        return ReInput.players.GetPlayer(0).controllers.joystickCount > 0;
    }

    /// <summary>
    /// Adds a request to show the cursor
    /// </summary>
    /// <param name="showCursor"></param>
    public void AddShowCursor(object showCursor)
    {
        if (!_showCursors.Contains(showCursor))
        {
            _showCursors.Add(showCursor);
        }
        UpdateCursorState();
    }

    // Remove the cursor request...
    public void RemoveShowCursor(object showCursor)
    {
        if (_showCursors.Contains(showCursor))
        {
            _showCursors.Remove(showCursor);
        }
        UpdateCursorState();
    }
    // Only set the cursor only if there is more than one object assuming that we are shwoing the cursor...
    public void UpdateCursorState()
    {
        Cursor.visible = GetCursorActive();
    }

    // Internal method...
    private bool GetCursorActive()
    {
        // There is no reason to see the cursor on consoles...
        if (GameUtil.IsConsole())
        {
            return false;
        }
        // forceCursorInvisible wins over any pending requests; clearing it restores visibility
        // only if requests remain.
        return _showCursors.Count > 0 && !forceCursorInvisible;
    }
}
