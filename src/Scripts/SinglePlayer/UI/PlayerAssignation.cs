using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using System.Collections.Generic;
using TMPro;
using System.Linq;

public class PlayerAssignation : MonoBehaviour
{

    [Header("Stella")]
    public Image _player1Icon;
    public TextMeshProUGUI _player1InputText;
    public TextMeshProUGUI _player1AssignedText;
    public GameObject _player1JoystickIcon;
    public GameObject _player1KeyboardIcon;
    [Header("Daffodil")]
    public Image _player2Icon;
    public TextMeshProUGUI _player2InputText;
    public TextMeshProUGUI _player2AssignedText;
    public GameObject _player2JoystickIcon;
    public GameObject _player2KeyboardIcon;

    public List<GameObject> _continueButtons = new List<GameObject>();    
    public InputType _inputToJoin = InputType.ACTION_ACCEPT;
    public InputType _inputToAccept = InputType.ACTION_ACCEPT;

    [Tooltip("Time to wait before registering next input after a player joins")]
    public float _inputWaitTimeAfterPlayersJoined = 0.5f;

    public LocalizedString translatedString;
    public UIFocusPiece focusedPieceWithController;


    [Tooltip("If false, player will only be able to continue after both players have joined. If true, player will only need to wait until first player has joined.")]
    public bool _canContinueAfter1PlayerJoined = false;
    public BaseMenuAction _continueAcceptMenuAction;
    public BaseMenuAction _newGameAcceptMenuAction;
    public BaseMenuAction _controlsAcceptMenuAction;


    private bool _player1Joined = false, _player2Joined = false;
    private List<int> _assignedJoysticks = new List<int>();
    private bool _keyboardReassigned = false;
    private float _realTimeEnabled = 0;

    private Player _player1;
    private float _fadedAlpha;
    private float _playerJoinedTime = 0;

    private PlayerAssignation.Assignation[] _currentAssignations = new PlayerAssignation.Assignation[2];

    private void Awake()
    {
        _fadedAlpha = _player1Icon.color.a;
    }

    private void OnEnable()
    {
        _player1 = ReInput.players.GetPlayer(0);
        SaveCurrentAssignations();
        ReassignAllToPlayer1();
        ResetValues();
        UpdateJoinTexts();
        _realTimeEnabled = Time.realtimeSinceStartup;
    }

    private void ResetValues()
    {
        _player1Joined = false;
        _player1InputText.gameObject.SetActive(true);
        _player1AssignedText.gameObject.SetActive(false);
        _player1Icon.color = new Color(_player1Icon.color.r, _player1Icon.color.g, _player1Icon.color.b, _fadedAlpha);
        _player1KeyboardIcon.SetActive(false);
        _player1JoystickIcon.SetActive(false);

        _player2Joined = false;
        _player2InputText.gameObject.SetActive(true);
        _player2InputText.color = new Color(_player2InputText.color.r, _player2InputText.color.g, _player2InputText.color.b, _fadedAlpha);
        _player2AssignedText.gameObject.SetActive(false);
        _player2Icon.color = new Color(_player2Icon.color.r, _player2Icon.color.g, _player2Icon.color.b, _fadedAlpha);
        _player2KeyboardIcon.SetActive(false);
        _player2JoystickIcon.SetActive(false);

        foreach (GameObject button in _continueButtons)
        {
            button.SetActive(false);
        }
        _assignedJoysticks = new List<int>();
        _keyboardReassigned = false;
    }

    private void SaveCurrentAssignations()
    {
        _currentAssignations[0] = new Assignation() { hasKeyboard = _player1.controllers.hasKeyboard };
        foreach (Joystick joystick in _player1.controllers.Joysticks)
        {
            _currentAssignations[0].joysticks.Add(joystick);
        }

        Player player2 = ReInput.players.GetPlayer(1);
        if (player2 != null)
        {
            _currentAssignations[1] = new Assignation() { hasKeyboard = player2.controllers.hasKeyboard };
            foreach (Joystick joystick in player2.controllers.Joysticks)
            {
                _currentAssignations[1].joysticks.Add(joystick);
            }
        }
    }

    private void Update()
    {
        //Time delay to not detect Options Menu button press from previous screen as valid input
        if (Time.realtimeSinceStartup < _realTimeEnabled + 0.17f)
        {
            return;
        }
        //Check for inputs
        if (!_player1Joined && _player1.GetButtonDown((int)_inputToJoin))
        {
            AssignController(0);
        }
        else if (!_player2Joined && _player1.GetButtonDown((int)_inputToJoin))
        {
            AssignController(1);
        }

        //Confirm assigning to start game
        if ((_player1Joined && _player2Joined) || (_canContinueAfter1PlayerJoined && _player1Joined))
        {
            if (Time.realtimeSinceStartup - _playerJoinedTime >= _inputWaitTimeAfterPlayersJoined)
            {
                Player player2 = ReInput.players.GetPlayer(1);

                if ((_player1Joined && _player1.GetButtonDown((int)_inputToAccept)) ||
                (_player2Joined && player2 != null && player2.GetButtonDown((int)_inputToAccept)))
                {
                    List<InputActionSourceData> inputSourceDataList = _player1.GetCurrentInputSources((int)_inputToJoin).ToList();
                    if (_player2Joined && player2 != null)
                    {
                        inputSourceDataList.AddRange(player2.GetCurrentInputSources((int)_inputToJoin).ToList());
                    }

                    foreach (InputActionSourceData sourceData in inputSourceDataList)
                    {
                        if (_assignedJoysticks.Contains(sourceData.controller.id) || (_keyboardReassigned && (sourceData.controllerType == ControllerType.Keyboard || sourceData.controllerType == ControllerType.Mouse)))
                        {
                            SaveBindings();
#if !UNITY_EDITOR
                            SaveManager.GetInstance().SaveOptionsFile();
                            foreach (Player iPlayer in ReInput.players.Players)
                            {
                                SaveManager.GetInstance().ApplyJoystickMapping(iPlayer.id);
                            }
#endif
                            GameUtil.ControllersManager.ControllerAssignationChangedInMenu();

                            if (_continueAcceptMenuAction.gameObject.activeInHierarchy)
                            {
                                _continueAcceptMenuAction.Activate();
                                return;
                            }
                            else if (_newGameAcceptMenuAction.gameObject.activeInHierarchy) 
                            {
                                _newGameAcceptMenuAction.Activate();
                                return;
                            }
                            else if (_controlsAcceptMenuAction.gameObject.activeInHierarchy)
                            {
                                _controlsAcceptMenuAction.Activate();
                                return;
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    private void AssignController(int playerId)
    {
        Player player = ReInput.players.GetPlayer(playerId);

        Player systemPlayer = ReInput.players.GetSystemPlayer();
        List<InputActionSourceData> inputSourceDataList = _player1.GetCurrentInputSources((int)_inputToJoin).ToList();
        inputSourceDataList.AddRange(systemPlayer.GetCurrentInputSources((int)_inputToJoin).ToList());

        foreach (InputActionSourceData sourceData in inputSourceDataList)
        {
            if (!_keyboardReassigned)
            {
                //Keyboard input was pressed
                if (sourceData.controllerType == ControllerType.Keyboard || sourceData.controllerType == ControllerType.Mouse)
                {
                    AssignKeyboardAndMouseToPlayer(player);
                    break;
                }
            }
            if (sourceData.controllerType == ControllerType.Joystick)
            {
                AssignJoystickToPlayer(player, sourceData.controller as Joystick);
                break;
            }
        }
    }

    private void AssignKeyboardAndMouseToPlayer(Player player)
    {
        //Can only assign a keyboard+mouse to Player2
        if (player.id == 1)
        {
            player.controllers.hasMouse = true;
            player.controllers.AddController(ControllerType.Keyboard, 0, true);
            player.controllers.AddController(ControllerType.Mouse, 0, true);
        }
        Debug.Log("Assigned Keyboard/Mouse to Player " + player.name);
        _keyboardReassigned = true;
        SetPlayerJoined(player.id, "Keyboard/Mouse", false);
    }

    private void AssignJoystickToPlayer(Player player, Joystick joystick)
    {
        if (!_assignedJoysticks.Contains(joystick.id))
        {
            //Only reassign controller
            player.controllers.AddController(joystick, true);
            _assignedJoysticks.Add(joystick.id);
            Debug.Log("Assigned " + joystick.name + " to Player " + player.name);
            SetPlayerJoined(player.id, joystick.name, true);
        }
    }

    private void SetPlayerJoined(int playerId, string controllerName, bool isJoystick)
    {
        if (playerId == 0)
        {
            _player1InputText.gameObject.SetActive(false);
            _player1AssignedText.text = controllerName;
            _player1AssignedText.gameObject.SetActive(true);
            _player1Icon.color = new Color(_player1Icon.color.r, _player1Icon.color.g, _player1Icon.color.b, 1);
            if (_canContinueAfter1PlayerJoined)
            {
                foreach (GameObject button in _continueButtons)
                {
                    button.SetActive(true);
                }
            }
            if (isJoystick)
            {
                _player1JoystickIcon.SetActive(true);
            }
            else
            {
                _player1KeyboardIcon.SetActive(true);
            }
            _playerJoinedTime = Time.realtimeSinceStartup;
            _player1Joined = true;
            //Show Player2 text fully to hint at next selection
            _player2InputText.color = new Color(_player2InputText.color.r, _player2InputText.color.g, _player2InputText.color.b, 1);
        }
        else
        {
            _player2InputText.gameObject.SetActive(false);
            _player2AssignedText.text = controllerName;
            _player2AssignedText.gameObject.SetActive(true);
            _player2Icon.color = new Color(_player2Icon.color.r, _player2Icon.color.g, _player2Icon.color.b, 1);
            if (!_canContinueAfter1PlayerJoined)
            {
                foreach (GameObject button in _continueButtons)
                {
                    button.SetActive(true);
                }
            }
            if (isJoystick)
            {
                _player2JoystickIcon.SetActive(true);
                _player1KeyboardIcon.SetActive(true);
            }
            else
            {
                _player2KeyboardIcon.SetActive(true);
            }

            _playerJoinedTime = Time.realtimeSinceStartup;
            _player2Joined = true;
        }

        UpdateJoinTexts();
    }

    private void SaveBindings()
    {
        SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Clear();
        foreach (Player player in ReInput.players.Players)
        {
            var savedAssignments = new SaveOptions.PlayerControllersBinding();
            savedAssignments._playerId = player.id;
            savedAssignments._joystick = player.controllers.joystickCount > 0 ? player.controllers.Joysticks[0].hardwareTypeGuid : System.Guid.Empty;
            savedAssignments._hasKeyboard = player.controllers.hasKeyboard;
            savedAssignments._hasMouse = player.controllers.hasMouse;
            SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Add(savedAssignments);
        }
    }

    private void UpdateJoinTexts()
    {
        PlayerController l_controller = focusedPieceWithController.activeController as PlayerController;
        int playerId = l_controller != null ? l_controller._playerId : 0;
        translatedString.Update();

        if (!_player1Joined && !_player2Joined)
        {
            if (l_controller != null)
            {
                if (ReInput.controllers.joystickCount > 0)
                {
                    Controller lastActiveController = ReInput.players.GetPlayer(playerId).controllers.GetLastActiveController();
                    if (l_controller != null)
                    {
                        if (ReInput.controllers.Joysticks.Contains(lastActiveController))
                        {
                            GameUtil.ReplaceGlyphsForController(playerId, _player1InputText, translatedString, lastActiveController);
                            GameUtil.ReplaceGlyphsForController(playerId, _player2InputText, translatedString, lastActiveController);
                        }
                        else
                        {
                            GameUtil.ReplaceGlyphsForController(playerId, _player1InputText, translatedString, ReInput.controllers.Joysticks[0]);
                            GameUtil.ReplaceGlyphsForController(playerId, _player2InputText, translatedString, ReInput.controllers.Joysticks[0]);
                        }
                    }
                }
                else
                {
                    GameUtil.ReplaceGlyphs(playerId, _player1InputText, translatedString);
                    GameUtil.ReplaceGlyphs(playerId, _player2InputText, translatedString);
                }
            }

        }
        else if (_player1Joined && !_player2Joined)
        {
            bool foundController = false;
            if (ReInput.controllers.joystickCount > 0)
            {
                foreach (Joystick joystick in ReInput.controllers.Joysticks)
                {
                    if (!_assignedJoysticks.Contains(joystick.id))
                    {
                        if (l_controller != null)
                        {
                            GameUtil.ReplaceGlyphsForController(playerId, _player2InputText, translatedString, joystick);
                        }
                        foundController = true;
                        break;
                    }
                }
            }

            if (!foundController && l_controller != null)
            {
                if (GameUtil.GetPlatformType() == PlatformType.CONSOLE)
                {
                    GameUtil.ReplaceGlyphsForController(playerId, _player2InputText, translatedString, ReInput.controllers.GetLastActiveController());
                }
                else
                {
                    GameUtil.ReplaceGlyphsForController(playerId, _player2InputText, translatedString, ReInput.controllers.Keyboard);
                }
            }
        }
    }

    public void ReassignAllToPlayer1()
    {
        if (_player1 == null)
        {
            _player1 = ReInput.players.GetPlayer(0);
        }
        
        foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
            _player1.controllers.AddController(joystick, true);
        }
        _player1.controllers.AddController(ControllerType.Keyboard, 0, true);
        _player1.controllers.AddController(ControllerType.Mouse, 0, true);

        Player player2 = ReInput.players.GetPlayer(1);
        if (player2 != null)
        {
            player2.controllers.ClearAllControllers();
        }
        SaveBindings();
    }
    
    public void RevertToPreviousAssignations()
    {
        if (_player1 == null)
        {
            _player1 = ReInput.players.GetPlayer(0);
        }
        
        foreach (Joystick joystick in _currentAssignations[0].joysticks)
        {
            _player1.controllers.AddController(joystick, true);
        }
        if (_currentAssignations[0].hasKeyboard)
        {
            _player1.controllers.AddController(ControllerType.Keyboard, 0, true);
            _player1.controllers.AddController(ControllerType.Mouse, 0, true);
        }

        Player player2 = ReInput.players.GetPlayer(1);
        if (player2 != null)
        {
            foreach (Joystick joystick in _currentAssignations[1].joysticks)
            {
                player2.controllers.AddController(joystick, true);
            }
            if (_currentAssignations[1].hasKeyboard)
            {
                player2.controllers.AddController(ControllerType.Keyboard, 0, true);
                player2.controllers.AddController(ControllerType.Mouse, 0, true);
            }
        }
        SaveBindings();
    }

    public void CanContinueAfter1PlayerJoined(bool newValue)
    {
        _canContinueAfter1PlayerJoined = newValue;
    }

    [System.Serializable]
    public class Assignation
    {
        public bool hasKeyboard = false;
        public List<Joystick> joysticks = new List<Joystick>();
    }
}
