/*
 * Opens the character's inventory display while the character stands on the ground and the open
 * input is pressed. The behaviour cannot be interrupted. It blocks the pause screen for this
 * controller and gives the display focus. It ends when the display raises PieceHidden. The
 * selected stack is remembered on exit and selected again on the next open.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerBrowseInventoryBehaviour : BaseBehaviour
{
    private BasePlayerInventoryDisplay _display;

    private Inventory _inventory;

    private BaseController _controller;

    public ConfigurableInput _open;

    private float _timeButtonPressed;

    public List<BaseBehaviour> _bufferInputForBehaviours = new List<BaseBehaviour>();

    private float _timeToHoldButton = 0.5f;

    private ItemStack _lastSelectedStack;

    public override bool CanBeInterrupted()
    {
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        _display = _manager._character._inventoryDisplay;
    }

    protected override void InitiateInternal()
    {
        base.InitiateInternal();
        // Blocking is keyed on this behaviour and released in TerminateInternal with the same key.
        PauseScreen.BlockForController(_manager._controller, this);
        _timeButtonPressed = 0.0f;
        _inventory = _manager._character._inventory;
        _controller = _manager._controller;
        _display.inventory = _inventory;
        _display.Show();
        _display.Focus(_controller);
        // Hiding the display is what ends this behaviour, since CanBeInterrupted returns false.
        _display.PieceHidden += Terminate;

        if (_lastSelectedStack != null)
        {
            _display.TrySelectObject(_lastSelectedStack);
        }
    }

    protected override void TerminateInternal()
    {
        base.TerminateInternal();
        PauseScreen.UnblockForController(_manager._controller, this);
        _lastSelectedStack = _display.selectedObject;
        _inventory = null;
        _display.Hide();
        _display.UnFocus();
    }

    public override bool CanExecute()
    {
        // The inventory cannot open straight after the music behaviour.
        if (_manager._lastBehaviour is PlayerMusicBehaviour)
            return false;
        return _manager.physicsManager.isGrounded && base.CanExecute() && _open.GetInputPositive(controller) ? true : false;
    }
}
