// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener, AudioSettings, the
// filters, UnityEngine.Audio mixers): nothing is heard; sources keep their settings and play a clip
// on the simulated clock for the clip's length.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public sealed class AudioClip : Object
    {
        // The host gives a clip its length; there is no sound data to measure.
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSettings
    {
        /// <summary>
        /// Follows the real-time clock, where Unity counts samples mixed by the audio system.
        /// </summary>
        public static double dspTime => Time.realtimeSinceStartup;
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;

        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;

        public float highpassResonanceQ { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_Offset;
        float m_Since;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool ignoreListenerPause { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public int priority { get; set; } = 128;

        public float spatialBlend { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Length => clip != null ? clip.length : 0f;

        bool Running => m_Playing && (ignoreListenerPause || !AudioListener.pause);

        public float time
        {
            get
            {
                // Abs makes a negative pitch advance time like a positive one, where Unity plays
                // the clip backwards.
                float t = m_Offset + (Running ? System.Math.Max(0f, Time.unscaledTime - m_Since) * System.Math.Abs(pitch) : 0f);
                return loop && Length > 0f ? t % Length : System.Math.Min(t, Length);
            }
            set
            {
                m_Offset = value;
                m_Since = Time.unscaledTime;
            }
        }

        public bool isPlaying => m_Playing && (loop || m_Offset + System.Math.Max(0f, Time.unscaledTime - m_Since) * System.Math.Abs(pitch) < Length);

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            m_Playing = clip != null;
            m_Offset = 0f;
            m_Since = Time.unscaledTime + delay;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Offset = 0f;
        }

        internal override void OnBecameActive()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        internal override void OnBecameInactive() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> m_Values = new System.Collections.Generic.Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true returned, where Unity returns false for a parameter the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        AudioMixer m_Mixer;

        public AudioMixer audioMixer => m_Mixer ?? (m_Mixer = new AudioMixer());
    }
}
