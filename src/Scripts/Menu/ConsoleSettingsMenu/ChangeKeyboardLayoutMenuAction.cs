/*
 * Lets a player pick a keyboard layout from a fixed three-entry list and swaps that player's
 * Rewired keyboard maps to match. OnEnable rebuilds the list and selects the layout saved for the
 * player, and each cycle moves one step with wrap-around. Every cycle ends in ChangeKeyboardMap,
 * which reloads the maps, writes the choice to the save options and refreshes the rebinding
 * buttons' labels. Player id 0 uses the first saved layout field; every other id uses the second.
 */
using Rewired;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChangeKeyboardLayoutMenuAction : BaseMenuAction
{
    public int _playerId;

    public TextMeshProUGUI _uiText;

    public LocalizedString _dvorakString;

    public LocalizedString _azertyString;

    public LocalizedString _qwertyString;

    private int _usedSettingIndex;

    private List<KeyboardLayout> _availableKeyboardLayout;

    /// <summary>
    /// Holds the default struct until OnEnable finds the saved type, and keeps its previous value
    /// if no entry has that type.
    /// </summary>
    public KeyboardLayout _usedKeyboardLayout;

    protected override void Awake()
    {
        base.Awake();

        if (_uiText == null)
        {
            _uiText = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Start runs after the first OnEnable, so this redraws the layout OnEnable already
        // selected.
        _uiText.text = GetKeyboardLayoutString();
    }

    private void OnEnable()
    {
        // Rebuilt on every enable from the three localized-string fields; the order here is the
        // cycling order.
        _availableKeyboardLayout = new List<KeyboardLayout>()
        {
            new KeyboardLayout(_qwertyString, KeyboardLayoutType.DEFAULT),
            new KeyboardLayout(_dvorakString, KeyboardLayoutType.DVORAK),
            new KeyboardLayout(_azertyString, KeyboardLayoutType.AZERTY)
        };

        _allKeyboardLayout.Clear();
        _allKeyboardLayout.AddRange(_availableKeyboardLayout);

        KeyboardLayoutType keyboardLayoutType;
        if (_playerId == 0)
        {
            keyboardLayoutType = SaveManager.GetInstance().GetSaveOptions.keyboardLayout;
        }
        else
        {
            keyboardLayoutType = SaveManager.GetInstance().GetSaveOptions.keyboardLayoutPlayer2;
        }

        for (int i = 0; i < _allKeyboardLayout.Count; i++)
        {
            if (_allKeyboardLayout[i].keyboardLayoutType == keyboardLayoutType)
            {
                _usedKeyboardLayout = _allKeyboardLayout[i];
            }
        }

        _uiText.text = GetKeyboardLayoutString();
    }

    public override void Activate()
    {
        CycleRight();
    }

    public override void CycleRight()
    {
        bool foundCurrent = false;

        for (int i = 0; i < _allKeyboardLayout.Count; i++)
        {
            // Entries are matched by layout type only. Example: DVORAK at index 1 moves to index 2
            // (AZERTY), and AZERTY at index 2 wraps to index 0.
            if (_allKeyboardLayout[i].keyboardLayoutType == _usedKeyboardLayout.keyboardLayoutType)
            {
                foundCurrent = true;

                if (i == _allKeyboardLayout.Count - 1)
                {
                    _usedSettingIndex = 0;
                }
                else
                {
                    _usedSettingIndex = i + 1;
                }

                _usedKeyboardLayout = _allKeyboardLayout[_usedSettingIndex];
                _uiText.text = GetKeyboardLayoutString();

                // Only a found entry notifies the base class; the fallback below, which picks the
                // last entry, updates state and label without it.
                base.CycleRight();
                break;
            }
        }

        if (!foundCurrent)
        {
            _usedKeyboardLayout = _allKeyboardLayout[_allKeyboardLayout.Count - 1];
            _uiText.text = GetKeyboardLayoutString();
        }

        // Runs whether or not the current layout was found, so the maps always match the shown
        // choice.
        ChangeKeyboardMap();
    }

    public override void CycleLeft()
    {
        // Mirror of CycleRight, scanning from the end: index 0 wraps to the last entry, and an
        // unmatched current layout falls back to the first entry.
        bool foundCurrent = false;

        for (int i = _allKeyboardLayout.Count - 1; i >= 0; i--)
        {
            if (_allKeyboardLayout[i].keyboardLayoutType == _usedKeyboardLayout.keyboardLayoutType)
            {
                foundCurrent = true;

                if (i == 0)
                {
                    _usedSettingIndex = _allKeyboardLayout.Count - 1;
                }
                else
                {
                    _usedSettingIndex = i - 1;
                }

                _usedKeyboardLayout = _allKeyboardLayout[_usedSettingIndex];
                _uiText.text = GetKeyboardLayoutString();

                base.CycleLeft();
                break;
            }
        }

        if (!foundCurrent)
        {
            _usedKeyboardLayout = _allKeyboardLayout[0];
            _uiText.text = GetKeyboardLayoutString();
        }

        ChangeKeyboardMap();
    }

    /// <summary>
    /// Must run after _usedKeyboardLayout is set, because both the loaded layout id and the saved
    /// value are read from it.
    /// </summary>
    public void ChangeKeyboardMap()
    {
        Rewired.Player player = ReInput.players.GetPlayer(_playerId);

        // The Rewired arguments are controller type, controller id, category id and layout id.
        // These calls drop categories 0 and 1 in layouts 0, 1 and 2 on keyboard 0, so no map from
        // another layout stays loaded, and then disable any keyboard maps that remain.
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 0);
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 0);
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 1);
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 1);
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 2);
        player.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 2);
        player.controllers.maps.SetAllMapsEnabled(false, ControllerType.Keyboard, 0);

        // The layout enum's integer value is used directly as the Rewired layout id, so the enum
        // values must match the layout ids defined in Rewired; the last argument loads the maps
        // enabled.
        player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, 0, (int)_usedKeyboardLayout.keyboardLayoutType, true);
        player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, 1, (int)_usedKeyboardLayout.keyboardLayoutType, true);

        if (_playerId == 0)
        {
            SaveManager.GetInstance().GetSaveOptions.keyboardLayout = _usedKeyboardLayout.keyboardLayoutType;
        }
        else
        {
            SaveManager.GetInstance().GetSaveOptions.keyboardLayoutPlayer2 = _usedKeyboardLayout.keyboardLayoutType;
        }

        // Rebinding buttons show keys from the maps just replaced, so their labels are refreshed.
        UpdateAllBindingTexts();
    }

    public static void UpdateAllBindingTexts()
    {
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag("RebindingButton"))
        {
            ChangeKeyboardBindingMenuAction menuAction = obj.GetComponent<ChangeKeyboardBindingMenuAction>();
            if (menuAction != null)
            {
                menuAction.UpdateText();
            }
        }
    }

    private string GetKeyboardLayoutString()
    {
        return _usedKeyboardLayout.localizedString.ToString();
    }

    private List<KeyboardLayout> _allKeyboardLayout = new List<KeyboardLayout>();

    public struct KeyboardLayout
    {
        public LocalizedString localizedString;
        public KeyboardLayoutType keyboardLayoutType;

        public KeyboardLayout(LocalizedString localizedString, KeyboardLayoutType keyboardLayoutType)
        {
            this.localizedString = localizedString;
            this.keyboardLayoutType = keyboardLayoutType;
        }
    }
}
