/*
 * Assigns a new clip to an audio source each time this component is enabled.
 */
using UnityEngine;

public class ChangeAudioClipOnEnable : MonoBehaviour {

    public AudioSource _targetSource;
    public AudioClip _newClip;

    private void OnEnable() {
        _targetSource.clip = _newClip;
    }

}
