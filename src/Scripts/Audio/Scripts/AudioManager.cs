/*
 * Plays named sounds from sound bundles through a pool of child AudioSource objects, reusing an
 * idle source before creating another. A play request resolves dynamic substitutions, looks the
 * sound up by the hash of its name, configures a pooled source, waits out any delay and passes a
 * per-clip cooldown shared by all managers before playing. Looping sounds run in a coroutine that
 * handles the intro crossfade, steady playback and the outro or fade-out once StopLoop marks them,
 * while non-looping sounds stopped early fade in FixedUpdate. FixedUpdate also drives
 * distance-based high- and low-pass cutoffs for filters grouped by AudioData, and global managers
 * are reachable through static methods by access key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public SoundBundle _soundBundle;
    /// <summary>
    /// Loaded after _soundBundle; names already defined there are logged and skipped.
    /// </summary>
    public SoundBundle[] _extraSoundBundles;
    public AudioData _audioData;
    /// <summary>
    /// When set, OnEnable registers this manager under _globalAccessKey for the static PlaySound
    /// and StopLoop.
    /// </summary>
    public bool _isGlobal;
    public string _globalAccessKey;

    /// <summary>
    /// Sounds keyed by string.GetHashCode of their name, filled by InitializeSoundsFromBundle;
    /// PlaySound hashes the requested name the same way to look them up.
    /// </summary>
    private Dictionary<int, AudioSound> _sounds = new Dictionary<int, AudioSound>();
    /// <summary>
    /// Maps a requested sound name to names played in its place; while a key is present, PlaySound
    /// plays every listed name and not the requested one itself.
    /// </summary>
    private Dictionary<string, List<string>> _dynamicSounds = new Dictionary<string, List<string>>();
    /// <summary>
    /// Pool of every source created by PlaySoundInternal; entries are not removed here, only reused
    /// once idle.
    /// </summary>
    private List<SoundObject> _soundObjects = new List<SoundObject>();
    /// <summary>
    /// Loops that StopLoop has asked to end; each ManagedLoopPlayback coroutine polls this list and
    /// removes its own entry when it finishes.
    /// </summary>
    private List<SoundObject> _stoppingLoops = new List<SoundObject>();
    /// <summary>
    /// Non-looping sounds stopped early; FixedUpdate lowers their volume and drops them once silent
    /// and stopped.
    /// </summary>
    private List<SoundObject> _fadingSounds = new List<SoundObject>();
    /// <summary>
    /// Sources waiting out a delay in PlaySoundInternal, held here so the pool does not hand them
    /// to another request meanwhile.
    /// </summary>
    private List<SoundObject> _pendingSounds = new List<SoundObject>();
    /// <summary>
    /// Per-sound bag of clips not yet played in the current round, used by GetRandomClip.
    /// </summary>
    private Dictionary<AudioSound, List<AudioClip>> _soundRandomizer = new Dictionary<AudioSound, List<AudioClip>>();
    /// <summary>
    /// Filter components grouped by the AudioData whose curves drive them, so FixedUpdate computes
    /// one cutoff per group.
    /// </summary>
    private Dictionary<AudioData, HighLowPassFilters> _audioDataFilters = new Dictionary<AudioData, HighLowPassFilters>();
    private Dictionary<AudioData, HighLowPassFilters> _audioDatalowPassFilters = new Dictionary<AudioData, HighLowPassFilters>();

    private class HighLowPassFilters
    {
        public HashSet<AudioHighPassFilter> highPassFilters = new HashSet<AudioHighPassFilter>();
        public HashSet<AudioLowPassFilter> lowPassFilters = new HashSet<AudioLowPassFilter>();
    }

    /// <summary>
    /// Set whenever a sound starts or a stop is requested; lets FixedUpdate skip the work while
    /// nothing plays, and is cleared there only when no pooled source is playing.
    /// </summary>
    private bool _isPlayingSound;
    /// <summary>
    /// Intro and outro sources of the most recently started loop, destroyed in OnDisable; each loop
    /// coroutine also keeps its own local references.
    /// </summary>
    private AudioSource introSource;
    private AudioSource outroSource;

    /// <summary>
    /// Guards InitializeSoundsFromBundle so bundles are loaded once, whether from Awake or from the
    /// first play request.
    /// </summary>
    private bool _isInitialized;

    /// <summary>
    /// Registry of enabled managers with _isGlobal set, keyed by _globalAccessKey.
    /// </summary>
    private static Dictionary<string, AudioManager> _globalAudioManagers = new Dictionary<string, AudioManager>();
    /// <summary>
    /// Last realtimeSinceStartup at which each clip was played within hearing range, shared by all
    /// managers.
    /// </summary>
    private static Dictionary<AudioClip, float> _globalSoundCooldown = new Dictionary<AudioClip, float>();

    /// <summary>
    /// Draws clips without repeats: each pick is removed from the sound's bag, and when the bag
    /// runs empty it is refilled with all clips minus the one just played, so with clips A, B, C a
    /// round of B, C, A is followed by a bag of B, C. With a single clip the refill keeps it, and
    /// with no clips the result is null, which TryPlaySound treats as nothing to play.
    /// </summary>
    private AudioClip GetRandomClip(AudioSound audioSound)
    {
        // The bag is filled from audioSound.clips on first use; later changes to that array take
        // effect only at the next refill.
        if (!_soundRandomizer.ContainsKey(audioSound))
        {
            _soundRandomizer.Add(audioSound, new List<AudioClip>());
            _soundRandomizer[audioSound].AddRange(audioSound.clips);
        }

        if (_soundRandomizer[audioSound].Count == 0)
        {
            return null;
        }
        else
        {
            int id = Random.Range(0, _soundRandomizer[audioSound].Count);
            AudioClip clip = _soundRandomizer[audioSound][id];
            _soundRandomizer[audioSound].RemoveAt(id);
            if (_soundRandomizer[audioSound].Count == 0)
            {
                _soundRandomizer[audioSound].AddRange(audioSound.clips);
                if (_soundRandomizer[audioSound].Count > 1)
                {
                    _soundRandomizer[audioSound].Remove(clip);
                }
            }

            return clip;
        }
    }

    /// <summary>
    /// Only the shared per-clip cooldown times are cleared; clip bags and pools belong to each
    /// instance and stay.
    /// </summary>
    public static void ClearAudioCaches()
    {
        _globalSoundCooldown.Clear();
    }

    /// <summary>
    /// Touches only pooled sources; intro and outro sources that loops create through
    /// GetAudioSourceFor are not in _soundObjects and keep their mute state.
    /// </summary>
    public void MuteAll()
    {
        foreach (var sound in _soundObjects)
        {
            sound.audioSource.mute = true;
        }
    }

    public void UnmuteAll()
    {
        foreach (var sound in _soundObjects)
        {
            sound.audioSource.mute = false;
        }
    }

    void Awake()
    {
        if (!_isInitialized)
        {
            InitializeSoundsFromBundle();
        }
    }

    void OnDestroy()
    {
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Registration uses Dictionary.Add, so two enabled global managers sharing a key make the
    /// second OnEnable throw; OnDisable removes the key again.
    /// </summary>
    void OnEnable()
    {
        if (_isGlobal)
        {
            _globalAudioManagers.Add(_globalAccessKey, this);
        }
    }

    void OnDisable()
    {
        if (_isGlobal)
        {
            _globalAudioManagers.Remove(_globalAccessKey);
        }

        // Destroys the intro and outro objects of the latest loop, since they are children created
        // at runtime outside the pool.
        if (introSource != null)
        {
            Destroy(introSource.gameObject);
        }
        if (outroSource != null)
        {
            Destroy(outroSource.gameObject);
        }
    }

    /// <summary>
    /// Makes the filters on a pooled source's object match newAudioData: a filter is added or kept
    /// when its curve has at least two keys and it is not disabled, otherwise it is destroyed. When
    /// an existing filter is reused for a different AudioData it moves from the old group to the
    /// new one, so FixedUpdate drives it with the new curve.
    /// </summary>
    void AddOrUpdateLowHighPassFilters(GameObject newGameObject, AudioData oldAudioData, AudioData newAudioData)
    {
        if (newAudioData == null)
        {
            return;
        }

        HighLowPassFilters filters;
        if (_audioDataFilters.ContainsKey(newAudioData))
        {
            filters = _audioDataFilters[newAudioData];
        }
        else
        {
            filters = new HighLowPassFilters();
            _audioDataFilters.Add(newAudioData, filters);
        }

        if (!newAudioData._disableHighPassFilter && newAudioData.highpassData.curve.keys.Length > 1)
        {
            AudioHighPassFilter highPassFilter = newGameObject.GetComponent<AudioHighPassFilter>();
            if (highPassFilter == null)
            {
                highPassFilter = newGameObject.AddComponent<AudioHighPassFilter>();
                filters.highPassFilters.Add(highPassFilter);
            }
            else if (oldAudioData != null && newAudioData != oldAudioData)
            {
                if (_audioDataFilters.ContainsKey(oldAudioData))
                {
                    _audioDataFilters[oldAudioData].highPassFilters.Remove(highPassFilter);
                }

                filters.highPassFilters.Add(highPassFilter);
            }

            // Resonance is fixed per AudioData and set here; only the cutoff changes over time, in
            // FixedUpdate.
            highPassFilter.highpassResonanceQ = newAudioData.highpassData.resonance;
        }
        else
        {
            // Passing oldAudioData lets the removal unregister the filter from the group it was
            // in.
            RemoveHighPassFilter(newGameObject, oldAudioData);
        }

        if (!newAudioData._disableLowPassFilter && newAudioData.lowpassData.curve.keys.Length > 1)
        {
            AudioLowPassFilter lowPassFilter = newGameObject.GetComponent<AudioLowPassFilter>();
            if (lowPassFilter == null)
            {
                lowPassFilter = newGameObject.AddComponent<AudioLowPassFilter>();
                filters.lowPassFilters.Add(lowPassFilter);
            }
            else if (oldAudioData != null && newAudioData != oldAudioData)
            {
                if (_audioDataFilters.ContainsKey(oldAudioData))
                {
                    _audioDataFilters[oldAudioData].lowPassFilters.Remove(lowPassFilter);
                }

                filters.lowPassFilters.Add(lowPassFilter);
            }

            lowPassFilter.lowpassResonanceQ = newAudioData.lowpassData.resonance;
        }
        else
        {
            RemoveLowPassFilter(newGameObject, oldAudioData);
        }
    }

    void RemoveLowHighPassFilters(GameObject soundGameObject, AudioData oldAudioData)
    {
        RemoveHighPassFilter(soundGameObject, oldAudioData);
        RemoveLowPassFilter(soundGameObject, oldAudioData);
    }

    /// <summary>
    /// The filter is looked up on the object itself, so an object without one returns before
    /// oldAudioData is used.
    /// </summary>
    void RemoveHighPassFilter(GameObject soundGameObject, AudioData oldAudioData)
    {
        AudioHighPassFilter highPassFilter = soundGameObject.GetComponent<AudioHighPassFilter>();
        if (highPassFilter != null)
        {
            HighLowPassFilters filters = _audioDataFilters.ContainsKey(oldAudioData) ? _audioDataFilters[oldAudioData] : null;
            if (filters != null)
            {
                filters.highPassFilters.Remove(highPassFilter);
            }

            Destroy(highPassFilter);
        }
    }

    void RemoveLowPassFilter(GameObject soundGameObject, AudioData oldAudioData)
    {
        AudioLowPassFilter lowPassFilter = soundGameObject.GetComponent<AudioLowPassFilter>();
        if (lowPassFilter != null)
        {
            HighLowPassFilters filters = _audioDataFilters.ContainsKey(oldAudioData) ? _audioDataFilters[oldAudioData] : null;
            if (filters != null)
            {
                filters.lowPassFilters.Remove(lowPassFilter);
            }

            Destroy(lowPassFilter);
        }
    }

    /// <summary>
    /// A sound's own AudioData wins over the manager's default; the check uses Unity's object
    /// truthiness, so a destroyed override also falls back.
    /// </summary>
    private AudioData GetUsedAudioData(AudioSound audioSound)
    {
        return audioSound._overrideAudioData ? audioSound._overrideAudioData : _audioData;
    }

    /// <summary>
    /// Runs every physics step: keeps the manager's position in a fixed band, then, only while
    /// something plays or is stopping, updates filter cutoffs, fades stopped one-shots and
    /// re-checks whether anything still plays.
    /// </summary>
    public void FixedUpdate()
    {
        Vector3 pos = transform.position;
        // Vertical position is shifted by 1000 whenever it leaves the band between -800 and 800,
        // so a y of 850 becomes -150, and z is always forced to 0.
        if (pos.y >= 800f)
        {
            pos.y -= 1000f;
        }
        else if (pos.y <= -800f)
        {
            pos.y += 1000f;
        }

        pos.z = 0f;
        transform.position = pos;

        if (_isPlayingSound || _stoppingLoops.Count > 0 || _fadingSounds.Count > 0)
        {
            // Negative marks the listener distance as not yet measured; it is computed at most
            // once per step, and only if some group has filters.
            float listenerDistance = -1;
            // Listener depth is added to the AudioData distances the same way source min and max
            // distances are set, so the curve spans the same range as the volume rolloff.
            float listenerDepth = Mathf.Abs(GameUtil.AudioListener.transform.position.z);
            foreach (KeyValuePair<AudioData, HighLowPassFilters> pair in _audioDataFilters)
            {
                AudioData audioData = pair.Key;
                HighLowPassFilters filters = pair.Value;
                if (filters.highPassFilters.Count > 0 || filters.lowPassFilters.Count > 0)
                {
                    if (listenerDistance < 0)
                    {
                        listenerDistance = Vector3.Distance(GameUtil.AudioListener.transform.position, transform.position);
                    }

                    float minDistance = audioData.soundMinDistance + listenerDepth;
                    float maxDistance = audioData.soundMaxDistance + listenerDepth;
                    // Mathf.Lerp clamps its third argument, so curveStep is the listener's
                    // position between the two distances limited to 0..1. With min 5, max 25 and
                    // depth 10 the range is 15 to 35, and a distance of 25 gives 0.5; nearer than
                    // 15 gives 0 and beyond 35 gives 1.
                    float curveStep = Mathf.Lerp(0, 1, (listenerDistance - minDistance) / (maxDistance - minDistance));

                    float highpassValue = audioData.highpassData.curve.Evaluate(curveStep);
                    float lowpassValue = audioData.lowpassData.curve.Evaluate(curveStep);

                    List<AudioHighPassFilter> invalidHighPasses = new List<AudioHighPassFilter>();
                    foreach (AudioHighPassFilter highPassFilter in filters.highPassFilters)
                    {
                        // Destroyed filters compare equal to null in Unity; they are collected and
                        // removed after the loop because a HashSet cannot change while being
                        // enumerated.
                        if (highPassFilter == null)
                        {
                            invalidHighPasses.Add(highPassFilter);
                        }
                        else
                        {
                            // The curve value picks the cutoff between min and max, so a value of
                            // 0.25 with min 100 and max 900 gives 300.
                            highPassFilter.cutoffFrequency = Mathf.Lerp(audioData.highpassData.min, audioData.highpassData.max, highpassValue);
                        }
                    }

                    List<AudioLowPassFilter> invalidLowPasses = new List<AudioLowPassFilter>();
                    foreach (AudioLowPassFilter lowPassFilter in filters.lowPassFilters)
                    {
                        if (lowPassFilter == null)
                        {
                            invalidLowPasses.Add(lowPassFilter);
                        }
                        else
                        {
                            lowPassFilter.cutoffFrequency = Mathf.Lerp(audioData.lowpassData.min, audioData.lowpassData.max, lowpassValue);
                        }
                    }

                    if (invalidHighPasses.Count > 0)
                    {
                        foreach (AudioHighPassFilter highPassFilter in invalidHighPasses)
                        {
                            filters.highPassFilters.Remove(highPassFilter);
                        }
                    }
                    if (invalidLowPasses.Count > 0)
                    {
                        foreach (AudioLowPassFilter lowPassFilter in invalidLowPasses)
                        {
                            filters.lowPassFilters.Remove(lowPassFilter);
                        }
                    }
                }
            }

            // Fades stopped one-shots at loopFadeRate per second, so a volume of 1 at a rate of 2
            // reaches zero in half a second, when the source is stopped.
            foreach (SoundObject sound in _fadingSounds)
            {
                sound.audioSource.volume -= sound.audioSound.loopFadeRate * Time.deltaTime;
                if (sound.audioSource.volume <= 0f)
                {
                    sound.audioSource.Stop();
                }
            }
            // An entry leaves the list only when it is both silent and no longer playing, which
            // also makes it free for reuse by PlaySoundInternal.
            _fadingSounds.RemoveAll(l => !GameUtil.RobustAudioSourceIsPlaying(l.audioSource) && l.audioSource.volume <= 0f);

            // _isPlayingSound is recomputed only when no stop is in progress; the early return
            // ends the step as soon as one pooled source still plays. Intro and outro sources are
            // not checked here.
            if (_stoppingLoops.Count <= 0 && _fadingSounds.Count <= 0)
            {
                _isPlayingSound = false;
                for (int i = 0; i < _soundObjects.Count; i++)
                {
                    if (GameUtil.RobustAudioSourceIsPlaying(_soundObjects[i].audioSource))
                    {
                        _isPlayingSound = true;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays a configured pooled source unless it has no clip, it is a one-shot blocked during
    /// level loading, or the same clip played within the last 0.05 seconds of real time in any
    /// manager.
    /// </summary>
    void TryPlaySound(SoundObject sound)
    {
        if (sound.audioSource == null || sound.audioSource.clip == null)
        {
            return;
        }

        var usedAudioData = GetUsedAudioData(sound.audioSound);
        if (!sound.audioSound.loop && usedAudioData.blockNonLoopWhenLoading && LevelTransitioner.GetInstance().isLoading)
        {
            return;
        }

        // The first time a clip is seen its cooldown time starts at 0.
        if (!_globalSoundCooldown.ContainsKey(sound.audioSource.clip))
        {
            _globalSoundCooldown.Add(sound.audioSource.clip, 0f);
        }

        // realtimeSinceStartup is unaffected by Time.timeScale, so the 0.05 second window holds at
        // any time scale.
        if ((usedAudioData.canIgnoreGlobalSoundCooldown || Mathf.Abs(Time.realtimeSinceStartup - _globalSoundCooldown[sound.audioSource.clip]) >= .05f))
        {
            _isPlayingSound = true;
            if (!sound.audioSound.loop)
            {
                sound.audioSource.Play();
            }
            else
            {
                // Loops are not played here directly; the coroutine starts the main source itself
                // after handling any intro.
                PlayIntroLoop(sound);
            }

            // The cooldown is stamped only for global sounds or when the listener is within the
            // source's maxDistance in the XY plane, so a far, inaudible play does not block a
            // nearby one.
            if (sound.audioSound.isGlobalSound || Vector2.Distance(GameUtil.AudioListener.transform.position, transform.position) < sound.audioSource.maxDistance)
            {
                _globalSoundCooldown[sound.audioSource.clip] = Time.realtimeSinceStartup;
            }
        }
    }

    void PlayIntroLoop(SoundObject sound)
    {
        StartCoroutine(ManagedLoopPlayback(sound));
    }

    /// <summary>
    /// Creates a child source configured like a pooled one, used for a loop's intro and outro
    /// clips; it is built inactive, activated only once configured, and not added to the pool.
    /// </summary>
    private AudioSource GetAudioSourceFor(SoundObject sound)
    {
        var usedAudioData = GetUsedAudioData(sound.audioSound);

        GameObject newAudioSourceObject = new GameObject()
        {
            transform =
            {
                parent = transform,
                localPosition = Vector3.zero,
                localRotation = Quaternion.identity,
                localScale = Vector3.one
            },
            name = "AudioSource"
        };
        newAudioSourceObject.SetActive(false);

        AudioSource newAudioSource = newAudioSourceObject.AddComponent<AudioSource>();
        newAudioSource.playOnAwake = false;
        newAudioSource.minDistance = usedAudioData.soundMinDistance + Mathf.Abs(GameUtil.AudioListener.transform.position.z);
        newAudioSource.maxDistance = usedAudioData.soundMaxDistance + Mathf.Abs(GameUtil.AudioListener.transform.position.z);
        newAudioSource.rolloffMode = AudioRolloffMode.Linear;
        newAudioSource.priority = usedAudioData.audioPriority;
        newAudioSource.ignoreListenerPause = usedAudioData.ignoreAudioListenerPause;
        newAudioSource.ignoreListenerVolume = usedAudioData.ignoreAudioListenerVolume;
        // Pitch is basePitch plus up to half of pitchVariation either way, so 1 with a variation
        // of 0.2 gives 0.9 to 1.1.
        newAudioSource.pitch = sound.audioSound.basePitch + (Random.value - .5f) * sound.audioSound.pitchVariation;
        // These sources play their clip once; only the main pooled source loops.
        newAudioSource.loop = false;
        newAudioSource.spatialBlend = sound.audioSound.isGlobalSound ? 0 : 1;

        if (sound.audioSound._overrideAudioMixer != null)
        {
            newAudioSource.outputAudioMixerGroup = sound.audioSound._overrideAudioMixer;
        }
        else
        {
            if (usedAudioData.audioMixer != null)
            {
                newAudioSource.outputAudioMixerGroup = usedAudioData.audioMixer;
            }
            else
            {
                newAudioSource.outputAudioMixerGroup = GameUtil.audioSFX;
            }
        }

        newAudioSourceObject.SetActive(true);

        return newAudioSource;
    }

    /// <summary>
    /// Drives one loop from start to end in three phases: start (intro crossfade, fade-in or plain
    /// play), wait until StopLoop places the sound in _stoppingLoops, then finish (outro crossfade,
    /// fade-out or stop) and clean up. Every wait is one physics step, and each loop re-checks for
    /// destroyed sources and for a stop request, so an early stop skips the rest of the start
    /// phase.
    /// </summary>
    IEnumerator ManagedLoopPlayback(SoundObject sound)
    {
        // Local copies keep this coroutine's sources even after another loop overwrites the
        // fields.
        AudioSource introSource = this.introSource = GetAudioSourceFor(sound);
        introSource.clip = sound.audioSound.transitionIn.clip;
        introSource.volume = 0f;

        AudioSource outroSource = this.outroSource = GetAudioSourceFor(sound);
        outroSource.clip = sound.audioSound.transitionOut.clip;
        outroSource.volume = 0f;

        introSource.Stop();
        outroSource.Stop();
        sound.audioSource.Stop();

        _isPlayingSound = true;

        if (sound.audioSound.IntroEnabled)
        {
            introSource.volume = sound.audioSound.transitionIn.volume;
            introSource.Play();
            // The main source stays silent and is not started until the intro reaches the
            // transition point.
            sound.audioSource.volume = 0f;

            // Transition start time comes from the intro data, given the target loop volume; zero
            // or less skips the wait.
            float transitionStart = sound.audioSound.transitionIn.GetIntroTransitionStartTime(sound.audioSound.volume);
            if (transitionStart > 0)
            {
                while (introSource != null && introSource.time < transitionStart)
                {
                    if (_stoppingLoops.Contains(sound))
                    {
                        break;
                    }
                    
                    yield return new WaitForFixedUpdate();
                }
            }

            if (!_stoppingLoops.Contains(sound) && sound.audioSource != null)
            {
                // The intro falls at fadeOutRate and the main rises at mainClipFadeRate per second
                // until the intro is silent and the main reaches audioSound.volume; an intro at 1
                // with a rate of 2 takes half a second.
                float fadeOutRate = sound.audioSound.transitionIn.GetTransitionFadeRate(sound.audioSound.volume);
                sound.audioSource.Play();

                while ((introSource != null && sound.audioSource != null) && (introSource.volume > 0 || sound.audioSource.volume < sound.audioSound.volume))
                {
                    if (_stoppingLoops.Contains(sound))
                    {
                        break;
                    }

                    introSource.volume = Mathf.Max(0f, introSource.volume - fadeOutRate * Time.fixedDeltaTime);
                    sound.audioSource.volume = Mathf.Min(sound.audioSound.volume, sound.audioSource.volume + sound.audioSound.transitionIn.mainClipFadeRate * Time.fixedDeltaTime);

                    yield return new WaitForFixedUpdate();
                }

                // On a stop request the intro keeps playing so the finish phase can crossfade from
                // it.
                if (!_stoppingLoops.Contains(sound) && introSource != null)
                {
                    introSource.Stop();
                }
            }
        }
        else if (sound.audioSound.LoopFadeInEnabled)
        {
            // Without an intro, the main source ramps from 0 to audioSound.volume at
            // loopFadeInRate per second.
            sound.audioSource.volume = 0f;
            sound.audioSource.Play();

            while (sound.audioSource != null && sound.audioSource.volume < sound.audioSound.volume)
            {
                if (_stoppingLoops.Contains(sound))
                {
                    break;
                }
                
                sound.audioSource.volume = Mathf.Min(sound.audioSound.volume, sound.audioSource.volume + sound.audioSound.loopFadeInRate * Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            sound.audioSource.Play();
        }

        // Steady state: the loop keeps playing until StopLoop adds this SoundObject to
        // _stoppingLoops.
        while (!_stoppingLoops.Contains(sound))
        {
            yield return new WaitForFixedUpdate();
        }

        if (introSource != null && sound.audioSource != null && outroSource != null)
        {
            // A source that has stopped is set silent so its leftover volume does not count in the
            // crossfade time or keep the fade loops running.
            if (!GameUtil.RobustAudioSourceIsPlaying(introSource))
            {
                introSource.volume = 0f;
            }
            if (!GameUtil.RobustAudioSourceIsPlaying(sound.audioSource))
            {
                sound.audioSource.volume = 0f;
            }

            if (sound.audioSound.OutroEnabled)
            {
                // Crossfade time follows from whichever sources still play, taking the longer of
                // the two when both do.
                float introCrossFade = sound.audioSound.transitionOut.GetCrossFadeTime(introSource.volume);
                float mainCrossFade = sound.audioSound.transitionOut.GetCrossFadeTime(sound.audioSource.volume);
                float crossFadeTime = 0f;
                if (GameUtil.RobustAudioSourceIsPlaying(introSource) && GameUtil.RobustAudioSourceIsPlaying(sound.audioSource))
                {
                    crossFadeTime = Mathf.Max(introCrossFade, mainCrossFade);
                }
                else if (GameUtil.RobustAudioSourceIsPlaying(introSource))
                {
                    crossFadeTime = introCrossFade;
                }
                else if (GameUtil.RobustAudioSourceIsPlaying(sound.audioSource))
                {
                    crossFadeTime = mainCrossFade;
                }

                // The outro starts fadeInOffset seconds into its clip.
                outroSource.time = sound.audioSound.transitionOut.fadeInOffset;
                outroSource.Play();
                // With no time to fade, the switch to the outro is immediate.
                if (crossFadeTime == 0)
                {
                    introSource.volume = 0f;
                    sound.audioSource.volume = 0f;
                    outroSource.volume = sound.audioSound.transitionOut.volume;
                }
                else
                {
                    // Rates are chosen so every source reaches its target together: intro 0.4 and
                    // main 0.8 over 2 seconds fall at 0.2 and 0.4 per second while an outro of
                    // volume 1 rises at 0.5.
                    float introFadeOutRate = introSource.volume / crossFadeTime;
                    float mainFadeOutRate = sound.audioSource.volume / crossFadeTime;
                    float outroFadeInRate = sound.audioSound.transitionOut.volume / crossFadeTime;

                    while ((introSource != null && sound.audioSource != null && outroSource != null) && (introSource.volume > 0 || sound.audioSource.volume > 0 || outroSource.volume < sound.audioSound.transitionOut.volume))
                    {
                        introSource.volume = Mathf.Max(0f, introSource.volume - introFadeOutRate * Time.fixedDeltaTime);
                        sound.audioSource.volume = Mathf.Max(0f, sound.audioSource.volume - mainFadeOutRate * Time.fixedDeltaTime);
                        outroSource.volume = Mathf.Min(sound.audioSound.transitionOut.volume, outroSource.volume + outroFadeInRate * Time.fixedDeltaTime);

                        yield return new WaitForFixedUpdate();
                    }

                    if (sound.audioSource != null)
                    {
                        sound.audioSource.Stop();
                    }
                    if (introSource != null)
                    {
                        introSource.Stop();
                    }
                }

                // Waits for the outro clip to end before cleanup, so its source is not destroyed
                // mid-play.
                while (outroSource != null && outroSource.clip && GameUtil.RobustAudioSourceIsPlaying(outroSource) && outroSource.time < outroSource.clip.length)
                {
                    yield return new WaitForFixedUpdate();
                }
            }
            else if (sound.audioSound.LoopFadeEnabled)
            {
                // Without an outro, intro and main fade together at loopFadeRate per second until
                // both are silent.
                while (sound.audioSource != null && introSource != null && (introSource.volume > 0 || sound.audioSource.volume > 0))
                {
                    introSource.volume = Mathf.Max(0f, introSource.volume - sound.audioSound.loopFadeRate * Time.fixedDeltaTime);
                    sound.audioSource.volume = Mathf.Max(0f, sound.audioSource.volume - sound.audioSound.loopFadeRate * Time.fixedDeltaTime);

                    yield return new WaitForFixedUpdate();
                }
            }
            else if (sound.audioSource != null)
            {
                sound.audioSource.Stop();
            }
        }
        // Cleanup runs on every path: all three sources stop, the intro and outro objects are
        // destroyed, and removing the entry from _stoppingLoops makes the pooled main source
        // available again, since PlaySoundInternal skips entries in that list.
        if (sound.audioSource != null)
        {
            sound.audioSource.Stop();
        }
        if (introSource != null)
        {
            introSource.Stop();
        }
        if (outroSource != null)
        {
            outroSource.Stop();
        }

        if (introSource != null && introSource.gameObject != null)
        {
            Destroy(introSource.gameObject);
        }
        if (outroSource != null && outroSource.gameObject != null)
        {
            Destroy(outroSource.gameObject);
        }

        _stoppingLoops.Remove(sound);
    }

    /// <summary>
    /// Static access to a global manager by key; an unknown key is logged and the request ignored.
    /// </summary>
    public static void PlaySound(string key, string soundName)
    {
        AudioManager manager;
        if (!_globalAudioManagers.TryGetValue(key, out manager))
        {
            Debug.LogError($"No audio manager with key \"{key}\" found. Check for typos.");
            return;
        }

        manager.PlaySound(soundName);
    }

    public static void StopLoop(string key, string soundName)
    {
        AudioManager manager;
        if (!_globalAudioManagers.TryGetValue(key, out manager))
        {
            Debug.LogError($"No audio manager with key \"{key}\" found. Check for typos.");
            return;
        }

        manager.StopLoop(soundName);
    }

    /// <summary>
    /// Ignored while this object is itself inactive (activeSelf, not the hierarchy). When the name
    /// has dynamic substitutes, each one is played in its own coroutine at the same moment and the
    /// name itself is not played.
    /// </summary>
    public void PlaySound(string soundName)
    {
        if (!this.gameObject.activeSelf)
        {
            return;
        }

        int soundKey = soundName.GetHashCode();

        if (_dynamicSounds.ContainsKey(soundName))
        {
            foreach (var dynamicSound in _dynamicSounds[soundName])
            {
                soundKey = dynamicSound.GetHashCode();
                StartCoroutine(PlaySoundInternal(dynamicSound, soundKey));
            }
        }
        else
        {
            StartCoroutine(PlaySoundInternal(soundName, soundKey));
        }
    }

    /// <summary>
    /// Looks up the sound, picks or creates a pooled source, configures it for this sound and plays
    /// it, after an optional delay.
    /// </summary>
    IEnumerator PlaySoundInternal(string soundName, int soundKey)
    {
        // Loads the bundles if Awake has not done so yet.
        if (!_isInitialized)
        {
            InitializeSoundsFromBundle();
        }

        if (_sounds.ContainsKey(soundKey))
        {
            var sound = _sounds[soundKey];
            var usedAudioData = GetUsedAudioData(sound);

            bool isSoundPlaying = false;
            // A loop already active under this name is not started again; a one-shot may overlap
            // itself.
            if (sound.loop)
            {
                isSoundPlaying = TryGetActiveLoop(soundName) != null;
            }

            // Sounds with zero or negative volume are not played.
            if (sound.volume > 0f && !isSoundPlaying)
            {
                // Reuses the first idle source: not playing and not held by a stop, fade or
                // pending delay.
                var newSound = _soundObjects.FirstOrDefault(a => !GameUtil.RobustAudioSourceIsPlaying(a.audioSource) && !_stoppingLoops.Contains(a) && !_fadingSounds.Contains(a) && !_pendingSounds.Contains(a));
                // Stays null for a new source, which has no filters to move.
                AudioData oldAudioData = null;
                if (newSound == null)
                {
                    GameObject newAudioSourceObject = new GameObject()
                    {
                        transform =
                        {
                            parent = transform,
                            localPosition = Vector3.zero,
                            localRotation = Quaternion.identity,
                            localScale = Vector3.one
                        },
                        name = "AudioSource"
                    };
                    newAudioSourceObject.SetActive(false);
                    AudioSource newAudioSource = newAudioSourceObject.AddComponent<AudioSource>();
                    newAudioSource.playOnAwake = false;
                    newAudioSource.minDistance = usedAudioData.soundMinDistance + Mathf.Abs(GameUtil.AudioListener.transform.position.z);
                    newAudioSource.maxDistance = usedAudioData.soundMaxDistance + Mathf.Abs(GameUtil.AudioListener.transform.position.z);
                    newAudioSource.rolloffMode = AudioRolloffMode.Linear;
                    newAudioSource.priority = usedAudioData.audioPriority;
                    newAudioSource.ignoreListenerPause = usedAudioData.ignoreAudioListenerPause;
                    newAudioSource.ignoreListenerVolume = usedAudioData.ignoreAudioListenerVolume;

                    newSound = new SoundObject();
                    newSound.name = soundName;
                    newSound.audioSource = newAudioSource;
                    newAudioSourceObject.SetActive(true);

                    _soundObjects.Add(newSound);
                }
                else
                {
                    // The previous sound's AudioData is remembered so its filters can be moved out
                    // of its group.
                    oldAudioData = GetUsedAudioData(newSound.audioSound);
                }

                newSound.name = soundName;
                newSound.audioSound = sound;
                newSound.audioSource.clip = GetRandomClip(sound);
                // Volume is the sound volume times the AudioData globalVolume; since volume is
                // already above 0 here, the fallback to 1 applies only to values up to 0.0001, so
                // 0.00005 with a globalVolume of 0.8 plays at 0.8.
                newSound.audioSource.volume = ((sound.volume > 0.0001f ? sound.volume : 1f) * usedAudioData.globalVolume);
                newSound.audioSource.pitch = sound.basePitch + (Random.value - .5f) * sound.pitchVariation;
                newSound.audioSource.loop = sound.loop;
                newSound.audioSource.spatialBlend = sound.isGlobalSound ? 0 : 1;
                // Global sounds are fully 2D and carry no distance filters; positional ones get
                // filters matching their AudioData.
                if (sound.isGlobalSound)
                {
                    RemoveLowHighPassFilters(newSound.audioSource.gameObject, oldAudioData);
                }
                else
                {
                    AddOrUpdateLowHighPassFilters(newSound.audioSource.gameObject, oldAudioData, usedAudioData);
                }
                
                if (sound._overrideAudioMixer != null)
                {
                    newSound.audioSource.outputAudioMixerGroup = sound._overrideAudioMixer;
                }
                else
                {
                    if (usedAudioData.audioMixer != null)
                    {
                        newSound.audioSource.outputAudioMixerGroup = usedAudioData.audioMixer;
                    }
                    else
                    {
                        newSound.audioSource.outputAudioMixerGroup = GameUtil.audioSFX;
                    }
                }

                // WaitForSeconds follows scaled time. While waiting, the source sits in
                // _pendingSounds so another request cannot take it.
                if (newSound.audioSound.delay > 0)
                {
                    _pendingSounds.Add(newSound);
                    yield return new WaitForSeconds(newSound.audioSound.delay);
                    _pendingSounds.Remove(newSound);
                }

                TryPlaySound(newSound);
            }
        }
    }

    /// <summary>
    /// Stops the first active sound with this name that is not already stopping: loops go to their
    /// coroutine through _stoppingLoops, one-shots fade out in FixedUpdate. Setting _isPlayingSound
    /// makes FixedUpdate process the lists.
    /// </summary>
    public void StopLoop(string soundName)
    {
        var loop = TryGetActiveLoop(soundName);
        if (loop != null)
        {
            if (loop.audioSound.loop)
            {
                _stoppingLoops.Add(loop);
            }
            else
            {
                _fadingSounds.Add(loop);
            }

            _isPlayingSound = true;
        }
    }

    /// <summary>
    /// Matches any playing source with this name, looping or not, that is not already stopping or
    /// fading.
    /// </summary>
    private SoundObject TryGetActiveLoop(string soundName)
    {
        return _soundObjects.FirstOrDefault(a => a.name == soundName && !_stoppingLoops.Contains(a) && !_fadingSounds.Contains(a) && GameUtil.RobustAudioSourceIsPlaying(a.audioSource));
    }

    /// <summary>
    /// Replaces lastSounds with newSounds for requestedSound, skipping duplicates. When the key is
    /// new, the passed list itself is stored, so later removals change that same list.
    /// </summary>
    public void ChangeDynamicSound(string requestedSound, List<string> newSounds, List<string> lastSounds)
    {
        RemoveDynamicSound(requestedSound, lastSounds);

        if (_dynamicSounds.ContainsKey(requestedSound))
        {
            for (int i = 0; i < newSounds.Count; i++)
            {
                if (!_dynamicSounds[requestedSound].Contains(newSounds[i]))
                {
                    _dynamicSounds[requestedSound].Add(newSounds[i]);
                }
            }
        }
        else
        {
            _dynamicSounds.Add(requestedSound, newSounds);
        }
    }

    /// <summary>
    /// Removes played substitutes and drops the key once its list is empty, so PlaySound goes back
    /// to the plain name.
    /// </summary>
    public void RemoveDynamicSound(string requestedSound, List<string> playedSounds)
    {
        if (_dynamicSounds.ContainsKey(requestedSound))
        {
            for (int i = 0; i < playedSounds.Count; i++)
            {
                _dynamicSounds[requestedSound].Remove(playedSounds[i]);
            }

            if (_dynamicSounds[requestedSound].Count == 0)
            {
                _dynamicSounds.Remove(requestedSound);
            }
        }
    }

    /// <summary>
    /// Sets the flag first and loads the main bundle with Dictionary.Add, so a name repeated inside
    /// it throws. Extra bundles load afterwards; null entries are skipped and names already present
    /// are logged and ignored, so the first definition wins.
    /// </summary>
    void InitializeSoundsFromBundle()
    {
        _isInitialized = true;

        foreach (var sound in _soundBundle.soundsList)
        {
            _sounds.Add(sound.name.GetHashCode(), sound);
        }

        // Load other bundles
        if (_extraSoundBundles != null)
        {
            for (int j = 0; j < _extraSoundBundles.Length; j++)
            {
                if (_extraSoundBundles[j] == null)
                {
                    continue;
                }

                foreach (var sound in _extraSoundBundles[j].soundsList)
                {
                    var soundKey = sound.name.GetHashCode();
                    if (!_sounds.ContainsKey(soundKey))
                    {
                        _sounds.Add(sound.name.GetHashCode(), sound);
                    }
                    else
                    {
                        Debug.LogError($"{sound.name} in extra sound bundle {_extraSoundBundles[j].name} is already defined in main sound bundle {_soundBundle.name}");
                    }
                }
            }
        }
    }
}
