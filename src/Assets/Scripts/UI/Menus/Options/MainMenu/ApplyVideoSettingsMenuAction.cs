/*
 * Tracks whether the video-option menu entries differ from the saved video options and applies
 * them together. The eight entries are gathered into _menuActions, so OnEnable and OnDisable can
 * hook and unhook CheckSettingsChanged on each entry's Cycled in one loop. Activate writes every
 * entry into the save options, applies and saves them, and forces a LUT layer update when graphics
 * quality switched between LOW and HIGH.
 */
using System.Collections.Generic;

public class ApplyVideoSettingsMenuAction : BaseMenuAction
{
  public InputType _inputToApply = InputType.UI_COMMIT_TRADE;
  public string _applySound = "Action";
  public ChangeScreenModeMenuAction _screenMode;
  public ChangeResolutionMenuAction _resolution;
  public ChangeVSyncMenuAction _vsync;
  public ChangeTextureQualityMenuAction _textureQuality;
  public ChangeLowGraphicsModeMenuAction _lowGraphicMode;
  public ChangeFramerateCapMenuAction _framerateMenu;
  public ChangeTextureStreamingMenuAction _textureStreaming;
  public ChangeMemoryBudgetMenuAction _memoryBudget;
  public UnityEngine.GameObject _activatePrompt;
  public UnityEngine.GameObject _disabledActivatePrompt;
  public InputPromptControllerPiece promptController;
  private bool _settingsChanged;
  /// <summary>
  /// Filled once, in Awake or in OnEnable if that runs first; the count checks prevent adding the
  /// entries twice.
  /// </summary>
  private List<BaseMenuAction> _menuActions = new List<BaseMenuAction>();

  protected override void Awake()
  {
    base.Awake();
    if (_menuActions.Count != 0)
      return;
    AddMenuActionsToList();
  }

  private void AddMenuActionsToList()
  {
    _menuActions.Add(_screenMode);
    _menuActions.Add(_resolution);
    _menuActions.Add(_vsync);
    _menuActions.Add(_textureQuality);
    _menuActions.Add(_lowGraphicMode);
    _menuActions.Add(_framerateMenu);
    _menuActions.Add(_textureStreaming);
    _menuActions.Add(_memoryBudget);
  }

  private void OnEnable()
  {
    SetSettingsChanged(false);
    _activatePrompt.SetActive(false);
    _disabledActivatePrompt.SetActive(true);
    if (_menuActions.Count == 0)
      AddMenuActionsToList();
    foreach (BaseMenuAction menuAction in _menuActions)
      menuAction.Cycled += CheckSettingsChanged;
    promptController.PieceFocused += OnPieceFocused;
  }

  public void CheckSettingsChanged()
  {
    // Low graphics mode is compared against LOW/HIGH quality. The framerate cap counts only while
    // vsync is off, and the memory budget only while texture streaming is on. For example, with
    // vsync on, changing only the framerate leaves the apply prompt disabled.
    if (SaveManager.GetInstance().GetSaveOptions.fullScreenEnabled != _screenMode.isFullScreen || SaveManager.GetInstance().GetSaveOptions.screenWidth != _resolution.resolution.width || SaveManager.GetInstance().GetSaveOptions.screenHeight != _resolution.resolution.height || SaveManager.GetInstance().GetSaveOptions.useHalfSizeTexture != _textureQuality.useHalfSizeTexture || SaveManager.GetInstance().GetSaveOptions.graphicsQuality == GraphicsQuality.LOW && !_lowGraphicMode.isEnabled || SaveManager.GetInstance().GetSaveOptions.graphicsQuality == GraphicsQuality.HIGH && _lowGraphicMode.isEnabled || SaveManager.GetInstance().GetSaveOptions.vsyncEnabled != _vsync.isEnabled || !_vsync.isEnabled && SaveManager.GetInstance().GetSaveOptions.targetFramerate != _framerateMenu.UsedTargetFramerate || SaveManager.GetInstance().GetSaveOptions.texStreamingEnabled != _textureStreaming.isEnabled || _textureStreaming.isEnabled && SaveManager.GetInstance().GetSaveOptions.memoryBudget != _memoryBudget.UsedMemoryBudget)
    {
      SetSettingsChanged(true);
    }
    else
    {
      SetSettingsChanged(false);
    }
  }

  /// <summary>
  /// Focusing another prompt piece clears the pending flag without reverting the entries.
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
    // Player 0 or 1 can press apply; Activate ignores the press unless a change is pending.
    if (!Rewired.ReInput.players.GetPlayer(0).GetButtonDown((int) _inputToApply) && !Rewired.ReInput.players.GetPlayer(1).GetButtonDown((int) _inputToApply))
      return;
    Activate();
  }

  public override void Activate()
  {
    // The quality is read before being overwritten, so a LOW/HIGH switch can be detected after
    // applying.
    GraphicsQuality graphicsQuality = SaveManager.GetInstance().GetSaveOptions.graphicsQuality;
    if (_settingsChanged)
    {
      AudioManager.PlaySound("UI", _applySound);
      SaveManager.GetInstance().GetSaveOptions.fullScreenEnabled = _screenMode.isFullScreen;
      SaveManager.GetInstance().GetSaveOptions.screenWidth = _resolution.resolution.width;
      SaveManager.GetInstance().GetSaveOptions.screenHeight = _resolution.resolution.height;
      SaveManager.GetInstance().GetSaveOptions.vsyncEnabled = _vsync.isEnabled;
      SaveManager.GetInstance().GetSaveOptions.useHalfSizeTexture = _textureQuality.useHalfSizeTexture;
      SaveManager.GetInstance().GetSaveOptions.graphicsQuality = _lowGraphicMode.isEnabled ? GraphicsQuality.LOW : GraphicsQuality.HIGH;
      // Framerate and memory budget are saved even in the cases where the comparison ignores them.
      SaveManager.GetInstance().GetSaveOptions.targetFramerate = _framerateMenu.UsedTargetFramerate;
      SaveManager.GetInstance().GetSaveOptions.texStreamingEnabled = _textureStreaming.isEnabled;
      SaveManager.GetInstance().GetSaveOptions.memoryBudget = _memoryBudget.UsedMemoryBudget;
      SaveManager.GetInstance().GetSaveOptions.hasSavedVideoOptions = true;
      SaveManager.GetInstance().GetSaveOptions.ApplyVideoSettings(true);
      SaveManager.GetInstance().SaveOptionsFile();
      if (graphicsQuality != SaveManager.GetInstance().GetSaveOptions.graphicsQuality)
      {
        // The renderer is looked up only when a LUT manager exists and is updated only if it has
        // that component.
        CameraLutLayerManagerRenderer component = (bool) GameUtil.LutManager ? GameUtil.LutManager.GetComponent<CameraLutLayerManagerRenderer>() : null;
        if ((bool) component)
          component.ForceLayerUpdate();
      }
      SetSettingsChanged(false);
    }
  }

  private void OnDisable()
  {
    // Unhooks the same list that was built in Awake or OnEnable.
    foreach (BaseMenuAction menuAction in _menuActions)
      menuAction.Cycled -= CheckSettingsChanged;
    promptController.PieceFocused -= OnPieceFocused;
  }
}
