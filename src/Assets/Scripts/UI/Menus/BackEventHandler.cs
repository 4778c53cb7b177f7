/*
 * Plays the "Cancel" sound through the audio manager found under the pause screen, then forwards
 * the event to the sibling EventTrigger's cancel handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof (EventTrigger))]
public class BackEventHandler : MonoBehaviour
{
  private AudioManager _audioManager;

  private void OnEnable() => _audioManager = PauseScreen.GetInstance().transform.GetComponentsInChildren<AudioManager>(true)[0];

  public void Cancel() => Cancel(null);

  public void Cancel(BaseEventData eventData)
  {
    _audioManager.PlaySound("Cancel");
    GetComponent<EventTrigger>().OnCancel(eventData);
  }
}
