/*
 * Opens either the keyboard or the gamepad rebinding screen for one Rewired player, and greys out
 * and disables its own button while that player has neither a joystick nor a keyboard. OnEnable
 * and OnDisable add and remove the controller connect and disconnect handlers that keep the button
 * state current. Activate picks a screen from the platform and the last active controller, then
 * passes the player id to the helpers before showing it.
 */
using Rewired;
using UnityEngine;

public class ShowRebindScreenMenuAction : BaseMenuAction
{
    public int _playerId;
    public GameObject _gamepadRebinding;
    public GameObject _keyboardRebinding;
    public LocalizedUIText _howToRebindGamepad;
    public ChangeKeyboardLayoutMenuAction _changeKeyboardLayout;
    public ChangeForceGlyphMenuAction _changeForceGlyphMenuAction;
    public Color _buttonTextDisabledColor;
    private Rewired.Player _player;
    private Color _baseColor;
    private TMPro.TMP_Text _rebindButtonText;
    private Rewired.Controller _controller;

    protected override void Awake()
    {
        base.Awake();
        _player = ReInput.players.GetPlayer(_playerId);
        _button = GetComponent<BaseButton>();
        _rebindButtonText = _button.GetComponentInChildren<TMPro.TMP_Text>();
        // Captured once here so ChangeButtonColor can restore the original colour after the
        // disabled colour was applied.
        _baseColor = _rebindButtonText.color;
    }

    void OnEnable()
    {
        ReInput.ControllerConnectedEvent += ControllerConnectedEvent;
        ReInput.ControllerDisconnectedEvent += ControllerDisconnectedEvent;
        // Refreshes the button at once, since the events only report changes made after
        // subscribing.
        ChangeButtonColor();
    }

    public override void Activate()
    {
        base.Activate();
        _player = ReInput.players.GetPlayer(_playerId);

        if (_player != null)
        {
            //Get new refs to player and controller
            _controller = _player.controllers.GetLastActiveController();

            GameObject _toActivate = null;

            // The keyboard counts only when the player owns one and the last input came from the
            // keyboard or the mouse.
            bool hasKeyboard = _player.controllers.hasKeyboard && (_controller.type == Rewired.ControllerType.Keyboard || _controller.type == Rewired.ControllerType.Mouse);

            // On PC with a gamepad attached but the mouse used last, this picks the keyboard
            // screen; on console this branch is never taken, so a joystick is required.
            if (!GameUtil.IsConsole() && (hasKeyboard || _player.controllers.joystickCount == 0)) // on PC, has keyboard or has no joysticks, use keyboard
            {
                _toActivate = _keyboardRebinding;

                if (_changeKeyboardLayout != null)
                {
                    _changeKeyboardLayout._playerId = _playerId;
                }
            }
            else if (_player.controllers.joystickCount > 0) // oh, we have a joystick!, use gamepad 
            {
                _toActivate = _gamepadRebinding;

                if (_howToRebindGamepad != null)
                {
                    _howToRebindGamepad.forcedPlayerId = _playerId;
                }

                if (_changeForceGlyphMenuAction != null)
                {
                    _changeForceGlyphMenuAction._playerId = _playerId;
                }
            }


            if (_toActivate != null)
            {
                // Passing true includes inactive children, which matters because the chosen screen
                // is still inactive here.
                var button_actions = _toActivate.GetComponentsInChildren<ChangeKeyboardBindingMenuAction>(true);

                foreach (var item in button_actions)
                {
                    item._playerId = _playerId;
                }

                _toActivate.SetActive(true);
            }
        }
    }

    private void ChangeButtonColor()
    {
        _player = ReInput.players.GetPlayer(_playerId);

        // Either device enables the button; for example, a PC player with only a keyboard keeps it
        // active.
        if (_player.controllers.joystickCount > 0 || _player.controllers.hasKeyboard)
        {
            _rebindButtonText.color = _baseColor;
            _button.enabled = true;
        }
        else
        {
            _rebindButtonText.color = _buttonTextDisabledColor;
            _button.enabled = false;
        }
    }

    private void ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        ChangeButtonColor();
    }

    private void ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        ChangeButtonColor();
    }

    void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= ControllerConnectedEvent;
        ReInput.ControllerDisconnectedEvent -= ControllerDisconnectedEvent;
    }
}
