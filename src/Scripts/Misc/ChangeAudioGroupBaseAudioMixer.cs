/*
 * Holds an audio mixer group and a mixer, set in the inspector, and exposes a public
 * ChangeAudioMixer method for callers.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ChangeAudioGroupBaseAudioMixer : MonoBehaviour {

    public AudioMixerGroup _audioGroupToMove;
    public AudioMixer _newParentAudioMixer;

    public void ChangeAudioMixer() {
    }

}
