/*
 * Applies the controller-to-player assignation chosen in the options menu. Assignation changes,
 * controller connects and disconnects, and character changes on either player all lead to
 * UpdateButtonState. That method sets two flags which enable or grey out the button and prompt,
 * and which also gate the apply input in Update. On activation, off console, it rebinds Rewired
 * controllers in two passes: first from saved joystick bindings, then from whatever joysticks
 * remain. It then rewrites the saved bindings from the resulting Rewired state, saves, reapplies
 * joystick maps and notifies the controllers manager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ApplyControllersAssignationMenuAction : BaseMenuAction
{
  /// <summary>
  /// When false, Update ignores the apply input and activation only happens through a direct
  /// Activate call.
  /// </summary>
  public bool _canActivateWithInput = true;
  public InputType _inputToApply = InputType.UI_COMMIT_TRADE;
  public Color _buttonTextDisabledColor;
  public string _applySound = "Action";
  public ChangePlayerCharacterMenuAction _characterChoice;
  public InputPromptUI _applyPrompt;
  /// <summary>
  /// Captured from the label on enable; an alpha of zero is read as not yet captured.
  /// </summary>
  protected Color _buttonTextColor;
  /// <summary>
  /// Set when player 0 receives keyboard and mouse only as a fallback for player 1 having nothing;
  /// player 0's saved binding then records no keyboard, and the flag is cleared there.
  /// </summary>
  private bool _resetKeyboard;
  /// <summary>
  /// Makes the prompt's original colors captured only once, so a later enable cannot store the
  /// greyed disabled color as the original.
  /// </summary>
  private bool _applyPromptColorsSet;
  private Color _applyPromptTextColor;
  private Color _applyPromptKeyColor;
  /// <summary>
  /// Both flags start true, so Update accepts input until the first UpdateButtonState call
  /// recomputes them.
  /// </summary>
  private bool _isTempAssignationValid = true;
  private bool _isStellaPrimarySoloPlayer = true;

  protected override void Start() => base.Start();

  private void OnEnable()
  {
    GameUtil.ControllersManager.AssignationChanged += AssignationChanged;
    Rewired.ReInput.ControllerConnectedEvent += ControllerConnectedEvent;
    Rewired.ReInput.ControllerDisconnectedEvent += ControllerDisconnectedEvent;
    // Both players' character choices are watched because the check reads the other player's
    // assignation as well.
    _characterChoice.CharacterChanged += OnCharacterChanged;
    _characterChoice._otherPlayerSettings.CharacterChanged += OnCharacterChanged;
    if (_button == null)
      _button = GetComponent<BaseButton>();
    if (_buttonTextColor.a == 0f && _button != null)
      _buttonTextColor = _button.GetComponentInChildren<TMP_Text>().color;
    if (_applyPrompt != null && !_applyPromptColorsSet)
    {
      _applyPromptTextColor = _applyPrompt.text.color;
      _applyPromptKeyColor = _applyPrompt.optionalKeyText.color;
      _applyPromptColorsSet = true;
    }
  }

  private void OnDisable()
  {
    GameUtil.ControllersManager.AssignationChanged -= AssignationChanged;
    Rewired.ReInput.ControllerConnectedEvent -= ControllerConnectedEvent;
    Rewired.ReInput.ControllerDisconnectedEvent -= ControllerDisconnectedEvent;
    _characterChoice.CharacterChanged -= OnCharacterChanged;
    _characterChoice._otherPlayerSettings.CharacterChanged -= OnCharacterChanged;
  }

  protected virtual void AssignationChanged() => UpdateButtonState();

  protected virtual void OnCharacterChanged() => UpdateButtonState();

  private void ControllerConnectedEvent(Rewired.ControllerStatusChangedEventArgs obj) => UpdateButtonState();

  private void ControllerDisconnectedEvent(Rewired.ControllerStatusChangedEventArgs obj) => UpdateButtonState();

  protected virtual void UpdateButtonState()
  {
    if (_button == null)
      _button = GetComponent<BaseButton>();
    _isTempAssignationValid = GameUtil.ControllersManager.IsTemporaryAssignationValid();
    _isStellaPrimarySoloPlayer = true;
    Dictionary<int, ControllersManager.ControllerType> currentAssignation = GameUtil.ControllersManager.GetCurrentAssignation();
    currentAssignation.TryGetValue(_characterChoice._playerId, out ControllersManager.ControllerType playerControllerType);
    currentAssignation.TryGetValue(_characterChoice._otherPlayerSettings._playerId, out ControllersManager.ControllerType otherPlayerControllerType);
    // Apply is blocked in two cases. DAFFODIL is chosen for player 0 while player 1 has no
    // controller, or STELLA is chosen for player 1 while player 1 itself has no controller. For
    // example, player 0 on DAFFODIL with player 1 on NONE disables the button.
    if (_characterChoice._playerId == 0 && _characterChoice.CurrentCharacter == CharacterPlayed.DAFFODIL && otherPlayerControllerType == ControllersManager.ControllerType.NONE || _characterChoice._playerId == 1 && _characterChoice.CurrentCharacter == CharacterPlayed.STELLA && playerControllerType == ControllersManager.ControllerType.NONE)
      _isStellaPrimarySoloPlayer = false;
    if (_button != null)
    {
      _button.enabled = _isTempAssignationValid && _isStellaPrimarySoloPlayer;
      if (_button.enabled)
        _button.GetComponentInChildren<TMP_Text>().color = _buttonTextColor;
      else
        _button.GetComponentInChildren<TMP_Text>().color = _buttonTextDisabledColor;
    }
    if (!(_applyPrompt != null))
      return;
    if (_isTempAssignationValid && _isStellaPrimarySoloPlayer)
    {
      // Only the icon's alpha changes: 1 when apply is allowed, 0.5 when not; the text colors
      // return to the values captured in OnEnable.
      _applyPrompt.buttonIcon.color = new Color(_applyPrompt.buttonIcon.color.r, _applyPrompt.buttonIcon.color.g, _applyPrompt.buttonIcon.color.b, 1f);
      _applyPrompt.text.GetComponent<TMP_Text>().color = _applyPromptTextColor;
      _applyPrompt.optionalKeyText.GetComponent<TMP_Text>().color = _applyPromptKeyColor;
    }
    else
    {
      _applyPrompt.buttonIcon.color = new Color(_applyPrompt.buttonIcon.color.r, _applyPrompt.buttonIcon.color.g, _applyPrompt.buttonIcon.color.b, 0.5f);
      _applyPrompt.text.color = _buttonTextDisabledColor;
      _applyPrompt.optionalKeyText.color = _buttonTextDisabledColor;
    }
  }

  private void Update()
  {
    // A press of the apply input by Rewired player 0 or 1 triggers Activate, but only while both
    // validity flags hold.
    if (!_canActivateWithInput || !_isTempAssignationValid || !_isStellaPrimarySoloPlayer || !Rewired.ReInput.players.GetPlayer(0).GetButtonDown((int) _inputToApply) && !Rewired.ReInput.players.GetPlayer(1).GetButtonDown((int) _inputToApply))
      return;
    Activate();
  }

  public override void Activate()
  {
    // The character choice and saved character are updated on every platform; the controller
    // rebinding below runs only off console.
    _characterChoice.AssignCharacterToPlayerId();
    AudioManager.PlaySound("UI", _applySound);
    SaveManager.GetInstance().GetSaveOptions.characterPlayed = _characterChoice.CurrentCharacter;
    if (!GameUtil.IsConsole())
    {
      // Every player starts with no controllers, so the rebinding below builds each player's set
      // from scratch.
      foreach (Rewired.Player player in Rewired.ReInput.players.Players)
        player.controllers.ClearAllControllers();
      Dictionary<int, ControllersManager.ControllerType> currentAssignation = GameUtil.ControllersManager.GetCurrentAssignation();
      Dictionary<int, ControllersManager.ControllerType> unboundAssignations = new Dictionary<int, ControllersManager.ControllerType>();
      List<Rewired.Joystick> unassignedJoysticks = GameUtil.ControllersManager.GetUnassignedJoysticks();
      List<SaveOptions.PlayerControllersBinding> playersControllersBinding = SaveManager.GetInstance().GetSaveOptions._playersControllersBinding;
      int unassignedPlayerCount = 0;
      foreach (KeyValuePair<int, ControllersManager.ControllerType> keyValuePair in currentAssignation)
      {
        if (keyValuePair.Value == ControllersManager.ControllerType.NONE)
          ++unassignedPlayerCount;
      }
      // With two or more players on NONE, player 0 is forced onto keyboard; for example {0: NONE,
      // 1: NONE} becomes {0: KEYBOARD, 1: NONE}.
      if (unassignedPlayerCount >= 2)
        currentAssignation[0] = ControllersManager.ControllerType.KEYBOARD;
      // First pass: a player with a saved binding gets the remembered joystick, matched by
      // hardware type GUID, if it is still unassigned. Players with no saved binding, or whose
      // joystick was not found, are deferred to the second pass.
      foreach (KeyValuePair<int, ControllersManager.ControllerType> entry in currentAssignation)
      {
        KeyValuePair<int, ControllersManager.ControllerType> item = entry;
        SaveOptions.PlayerControllersBinding binding = playersControllersBinding.Find(p => p._playerId == item.Key);
        if (binding == null)
        {
          unboundAssignations.Add(item.Key, item.Value);
        }
        else
        {
          // Matching is by hardware type, so the first unassigned joystick of that type is taken;
          // the result is used only in the JOYSTICK case.
          Rewired.Joystick joystick = unassignedJoysticks.Find(j => j.hardwareTypeGuid == binding._joystick);
          switch (entry.Value)
          {
            case ControllersManager.ControllerType.NONE:
              // When player 1 gets nothing while player 0 is on a joystick, player 0 also receives
              // keyboard and mouse, and _resetKeyboard keeps that keyboard out of the saved
              // binding.
              if (item.Key == 1)
              {
                currentAssignation.TryGetValue(0, out ControllersManager.ControllerType firstPlayerControllerType);
                if (Rewired.ReInput.players.GetPlayer(0) != null && firstPlayerControllerType == ControllersManager.ControllerType.JOYSTICK)
                {
                  Rewired.ReInput.players.GetPlayer(0).controllers.AddController(Rewired.ControllerType.Keyboard, 0, false);
                  Rewired.ReInput.players.GetPlayer(0).controllers.AddController(Rewired.ControllerType.Mouse, 0, false);
                  _resetKeyboard = true;
                }
              }
              Rewired.ReInput.players.GetPlayer(item.Key).controllers.ClearAllControllers();
              break;
            case ControllersManager.ControllerType.KEYBOARD:
              Rewired.ReInput.players.GetPlayer(item.Key).controllers.AddController(Rewired.ControllerType.Keyboard, 0, false);
              Rewired.ReInput.players.GetPlayer(item.Key).controllers.AddController(Rewired.ControllerType.Mouse, 0, false);
              break;
            case ControllersManager.ControllerType.JOYSTICK:
              if (joystick != null)
              {
                Rewired.ReInput.players.GetPlayer(item.Key).controllers.AddController(joystick, true);
                // Removing the joystick from the list stops the second pass from handing it to
                // another player.
                unassignedJoysticks.Remove(joystick);
                break;
              }
              unboundAssignations.Add(item.Key, item.Value);
              break;
          }
        }
      }
      // Second pass: each deferred player takes the first joystick still unassigned; a JOYSTICK
      // player gets nothing when none remain.
      foreach (KeyValuePair<int, ControllersManager.ControllerType> keyValuePair in unboundAssignations)
      {
        Rewired.Joystick joystick = unassignedJoysticks.Count == 0 ? null : unassignedJoysticks[0];
        switch (keyValuePair.Value)
        {
          case ControllersManager.ControllerType.NONE:
            Rewired.ReInput.players.GetPlayer(keyValuePair.Key).controllers.ClearAllControllers();
            break;
          case ControllersManager.ControllerType.KEYBOARD:
            Rewired.ReInput.players.GetPlayer(keyValuePair.Key).controllers.AddController(Rewired.ControllerType.Keyboard, 0, false);
            Rewired.ReInput.players.GetPlayer(keyValuePair.Key).controllers.AddController(Rewired.ControllerType.Mouse, 0, false);
            break;
          case ControllersManager.ControllerType.JOYSTICK:
            if (joystick != null)
            {
              Rewired.ReInput.players.GetPlayer(keyValuePair.Key).controllers.AddController(joystick, true);
              unassignedJoysticks.Remove(joystick);
              break;
            }
            break;
        }
      }
      // Saved bindings are rebuilt from the live Rewired state, one per player, storing the first
      // joystick's hardware type or Guid.Empty when the player has none.
      SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Clear();
      foreach (Rewired.Player player in Rewired.ReInput.players.Players)
      {
        SaveOptions.PlayerControllersBinding playerControllersBinding = new SaveOptions.PlayerControllersBinding();
        playerControllersBinding._playerId = player.id;
        playerControllersBinding._joystick = player.controllers.joystickCount > 0 ? player.controllers.Joysticks[0].hardwareTypeGuid : System.Guid.Empty;
        if (player.id == 0 && _resetKeyboard)
        {
          playerControllersBinding._hasKeyboard = false;
          _resetKeyboard = false;
        }
        else
          playerControllersBinding._hasKeyboard = player.controllers.hasKeyboard;
        playerControllersBinding._hasMouse = player.controllers.hasMouse;
        SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Add(playerControllersBinding);
      }
      // Leftover joysticks go to player 0 only after the bindings are recorded, so they are not
      // written into the saved binding.
      for (int index = 0; index < unassignedJoysticks.Count; ++index)
        Rewired.ReInput.players.GetPlayer(0).controllers.AddController(unassignedJoysticks[index], true);
      // Options are saved before joystick maps are reapplied, and the controllers manager is
      // notified last.
      SaveManager.GetInstance().SaveOptionsFile();
      foreach (Rewired.Player player in Rewired.ReInput.players.Players)
        SaveManager.GetInstance().ApplyJoystickMapping(player.id);
      GameUtil.ControllersManager.ControllerAssignationChangedInMenu();
    }
    base.Activate();
  }
}
