/*
 * Asset of playback settings for a sound, made from the Unity asset menu; it holds only data.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Audio/AudioData", order = 2)]
public class AudioData : ScriptableObject
{
    public bool ignoreAudioListenerPause;
    public bool ignoreAudioListenerVolume;
    public bool canIgnoreGlobalSoundCooldown;
    public AudioMixerGroup audioMixer;
    public float globalVolume = 1;
	public int audioPriority = 128;
    public float soundMinDistance = 10;
    public float soundMaxDistance = 30;
    public bool blockNonLoopWhenLoading;
    public bool _disableLowPassFilter;
    public bool _disableHighPassFilter;

    /// <summary>
    /// The default low-pass has min 22000 and max 50, and the high-pass has min 10 and max 80, each
    /// with resonance 1.
    /// </summary>
    public HighLowPassInfo lowpassData = new HighLowPassInfo(true, 22000, 50, 1);
    public HighLowPassInfo highpassData = new HighLowPassInfo(false, 10, 80, 1);
}
