/*
 * Tracks whether the game-option controls differ from the saved options and applies them when they
 * do. Cycle and slider events call CheckSettingsChanged, which compares each control with its
 * saved value and switches between the active and disabled apply prompts. Focusing another prompt
 * piece resets the pending state. Activate copies the values into the save options, sets
 * Application.runInBackground, switches Rewired's primary input source on Windows, then saves the
 * file.
 */
using Rewired.Platforms;

public class ApplyGameSettingsMenuAction : BaseMenuAction
{
  [UnityEngine.Space(10f)]
  public InputType _inputToApply = InputType.UI_COMMIT_TRADE;
  public string _applySound = "Action";
  public ScreenshakeSliderController _screenshakeSliderController;
  public VibrationSliderController _vibrationSliderController;
  public ChangeInputSourceMenuAction _changeInputSource;
  public TextScaleSliderController _textScaleSliderController;
  public ChangeRunInBackgroundMenuAction _runInBackground;
  public ChangeMapMouseControlMenuAction _mouseMapControl;
  public UnityEngine.GameObject _activatePrompt;
  public UnityEngine.GameObject _disabledActivatePrompt;
  public InputPromptControllerPiece promptController;
  /// <summary>
  /// True only while some control differs from the saved options; Activate does nothing otherwise.
  /// </summary>
  private bool _settingsChanged;

  protected override void Awake() => base.Awake();

  private void OnEnable()
  {
    // Every enable starts with no pending change and shows the disabled prompt.
    SetSettingsChanged(false);
    _changeInputSource.Cycled += CheckSettingsChanged;
    _runInBackground.Cycled += CheckSettingsChanged;
    _mouseMapControl.Cycled += CheckSettingsChanged;
    _screenshakeSliderController.SliderValueChanged += CheckSettingsChanged;
    _vibrationSliderController.SliderValueChanged += CheckSettingsChanged;
    _textScaleSliderController.SliderValueChanged += CheckSettingsChanged;
    promptController.PieceFocused += OnPieceFocused;
  }

  public void CheckSettingsChanged()
  {
    // Comparisons are exact, so moving a slider away and back to its saved value clears the
    // pending change. Vibration counts as changed when either its on/off flag or its intensity
    // differs.
    if (SaveManager.GetInstance().GetSaveOptions.inputSourceUsed != _changeInputSource._usedInputSource.inputSource || SaveManager.GetInstance().GetSaveOptions.runInBackground != _runInBackground.isEnabled || SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled != _mouseMapControl.isEnabled || SaveManager.GetInstance().GetSaveOptions.screenshakeIntensity != _screenshakeSliderController.SliderValue || SaveManager.GetInstance().GetSaveOptions.vibrationEnabled != _vibrationSliderController.VibrationEnabled || SaveManager.GetInstance().GetSaveOptions.vibrationIntensity != _vibrationSliderController.SliderValue || SaveManager.GetInstance().GetSaveOptions.textBubbleScale != _textScaleSliderController.SliderValue)
      SetSettingsChanged(true);
    else
      SetSettingsChanged(false);
  }

  /// <summary>
  /// Focusing another piece drops the pending flag without touching the control values.
  /// </summary>
  private void OnPieceFocused(BaseController controller) => SetSettingsChanged(false);

  public void SetSettingsChanged(bool settingsChanged)
  {
    _settingsChanged = settingsChanged;
    _activatePrompt.SetActive(settingsChanged);
    _disabledActivatePrompt.SetActive(!settingsChanged);
  }

  private void Update()
  {
    // Player 0 or 1 can press apply; with no pending change Activate does nothing.
    if (!Rewired.ReInput.players.GetPlayer(0).GetButtonDown((int) _inputToApply) && !Rewired.ReInput.players.GetPlayer(1).GetButtonDown((int) _inputToApply))
      return;
    Activate();
  }

  public override void Activate()
  {
    if (_settingsChanged)
    {
      AudioManager.PlaySound("UI", _applySound);
      SaveManager.GetInstance().GetSaveOptions.screenshakeIntensity = _screenshakeSliderController.SliderValue;
      SaveManager.GetInstance().GetSaveOptions.vibrationEnabled = _vibrationSliderController.VibrationEnabled;
      SaveManager.GetInstance().GetSaveOptions.vibrationIntensity = _vibrationSliderController.SliderValue;
      SaveManager.GetInstance().GetSaveOptions.runInBackground = _runInBackground.isEnabled;
      // Run in background takes effect right away as well as being saved.
      UnityEngine.Application.runInBackground = SaveManager.GetInstance().GetSaveOptions.runInBackground;
      SaveManager.GetInstance().GetSaveOptions.textBubbleScale = _textScaleSliderController.SliderValue;
      SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled = _mouseMapControl.isEnabled;
      if (GameUtil.GetPlatformType(false) == PlatformType.WINDOWS)
      {
        Rewired.ReInput.configuration.windowsStandalonePrimaryInputSource = _changeInputSource._usedInputSource.inputSource;
        // Choosing RawInput also turns on enhanced device support. The input source is saved and
        // InitiateOptions reruns only on Windows.
        if (_changeInputSource._usedInputSource.inputSource == WindowsStandalonePrimaryInputSource.RawInput)
          Rewired.ReInput.configuration.enhancedDeviceSupport = true;
        SaveManager.GetInstance().GetSaveOptions.inputSourceUsed = _changeInputSource._usedInputSource.inputSource;
        SaveManager.GetInstance().InitiateOptions();
      }
      // Marks that game options have been saved before the file is written.
      SaveManager.GetInstance().GetSaveOptions.hasSavedGameOptions = true;
      SaveManager.GetInstance().SaveOptionsFile();
      SetSettingsChanged(false);
    }
  }

  private void OnDisable()
  {
    _changeInputSource.Cycled -= CheckSettingsChanged;
    _runInBackground.Cycled -= CheckSettingsChanged;
    _mouseMapControl.Cycled -= CheckSettingsChanged;
    _screenshakeSliderController.SliderValueChanged -= CheckSettingsChanged;
    _vibrationSliderController.SliderValueChanged -= CheckSettingsChanged;
    _textScaleSliderController.SliderValueChanged -= CheckSettingsChanged;
    promptController.PieceFocused -= OnPieceFocused;
  }
}
