using UnityEngine;

// Holds the voice-over audio sources (its children) and stops them all at once; registers itself in GameUtil.
public class VoiceoverManager : MonoBehaviour
{
    void Awake()
    {
        GameUtil.VoiceoverManager = this;
    }

    void OnDestroy()
    {
        if (GameUtil.VoiceoverManager == this)
        {
            GameUtil.VoiceoverManager = null;
        }
    }

    public void StopAllVoiceovers()
    {
        foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true))
        {
            source.Stop();
        }
    }
}
