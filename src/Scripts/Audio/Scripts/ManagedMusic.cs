using UnityEngine;

// A piece of music placed in a level: while enabled it asks the MusicManager to play it on its layer
// (the latest request of a layer is heard); disabled or destroyed, it withdraws. StopMusic deactivates it.
public class ManagedMusic : MonoBehaviour
{
    public AudioClip _clip;
    public float _volume = 1f;
    public bool _loop = true;
    public float _fadeTime = 1f;
    public int _musicLayer;

    void OnEnable()
    {
        if (GameUtil.MusicManager != null)
        {
            GameUtil.MusicManager.PlayMusic(this, _musicLayer);
        }
    }

    void OnDisable()
    {
        if (GameUtil.MusicManager != null)
        {
            GameUtil.MusicManager.RemoveMusic(this, _musicLayer);
        }
    }
}
