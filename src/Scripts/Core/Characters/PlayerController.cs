/*
 * Reads a player's input through Rewired, looking the player up by _playerId on every access, and
 * falls back to BaseController while virtual input is in use or the component is disabled. Every
 * frame it checks which controller was used last. On each change between keyboard or mouse and any
 * other device it raises SwitchedToKeyboardAndMouse or SwitchedToController. Player 0 registers
 * itself as the main player controller.
 */
using Rewired;
using UnityEngine;

public class PlayerController : BaseController
{
    public int _playerId;

    /// <summary>
    /// Starts true, so the first frame a non-keyboard device is last active raises
    /// SwitchedToController, while starting on keyboard or mouse raises nothing.
    /// </summary>
    private bool _usingKeyboardAndMouse = true;

    private Player player
    {
        get { return ReInput.players.GetPlayer(_playerId); }
    }

    protected virtual void Awake()
    {
        if (_playerId == 0)
        {
            GameUtil.MainPlayerController = this;
        }
    }

    protected virtual void Update()
    {
        Controller last = player.controllers.GetLastActiveController();
        if (last == null)
        {
            return;
        }
        bool keyboardAndMouse = last.type == ControllerType.Keyboard || last.type == ControllerType.Mouse;
        if (keyboardAndMouse != _usingKeyboardAndMouse)
        {
            _usingKeyboardAndMouse = keyboardAndMouse;
            if (keyboardAndMouse)
            {
                SwitchedToKeyboardAndMouse.Invoke();
            }
            else
            {
                SwitchedToController.Invoke();
            }
        }
    }

    private bool ReadsPlayer
    {
        get { return !useVirtualInput && enabled; }
    }

    public override bool GetActionStart(InputType inputType)
    {
        // InputType values are used directly as Rewired action ids, so the two numberings must
        // line up.
        return ReadsPlayer ? player.GetButtonDown((int)inputType) : base.GetActionStart(inputType);
    }

    public override bool GetAction(InputType inputType)
    {
        return ReadsPlayer ? player.GetButton((int)inputType) : base.GetAction(inputType);
    }

    public override bool GetActionStop(InputType inputType)
    {
        return ReadsPlayer ? player.GetButtonUp((int)inputType) : base.GetActionStop(inputType);
    }

    public override Vector2 GetRawDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
    {
        return ReadsPlayer ? new Vector2(player.GetAxis((int)horizontalId), player.GetAxis((int)verticalId)) : base.GetRawDirection(horizontalId, verticalId);
    }

    public override Vector2 GetNormalizedDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
    {
        if (!ReadsPlayer)
        {
            return base.GetNormalizedDirection(horizontalId, verticalId);
        }
        Vector2 raw = GetRawDirection(horizontalId, verticalId);
        // Input shorter than 0.2 (squared 0.04) counts as none and anything longer is scaled to
        // length 1, so (0.1, 0.15) gives zero and (0.3, 0) gives (1, 0).
        return raw.sqrMagnitude < 0.04f ? Vector2.zero : raw.normalized;
    }

    public override bool JoystickAvailable()
    {
        // Ignores ReadsPlayer, so it reports connected joysticks even under virtual input.
        return player.controllers.joystickCount > 0;
    }

    public override bool IsUsingKeyboardAndMouse()
    {
        return _usingKeyboardAndMouse;
    }

    public override bool IsPlayerControlled()
    {
        return true;
    }
}
