using UnityEngine;

// An AudioManager's audio source and the sound it last played under that name.
public class SoundObject
{
    public string name;
    public AudioSource audioSource;
    public AudioSound audioSound;
}
