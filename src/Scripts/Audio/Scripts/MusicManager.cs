/*
 * Keeps one Layer per layer number, created on first use. A layer is re-evaluated at once, with no
 * time passing, whenever a request is added or withdrawn, and again every frame in Update with
 * unscaled time, so fades run whatever the time scale. Each layer has at most one current
 * AudioSource plus any number fading out. Sources that finish fading are stopped and pooled for
 * reuse rather than destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays the music of the enabled ManagedMusic objects: on each layer the latest request is heard, faded in
// while the previous one fades out. Leaving a level disables its ManagedMusic, so the next level's music takes over;
// the same clip requested again keeps playing. GameUtil finds it by its "MusicManager" tag.
public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Per-layer state: requests runs oldest to newest, playing is the request currently heard and
    /// source is the AudioSource playing it; a single fadeOutTime, taken from the last request to
    /// go quiet, paces every source in fadingOut.
    /// </summary>
    class Layer
    {
        public readonly List<ManagedMusic> requests = new List<ManagedMusic>();
        public readonly List<AudioSource> fadingOut = new List<AudioSource>();
        public ManagedMusic playing;
        public AudioSource source;
        public float fadeOutTime;
    }

    private readonly Dictionary<int, Layer> _layers = new Dictionary<int, Layer>();
    private readonly List<AudioSource> _freeSources = new List<AudioSource>();

    public void PlayMusic(ManagedMusic music, int layer)
    {
        Layer l = GetLayer(layer);
        // Removing first moves a repeated request to the end, so it becomes the newest and the
        // list never holds duplicates.
        l.requests.Remove(music);
        l.requests.Add(music);
        UpdateLayer(l, 0f);
    }

    public void StopMusic(ManagedMusic music, int layer)
    {
        RemoveMusic(music, layer);
        // Deactivating the object also runs ManagedMusic's OnDisable, which calls RemoveMusic
        // again; the request is already gone by then, so that second call changes nothing.
        if (music != null && music.gameObject.activeSelf)
        {
            music.gameObject.SetActive(false);
        }
    }

    public void RemoveMusic(ManagedMusic music, int layer)
    {
        Layer l = GetLayer(layer);
        // The layer is only re-evaluated when the request was actually present; an unknown music
        // still creates an empty layer through GetLayer.
        if (l.requests.Remove(music))
        {
            UpdateLayer(l, 0f);
        }
    }

    Layer GetLayer(int layer)
    {
        if (!_layers.TryGetValue(layer, out Layer l))
        {
            l = new Layer();
            _layers.Add(layer, l);
        }
        return l;
    }

    void Update()
    {
        foreach (Layer l in _layers.Values)
        {
            UpdateLayer(l, Time.unscaledDeltaTime);
        }
    }

    void UpdateLayer(Layer l, float deltaTime)
    {
        // Destroyed ManagedMusic objects compare equal to null under Unity's overloaded equality,
        // so they are dropped before the newest request is picked.
        l.requests.RemoveAll(m => m == null);
        ManagedMusic wanted = l.requests.Count > 0 ? l.requests[l.requests.Count - 1] : null;
        if (wanted != l.playing)
        {
            // Two requests with the same clip share the running source without a restart; only the
            // loop flag changes, and the volume then moves toward the new request's volume below.
            if (wanted != null && l.playing != null && l.source != null && wanted._clip == l.playing._clip)
            {
                l.source.loop = wanted._loop;
            }
            else
            {
                if (l.source != null)
                {
                    // The outgoing source fades at the old request's fade time; if that request
                    // was destroyed, fadeOutTime is 0 and the source is silenced and pooled on
                    // this same pass.
                    l.fadeOutTime = l.playing != null ? l.playing._fadeTime : 0f;
                    l.fadingOut.Add(l.source);
                    l.source = null;
                }
                // A level change withdraws the old level's music before the next one asks: the same clip, still
                // fading out, is taken back rather than started again.
                AudioSource same = wanted != null ? l.fadingOut.Find(s => s.clip == wanted._clip) : null;
                if (same != null)
                {
                    l.fadingOut.Remove(same);
                    l.source = same;
                    l.source.loop = wanted._loop;
                }
                else if (wanted != null && wanted._clip != null)
                {
                    l.source = GetSource();
                    l.source.clip = wanted._clip;
                    l.source.loop = wanted._loop;
                    // With a fade time the new source starts silent and is raised by the Fade call
                    // below; with none it starts at full volume.
                    l.source.volume = wanted._fadeTime > 0f ? 0f : wanted._volume;
                    l.source.Play();
                }
            }
            l.playing = wanted;
        }
        if (l.source != null && wanted != null)
        {
            // Moves at _volume/_fadeTime per second in either direction; e.g. volume 0.6 over 2 s
            // changes 0.3 per second. A reclaimed source resumes from whatever level it had faded
            // down to.
            l.source.volume = Fade(l.source.volume, wanted._volume, wanted._volume, wanted._fadeTime, deltaTime);
        }
        // Walks backwards so RemoveAt does not skip the next entry.
        for (int i = l.fadingOut.Count - 1; i >= 0; i--)
        {
            AudioSource source = l.fadingOut[i];
            // Fading out uses a full volume of 1, so a 1 s fadeOutTime lowers 1.0 per second
            // whatever the starting level; a source at 0.5 is silent after 0.5 s.
            source.volume = Fade(source.volume, 0f, 1f, l.fadeOutTime, deltaTime);
            if (source.volume <= 0f)
            {
                source.Stop();
                l.fadingOut.RemoveAt(i);
                _freeSources.Add(source);
            }
        }
    }

    static float Fade(float volume, float target, float fullVolume, float fadeTime, float deltaTime)
    {
        // MoveTowards never overshoots the target; a non-positive fade time jumps straight to it.
        return fadeTime > 0f ? Mathf.MoveTowards(volume, target, fullVolume * deltaTime / fadeTime) : target;
    }

    AudioSource GetSource()
    {
        if (_freeSources.Count > 0)
        {
            // Reuses the most recently freed source; a new one is a 2D child of this manager,
            // routed to the default music mixer group when set, else to GameUtil.audioMusic.
            AudioSource free = _freeSources[_freeSources.Count - 1];
            _freeSources.RemoveAt(_freeSources.Count - 1);
            return free;
        }
        GameObject sourceObject = new GameObject("MusicSource");
        sourceObject.transform.SetParent(transform, false);
        AudioSource source = sourceObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.outputAudioMixerGroup = GameUtil.defaultMusicMixer != null ? GameUtil.defaultMusicMixer : GameUtil.audioMusic;
        return source;
    }
}
