/*
 * Holds one sound's settings as serializable data and derives the loop transition timing from
 * them. The intro and outro classes turn a volume and a fade rate into seconds. The flags at the
 * end tell whether a loop has an intro, an outro or fades configured.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

// One named sound of a SoundBundle: its clips (one picked at random each time), volume, pitch and, for loops,
// the optional intro clip cross-faded into the loop, the outro clip cross-faded out of it and the loop's fades.
[System.Serializable]
public class AudioSound
{
    [System.Serializable]
    public class IntroTransition
    {
        public AudioClip clip;
        public float volume = 1f;
        public float mainClipFadeRate = 1f;

        /// <summary>
        /// Seconds for the main clip to rise from silence to mainVolume at mainClipFadeRate volume
        /// per second; e.g. volume 0.8 at rate 2 gives 0.4 s, and a rate of zero or less means no
        /// cross-fade.
        /// </summary>
        float GetCrossFadeTime(float mainVolume)
        {
            return mainClipFadeRate > 0f ? mainVolume / mainClipFadeRate : 0f;
        }

        public float GetIntroTransitionStartTime(float mainVolume)
        {
            // Point in the intro clip where the cross-fade begins: clip length minus the
            // cross-fade time, so a 3 s intro with a 0.4 s cross-fade gives 2.6; it is clamped at
            // zero when the fade is longer than the clip.
            return clip != null ? Mathf.Max(0f, clip.length - GetCrossFadeTime(mainVolume)) : 0f;
        }

        public float GetTransitionFadeRate(float mainVolume)
        {
            float crossFadeTime = GetCrossFadeTime(mainVolume);
            // Rate that takes the intro clip's own volume down over the same cross-fade time; with
            // a zero cross-fade it returns float.MaxValue instead of dividing by zero.
            return crossFadeTime > 0f ? volume / crossFadeTime : float.MaxValue;
        }
    }

    [System.Serializable]
    public class OutroTransition
    {
        public AudioClip clip;
        public float volume = 1f;
        public float fadeInOffset;
        public float fadeOutRate = 1f;

        public float GetCrossFadeTime(float currentVolume)
        {
            // Seconds to fade currentVolume to silence at fadeOutRate per second; 0.5 at rate 1
            // gives 0.5 s, and a non-positive rate gives zero.
            return fadeOutRate > 0f ? currentVolume / fadeOutRate : 0f;
        }
    }

    public string name;
    public List<AudioClip> clips = new List<AudioClip>();
    public float volume = 1f;
    public float basePitch = 1f;
    public float pitchVariation;
    public float delay;
    public bool loop;
    public bool isGlobalSound;
    public float loopFadeRate;
    public float loopFadeInRate;
    public IntroTransition transitionIn = new IntroTransition();
    public OutroTransition transitionOut = new OutroTransition();
    public AudioData _overrideAudioData;
    public AudioMixerGroup _overrideAudioMixer;

    /// <summary>
    /// Intro and outro only apply to looping sounds that have a clip assigned.
    /// </summary>
    public bool IntroEnabled => loop && transitionIn != null && transitionIn.clip != null;
    public bool OutroEnabled => loop && transitionOut != null && transitionOut.clip != null;
    public bool LoopFadeEnabled => loopFadeRate > 0f;
    public bool LoopFadeInEnabled => loopFadeInRate > 0f;
}
