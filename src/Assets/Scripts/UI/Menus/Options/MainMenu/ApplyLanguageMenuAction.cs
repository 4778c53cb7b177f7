/// <summary>
/// Applies the subtitle language chosen in the menu. Each cycle of the language choice compares the
/// selected locale with the saved subtitle language and switches between the active and disabled
/// apply prompts. When a change is pending, an apply press by player 0 or 1 stores the locale and
/// calls UpdateLanguage.
/// </summary>
public class ApplyLanguageMenuAction : BaseMenuAction
{
  public InputType _inputToApply;
  public string _applySound = "Action";
  public ChangeSubtitleLanguageMenuAction changeSubtitleLanguageMenuAction;
  public UnityEngine.GameObject _activatePrompt;
  public UnityEngine.GameObject _disabledActivatePrompt;
  public InputPromptControllerPiece promptController;
  private bool _settingsChanged;

  private void OnEnable()
  {
    promptController.PieceFocused += OnPieceFocused;
    changeSubtitleLanguageMenuAction.Cycled += CheckSettingsChanged;
    // Each enable starts with no pending change, even if the selected locale still differs from
    // the saved one.
    SetSettingsChanged(false);
  }

  public void CheckSettingsChanged()
  {
    if (SaveManager.GetInstance().GetSaveOptions.subtitleLanguage != changeSubtitleLanguageMenuAction.SelectedLocale())
      SetSettingsChanged(true);
    else
      SetSettingsChanged(false);
  }

  private void OnPieceFocused(BaseController controller) => SetSettingsChanged(false);

  public void SetSettingsChanged(bool settingsChanged)
  {
    _settingsChanged = settingsChanged;
    _activatePrompt.SetActive(settingsChanged);
    _disabledActivatePrompt.SetActive(!settingsChanged);
  }

  private void Update()
  {        
    if (!Rewired.ReInput.players.GetPlayer(0).GetButtonDown((int) _inputToApply) && !Rewired.ReInput.players.GetPlayer(1).GetButtonDown((int) _inputToApply))
      return;
    Activate();
  }

  public override void Activate()
  {
    if (!_settingsChanged)
      return;
    AudioManager.PlaySound("UI", _applySound);
    SaveManager.GetInstance().GetSaveOptions.subtitleLanguage = changeSubtitleLanguageMenuAction.SelectedLocale();
    SaveManager.GetInstance().GetSaveOptions.UpdateLanguage();
    // Clears the pending state, so further presses do nothing until the locale changes again.
    SetSettingsChanged(false);
  }

  private void OnDisable()
  {
    changeSubtitleLanguageMenuAction.Cycled -= CheckSettingsChanged;
    promptController.PieceFocused -= OnPieceFocused;
  }
}
