/*
 * Base for menu entries that can be activated or cycled left and right; cycling raises Cycled,
 * reselects the button and plays its select sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BaseMenuAction : MonoBehaviour
{
  /// <summary>
  /// The apply actions subscribe here so that each cycle rechecks whether their settings differ
  /// from the saved ones.
  /// </summary>
  public ActionDelegate<System.Action> Cycled = new ActionDelegate<System.Action>();
  protected BaseButton _button;
  protected AudioManager _audioManager;

  protected virtual void Awake() => _audioManager = PauseScreen.GetInstance().transform.GetComponentsInChildren<AudioManager>(true)[0];

  protected virtual void Start() => _button = GetComponent<BaseButton>();

  public virtual void Activate()
  {
  }

  public virtual void CycleLeft()
  {
    ActionDelegateOverride.Invoke(Cycled);
    if ((bool) _button)
      _button.OnSelect(null);
    // The sound is skipped when no audio manager or button was found, or when the button has no
    // select sound.
    if (!(_audioManager != null) || !(_button != null) || string.IsNullOrEmpty(_button.SelectSound))
      return;
    _audioManager.PlaySound(_button.SelectSound);
  }

  public virtual void CycleRight()
  {
    ActionDelegateOverride.Invoke(Cycled);
    if ((bool) _button)
      _button.OnSelect(null);
    if (!(_audioManager != null) || !(_button != null) || string.IsNullOrEmpty(_button.SelectSound))
      return;
    _audioManager.PlaySound(_button.SelectSound);
  }
}
