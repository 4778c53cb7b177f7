using System.Collections.Generic;
using UnityEngine;

// The sounds an AudioManager can play, by name.
[CreateAssetMenu(fileName = "SoundBundle", menuName = "Cylevo/Audio/SoundBundle", order = 1)]
public class SoundBundle : ScriptableObject
{
    public List<AudioSound> soundsList = new List<AudioSound>();
}
