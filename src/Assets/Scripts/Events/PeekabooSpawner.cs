/*
 * Runs a timed event that pops peekaboo collectibles up at positions returned by FindSpawnPoints.
 * OnEnable resets the tracked list and starts one or two spawn tracks. Update evaluates intensity
 * from the curve and, once the duration is over, sets _outOfTime, which ends both track loops, and
 * starts EndEvent. Both tracks pass _previousSpawnPositions to FindSpawnPoints, so positions
 * chosen by one track affect the other. Each SpawnPeekaboo registers its collectible and, after
 * the visible time, locks it and starts its despawn clip. The collectible removes itself from
 * _peekaboosSpawned when it is destroyed, which lets EndEvent disable the spawner early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PeekabooSpawner : BaseEventSpawner
{
    [Serializable]
    public class EventParameters : BaseEventParameters
    {
        public bool onlySpawnInCamera;

        [Tooltip("Two peekaboos will not fall closer to each other than this distance.")]
        public float minDistanceBeetweenSpawnPositions = 10.0f;

        [Tooltip("Two strikes will not fall further to each other than this distance. If -1f max distance is not used.")]
        public float maxDistanceBeetweenSpawnPositions = -1.0f;

        [Tooltip("If true, there will be twice as many meteors")]
        public bool hasTwoPeekabooTracks;

        [Tooltip("Make intensity of number of peekaboos at once increase/decrease (multiple simultaneous peekaboos arrive earlier/later in the event)")]
        public float peekabooNumberIntensityMultiplier = 1;

        [Space(10)]
        public int startNbOfPeekaboosAtOnce = 1;
        public int endNbOfPeekaboosAtOnce = 2;

        [Space(10)]
        public float startTimeBetweenSpawns = 5f;
        public float endTimeBetweenSpawns = 2;

        [Space(10)]
        public float startTimeObjectVisible = 3;
        public float endTimeObjectVisible = 1;

        [Space(10)]
        [Min(0)]
        public float startProbaSpawnEverlightPeekaboo = 0.2f;
        [Min(0)]
        public float endProbaSpawnEverlightPeekaboo = 0.3f;
    }

    public List<GameObject> _orcsAndGoblins = new List<GameObject>();

    public EventParameters _params;

    [Space(10)]
    public ContactFilter2D _filter;

    bool _firstPeekabooAppeared;
    bool _startSecondTrack;

    public AudioManager _audioManager;

    public override void OnEnable()
    {
        base.OnEnable();
        // Reset so that both track loops and Update's intensity evaluation run again when the
        // spawner is re-enabled.
        _outOfTime = false;

        if (_peekaboosSpawned == null)
        {
            _peekaboosSpawned = new List<PeekabooCollectible>(16);
        }

        // Cleared so that EndEvent's empty-list check sees only peekaboos from this run.
        _peekaboosSpawned.Clear();
        StartCoroutine(FirstPeekabooTrack());
        if (_params.hasTwoPeekabooTracks)
        {
            StartCoroutine(SecondPeekabooTrack());
        }

	      _startTime = GameUtil.GetCurrentTime(_params.timeMode);
    }

    private bool _outOfTime;

    void Update()
    {
        float currentTime = GameUtil.GetCurrentTime(_params.timeMode);

        // The flag ensures EndEvent starts only once. After that, intensity stays at its last
        // value.
        if (!_outOfTime && currentTime >= _startTime + _params.eventDuration)
        {
            _outOfTime = true;

            StartCoroutine(EndEvent());
        }
        
        if (!_outOfTime)
        {
            // With eventDuration 40 and 10 s elapsed, the intensity curve is sampled at 0.25.
            _params.intensity = _params.intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_params.timeMode) - _startTime) / _params.eventDuration));
        }
    }

    [NonSerialized]
    public List<PeekabooCollectible> _peekaboosSpawned;

    private IEnumerator EndEvent()
    {
        // Waits up to 20 s for every tracked peekaboo to be removed, then disables the spawner in
        // either case, which calls OnDisable.
        float timeToDestroy = 20.0f;
        while (timeToDestroy > 0)
        {
            if (_peekaboosSpawned.Count == 0)
            {
                break;
            }
            timeToDestroy -= Time.deltaTime;
            yield return null;
        }

        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Stopping coroutines also ends pending SpawnPeekaboo timeouts, so every child still
        // showing is sent into its despawn clip here. Every child of the holder must carry a
        // PeekabooCollectible.
        StopAllCoroutines();

        foreach (Transform child in _spawnedObjectHolder.transform)
        {
            var peekaboo = child.gameObject.GetComponent<PeekabooCollectible>();
            if (peekaboo._animator.CurrentClip.name != peekaboo._despawnAnimation)
            {
                peekaboo._animator.PlayFromFrame(peekaboo._despawnAnimation, 0);
            }
        }
    }

    IEnumerator FirstPeekabooTrack()
    {
        List<Vector2> peekabooPositions = new List<Vector2>();
        int nbObjectsToSpawnAtOnce = _params.startNbOfPeekaboosAtOnce;

        while (!_outOfTime)
        {
            _previousSpawnPositions.Clear();

            // The multiplier scales intensity before a truncated lerp. With start 1, end 2,
            // intensity 0.6 and multiplier 1, the lerp gives 1.6, so one peekaboo spawns. Because
            // the lerp clamps, any product above 1 gives 2.
            nbObjectsToSpawnAtOnce = (int)Mathf.Lerp(_params.startNbOfPeekaboosAtOnce,
                    _params.endNbOfPeekaboosAtOnce,
                    _params.intensity * _params.peekabooNumberIntensityMultiplier);

            peekabooPositions = FindSpawnPoints(nbObjectsToSpawnAtOnce, _previousSpawnPositions, _params.minDistanceBeetweenSpawnPositions, _params.maxDistanceBeetweenSpawnPositions, _params.onlySpawnInCamera);

            if (peekabooPositions.Count > 0)
            {
                // Each pick is removed from the candidates, so a round never reuses a position.
                // The wait sits inside the loop, so a round of n peekaboos takes n gaps.
                for (int k = 0; k < nbObjectsToSpawnAtOnce && peekabooPositions.Count > 0; k++)
                {
                    int decision = UnityEngine.Random.Range(0, peekabooPositions.Count);
                    _previousSpawnPositions.Add(peekabooPositions[decision]);

                    StartCoroutine(SpawnPeekaboo(peekabooPositions[decision]));
                    peekabooPositions.RemoveAt(decision);
                    
                    yield return new WaitForSeconds(
                        Mathf.Lerp(_params.startTimeBetweenSpawns,
                            _params.endTimeBetweenSpawns,
                            _params.intensity));

                }
            }
            else
            {
                // When no position is free, the track retries after one second.
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    IEnumerator SecondPeekabooTrack()
    {
        List<Vector2> peekabooPositions = new List<Vector2>();

        while (!_outOfTime)
        {
            if (!_firstPeekabooAppeared)
            {
                // Offsets the second track's first spawn by the current spawn gap divided by 2.7.
                // For example, a 5 s gap gives about 1.85 s.
                yield return new WaitForSeconds(
                Mathf.Lerp(_params.startTimeBetweenSpawns,
                    _params.endTimeBetweenSpawns,
                    _params.intensity) / 2.7f); // random number for delay

                _firstPeekabooAppeared = true;
                _startSecondTrack = true;
            }
            else if (_startSecondTrack)
            {
                // Asks for a single position. The choice is added to the shared list, which the
                // first track clears at the start of its next round.
                peekabooPositions = FindSpawnPoints(1, _previousSpawnPositions, _params.minDistanceBeetweenSpawnPositions, _params.maxDistanceBeetweenSpawnPositions, _params.onlySpawnInCamera);

                if (peekabooPositions.Count > 0)
                {
                    int decision = UnityEngine.Random.Range(0, peekabooPositions.Count);

                    _previousSpawnPositions.Add(peekabooPositions[decision]);

                    StartCoroutine(SpawnPeekaboo(peekabooPositions[decision]));

                    yield return new WaitForSeconds(
                        Mathf.Lerp(_params.startTimeBetweenSpawns,
                            _params.endTimeBetweenSpawns,
                            _params.intensity));
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                }

            }
            else
            {
                yield return null;
            }
        }
    }

    IEnumerator SpawnPeekaboo(Vector2 spawnPosition)
    {
        // The int overload of Random.Range excludes its upper bound, so this picks a valid index
        // into _orcsAndGoblins.
        int orcOrGoblin = UnityEngine.Random.Range(0, _orcsAndGoblins.Count);

        GameObject desirableObject = Instantiate(_orcsAndGoblins[orcOrGoblin], spawnPosition, Quaternion.identity, _spawnedObjectHolder.transform);

        RenderingLayerMaskUpdater.SetupFor(desirableObject);

        PeekabooCollectible collectible = desirableObject.GetComponent<PeekabooCollectible>();
        _peekaboosSpawned.Add(collectible);
        float spawnEverlightPeekabooProba = Mathf.Lerp(_params.startProbaSpawnEverlightPeekaboo,
                            _params.endProbaSpawnEverlightPeekaboo,
                            _params.intensity);
        // The everlight chance also lerps with intensity: 0.2 to 0.3 at intensity 0.5 gives 0.25.
        if (UnityEngine.Random.Range(0f, 1f) <= spawnEverlightPeekabooProba)
        {
            collectible._onlyCollideWithExpandEverlight = true;
            collectible._everlightPeekabooVisual.SetActive(true);
            collectible._glowHighlight.color = collectible._lightburstOnlyHighlightColor;
        }
        
        // Set before activation, because the collectible's Collect and DestroyRoutine read the
        // spawner.
        collectible.ObjectSpawner = this;
        desirableObject.SetActive(true);
        yield return new WaitForSeconds(
                Mathf.Lerp(_params.startTimeObjectVisible,
                            _params.endTimeObjectVisible,
                            _params.intensity));

        // After the visible time the peekaboo can no longer be collected. If it is not already
        // despawning, the despawn clip starts and the glow flare fades toward zero opacity.
        collectible._canCollect = false;
        collectible._lightburstUnlockable._lockState = false;
        if (collectible._animator.CurrentClip.name != collectible._despawnAnimation)
        {
            collectible._animator.PlayFromFrame(collectible._despawnAnimation, 0);
            collectible._glowFlare.SetSeekRate(50);
            collectible._glowFlare._targetOpacity = 0;
        }
    }
}
