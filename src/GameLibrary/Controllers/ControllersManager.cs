/*
 * Keeps Rewired controller assignment in step with connected hardware and with a pending
 * per-player choice made in menus. Awake registers the instance in GameUtil and maps controller
 * types to icons. Start retries every half second until Rewired is ready, then subscribes to
 * connect, pre-disconnect and last-active-joystick events. A connection hands a pad to player 0
 * when no player holds one, and a disconnection strips the device from every player and may fall
 * back to keyboard and mouse; both update the active joystick set. Menus fill
 * _temporaryAssignation through TemporaryAssignToPlayer and check it with
 * IsTemporaryAssignationValid.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControllersManager : MonoBehaviour
{
    /// <summary>
    /// GAMEPAD is an alias of JOYSTICK, both 0, so KEYBOARD is 1, NONE 2 and COUNT 3; the two
    /// aliased names are indistinguishable at runtime.
    /// </summary>
    public enum ControllerType : int
    {
        JOYSTICK = 0,
        GAMEPAD = JOYSTICK,
        KEYBOARD,
        NONE,
        COUNT
    }

    [HideInInspector]
    public Dictionary<ControllerType, Sprite> _controllerIcons = new Dictionary<ControllerType, Sprite>();

    public ActionDelegate<Action> AssignationChanged = new ActionDelegate<Action>();

    public ActionDelegate<Action> ControllerAssignationChanged = new ActionDelegate<Action>();

    public ActionDelegate<Action> ControllerBindingsChanged = new ActionDelegate<Action>();

    public ActionDelegate<Action<ControllerStatusChangedEventArgs>> AssignedControllerToPlayerZero = new ActionDelegate<Action<ControllerStatusChangedEventArgs>>();

    /// <summary>
    /// Player id to the controller type chosen in menus; GetCurrentAssignation hands out this same
    /// dictionary, so callers can change it without raising AssignationChanged.
    /// </summary>
    Dictionary<int, ControllerType> _temporaryAssignation = new Dictionary<int, ControllerType>();
    /// <summary>
    /// Joysticks seen connected or last used; GetUnassignedJoysticks ignores any joystick not in
    /// this set.
    /// </summary>
    HashSet<Joystick> _activeJoysticks = new HashSet<Joystick>();

    [SerializeField]
    public Sprite _keyboardImage;
    [SerializeField]
    public Sprite _joystickImage;
    [SerializeField]
    public Sprite _noneImage;


    bool _isAssigning = false;

    void Awake()
    {
        GameUtil.ControllersManager = this;
        _controllerIcons.Add(ControllerType.JOYSTICK, _joystickImage);
        _controllerIcons.Add(ControllerType.KEYBOARD, _keyboardImage);
        _controllerIcons.Add(ControllerType.NONE, _noneImage);
    }

    void Start()
    {
        if (ReInput.isReady)
        {
            ReInput.ControllerConnectedEvent += ReInput_ControllerConnectedEvent;
            ReInput.ControllerPreDisconnectEvent += ReInput_ControllerDisconnectedEvent;

            // Register for Last Active Controller Changed event
            // A player can only get the last controller of the Joystick type
            ReInput.controllers.AddLastActiveControllerChangedDelegate(ReInput_LastActiveControllerChanged, Rewired.ControllerType.Joystick);
            AddActiveJoysticks();

            if (GameUtil.IsConsole())
            {
                // On consoles player 0 loses keyboard and mouse 0, leaving it with pads only.
                ReInput.players.GetPlayer(0).controllers.RemoveController(Rewired.ControllerType.Keyboard, 0);
                ReInput.players.GetPlayer(0).controllers.RemoveController(Rewired.ControllerType.Mouse, 0);
            }
        }
        else
        {
            // Rewired is not ready yet: Start is re-run by name after half a second until it is,
            // and only then subscribes.
            Invoke("Start", 0.5f);
        }

    }

    /// <summary>
    /// Registers every joystick Rewired currently knows; ones already present are left as they are.
    /// </summary>
    public void AddActiveJoysticks()
    {
        foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
            if (!_activeJoysticks.Contains(joystick))
            {
                _activeJoysticks.Add(joystick);
            }
        }
    }

    /// <summary>
    /// Menu hooks that only raise the matching event for listeners.
    /// </summary>
    public void ControllerAssignationChangedInMenu()
    {
        ActionDelegateOverride.Invoke(ControllerAssignationChanged);
    }

    public void ControllerBindingsChangedInMenu()
    {
        ActionDelegateOverride.Invoke(ControllerBindingsChanged);
    }

    void OnDestroy()
    {
        // Must unsubscribe or errors will occur!!!
        if (ReInput.controllers != null)
            ReInput.controllers.RemoveLastActiveControllerChangedDelegate(ReInput_LastActiveControllerChanged, Rewired.ControllerType.Joystick);


        // These run even when Start never subscribed; removing a handler that was never added
        // leaves a C# event unchanged.
        ReInput.ControllerConnectedEvent -= ReInput_ControllerConnectedEvent;
        ReInput.ControllerPreDisconnectEvent -= ReInput_ControllerDisconnectedEvent;
    }

    /// <summary>
    /// Reapplies saved joystick mappings for every player, then gives the new pad to player 0 only
    /// if no player holds a joystick; the true flag lets Rewired take it from other players.
    /// </summary>
    void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        Joystick js = ReInput.controllers.GetJoystick(obj.controllerId);

        bool shouldAssignPadToPlayerZero = true;
        foreach (Player player in ReInput.players.Players)
        {
            SaveManager.GetInstance().ApplyJoystickMapping(player.id);
            // For joystick counts 0 and 0 the flag stays true; one player holding a pad turns it
            // false for good.
            shouldAssignPadToPlayerZero &= player.controllers.joystickCount == 0;
        }

        if (shouldAssignPadToPlayerZero)
        {
            Player player1 = ReInput.players.GetPlayer(0); // get Player 1
            if (player1 != null)
                player1.controllers.AddController(js, true);
        }

        if (!_activeJoysticks.Contains(js))
        {
            _activeJoysticks.Add(js);
        }

        // Raised on every connection, whether or not player 0 received the pad.
        ActionDelegateOverride.Invoke(AssignedControllerToPlayerZero, obj);
    }

    /// <summary>
    /// Subscribed to the pre-disconnect event, so GetJoystick still finds the pad. Each player
    /// drops it, and a saved binding whose joystick equals its hardware type GUID, shared by pads
    /// of the same model, is cleared.
    /// </summary>
    void ReInput_ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        Joystick js = ReInput.controllers.GetJoystick(obj.controllerId);
        // remove device
        for (var i = 0; i < ReInput.players.playerCount; i++)
        {
            ReInput.players.Players[i].controllers.RemoveController(obj.controllerType, obj.controllerId);

            if(SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Count > 0)
            {
                if (SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[i] != null && SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[i]._joystick == js.hardwareTypeGuid)
                {
                    SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[i]._joystick = Guid.Empty;
                }
            }
        }

        // && binds tighter than ||: keyboard and mouse go to player 0 when neither player 0 nor an
        // existing player 1 has the keyboard, or when player 0 has neither keyboard nor joystick.
        if (!ReInput.players.GetPlayer(0).controllers.hasKeyboard && ReInput.players.GetPlayer(1) != null && !ReInput.players.GetPlayer(1).controllers.hasKeyboard ||
            !ReInput.players.GetPlayer(0).controllers.hasKeyboard && ReInput.players.GetPlayer(0).controllers.joystickCount == 0)
        {
            ReInput.players.GetPlayer(0).controllers.AddController(Rewired.ControllerType.Keyboard, 0, true);
            ReInput.players.GetPlayer(0).controllers.AddController(Rewired.ControllerType.Mouse, 0, true);

            // The saved binding then records keyboard and mouse on player 0 and removes them from
            // player 1.
            if (SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Count > 0)
            {
                if (SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[0] != null)
                {
                    SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[0]._hasKeyboard = true;
                    SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[0]._hasMouse = true;
                }

                if(SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[1] != null)
                {
                    SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[1]._hasKeyboard = false;
                    SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[1]._hasMouse = false;
                }
            }
        }

        _activeJoysticks.Remove(js);
    }

    /// <summary>
    /// Registered only for joysticks, so the cast yields the pad; a pad's first activity adds it to
    /// the active set and tells GameUtil.Input.
    /// </summary>
    void ReInput_LastActiveControllerChanged(Controller controller)
    {
        Joystick joystick = controller as Joystick;
        if (!_activeJoysticks.Contains(joystick))
        {
            _activeJoysticks.Add(joystick);

            if (GameUtil.Input != null)
            {
                GameUtil.Input.NotifyActiveControllerChanged();
            }
        }
    }

    // Assign controller type to player id, to be checked with IsTemporaryAssignationValid
    public void TemporaryAssignToPlayer(int playerId, ControllerType type)
    {
        // Overwrites any earlier choice for the same player id.
        _temporaryAssignation[playerId] = type;
        ActionDelegateOverride.Invoke(AssignationChanged);
    }

    //  Check how many controllers are assign + determine if the assignation is valid, meaning :
    //      - One Keyboard max
    //      - A controller must be assign for player 0
    //      - Can't assign more joystick than available joystick
    public bool IsTemporaryAssignationValid()
    {
        int keyboardCount = 0;
        int joyCount = 0;
        bool player0HasController = false;

        // Player 0 must have been assigned first, or this indexer throws KeyNotFoundException.
        player0HasController = _temporaryAssignation[0] != ControllerType.NONE;

        foreach (var item in _temporaryAssignation)
        {
            if (item.Value == ControllerType.JOYSTICK)
            {
                joyCount++;
            }
            else if (item.Value == ControllerType.KEYBOARD)
            {
                keyboardCount++;
            }
        }


        // Example: player 0 KEYBOARD and players 1 and 2 JOYSTICK with one pad connected give
        // joyCount 2 against 1, so false; GAMEPAD entries count as JOYSTICK.
        return player0HasController && keyboardCount <= 1 && joyCount <= ReInput.controllers.joystickCount;
    }

    public Dictionary<int, ControllersManager.ControllerType> GetCurrentAssignation()
    {
        return _temporaryAssignation;
    }

    /// <summary>
    /// Lists active, connected joysticks that are not the first joystick of any player.
    /// </summary>
    public List<Joystick> GetUnassignedJoysticks()
    {
        List<Joystick> joysticks = new List<Joystick>();
        foreach (var joystick in ReInput.controllers.Joysticks)
        {
            if (_activeJoysticks.Contains(joystick))
            {
                bool assigned = false;
                foreach (var player in ReInput.players.Players)
                {
                    if (player.controllers.joystickCount > 0 && player.controllers.Joysticks[0] == joystick)
                    {
                        assigned = true;
                    }
                }
                if (!assigned)
                {
                    joysticks.Add(joystick);
                }
            }
        }

        return joysticks;
    }

    private bool IsKeyboardAssigned()
    {
        bool isKeyboardAssigned = false;
        foreach (var player in ReInput.players.Players)
        {
            if (player.controllers.hasKeyboard)
            {
                isKeyboardAssigned = true;
            }
        }

        return isKeyboardAssigned;
    }
}
