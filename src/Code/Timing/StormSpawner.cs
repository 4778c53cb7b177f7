/*
 * Spawns storm strikes over an event whose intensity follows a curve. OnEnable stamps the start
 * time, zeroes intensity and starts one strike coroutine, plus a second offset one when two tracks
 * are set. Update raises intensity and disables the object once the duration has elapsed, which
 * stops all coroutines. Each strike cycle picks spawn points, instantiates the storm prefab there
 * and sets its warning delay, animation switch and currency from the current intensity. Both
 * tracks add to _previousSpawnPositions, so point searches see strikes from either track.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StormSpawner : BaseEventSpawner
{
    [System.Serializable]
    public class EventParameters : BaseEventParameters
    {
        public bool onlySpawnInCamera;
        
        [Tooltip("If true, there will be twice as many strikes")]
        public bool hasTwoStormTracks = false;

        [Space(10)]
        public ContactFilter2D filter;

        [Tooltip("Two strikes will not fall closer to each other than this distance.")]
        public float minDistanceBeetweenSpawnPositions = 10f;
        [Tooltip("Two strikes will not fall further to each other than this distance. If -1f max distance is not used.")]
        public float maxDistanceBeetweenSpawnPositions = -1f;

        [Tooltip("Make intensity of number of strikes at once increase/decrease (multiple simultaneous strikes arrive earlier/later in the event)")]
        public float strikeNumberIntensityMultiplier = 1f;

        [Tooltip("Multiplied by the delayedEnable time of storm object. Storm warning animation changes to new animation after this time.")]
        public float animationChangeMultiplier = 0.7f;

        [Space(10)]
        public int startNbOfStrikesAtOnce = 1;
        public int endNbOfStrikesAtOnce = 2;

        [Space(10)]
        public float startTimeBetweenStrikes = 5f;
        public float endTimeBetweenStrikes = 3f;

        [Space(10)]
        public float startTimeBeforeLightningFalls = 3f;
        public float endTimeBeforeLightningFalls = 2f;

        [Space(10)]
        public int startCurrencyPerLightning = 1;
        public int endCurrencyPerLightning = 1;


    }
    public GameObject _objectToSpawn;
    public bool _countProgress;
    public EventProgressCounter _progressCounter;
    public EventParameters _params;

    private bool _firstStrikeDone = false;
    private bool _startSecondTrack = false;

    public override void OnEnable()
    {
        base.OnEnable();

        _startTime = GameUtil.GetCurrentTime(_params.timeMode);
        _params.intensity = 0f;

        if (_countProgress && _progressCounter != null)
        {
            _progressCounter.StartCountingProgress();
        }

        StartCoroutine(FirstTrackOfStormStrikes());

        if (_params.hasTwoStormTracks)
        {
            StartCoroutine(SecondTrackOfStormStrikes());
        }

    }

    private void Update()
    {
        if (GameUtil.GetCurrentTime(_params.timeMode) >= _startTime + _params.eventDuration)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // Intensity is the curve sampled at the elapsed fraction, clamped to 0..1. For example, 30
        // into a 120 event samples the curve at 0.25.
        _params.intensity = _params.intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_params.timeMode) - _startTime) / _params.eventDuration));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator FirstTrackOfStormStrikes()
    {

        List<Vector2> spawnPositions = new List<Vector2>();
        int nbOfStrikesAtOnce = _params.startNbOfStrikesAtOnce;

        while (true)
        {
            // Cleared each cycle, so FindSpawnPoints only sees positions added since the last
            // first-track cycle, including second-track strikes.
            _previousSpawnPositions.Clear();

            // The cast truncates. For example, going from 1 to 2 strikes, intensity 0.9 with
            // multiplier 1 gives 1.9, which becomes 1. Only a factor of 1 or more reaches 2, since
            // Mathf.Lerp clamps its factor.
            nbOfStrikesAtOnce = (int)Mathf.Lerp(_params.startNbOfStrikesAtOnce, _params.endNbOfStrikesAtOnce, _params.intensity * _params.strikeNumberIntensityMultiplier);

            spawnPositions = FindSpawnPoints(nbOfStrikesAtOnce, _previousSpawnPositions,
                _params.minDistanceBeetweenSpawnPositions, _params.maxDistanceBeetweenSpawnPositions, _params.onlySpawnInCamera);

            if (spawnPositions.Count > 0)
            {
                // Picks random points without reuse and stops early if fewer points than wanted
                // were found.
                for (int i = 0; i < nbOfStrikesAtOnce && spawnPositions.Count > 0; i++)
                {
                    var randomIndex = Random.Range(0, spawnPositions.Count);
                    _previousSpawnPositions.Add(spawnPositions[randomIndex]);
                    StartCoroutine(SpawnStormObject(spawnPositions[randomIndex]));
                    spawnPositions.RemoveAt(randomIndex);
                }
                yield return new WaitForSeconds(Mathf.Lerp(_params.startTimeBetweenStrikes, _params.endTimeBetweenStrikes, _params.intensity));
            }
            else
            {
                // When no point is found, retries after one second instead of waiting the strike
                // interval.
                yield return new WaitForSeconds(1f);
            }

        }
    }

    IEnumerator SecondTrackOfStormStrikes()
    {
        List<Vector2> spawnPositions = new List<Vector2>();

        while (true)
        {
            if (!_firstStrikeDone)
            {
                // Before its first strike, the second track waits a fraction of the interval,
                // offsetting it from the first track. For example, at zero intensity the wait is 5
                // / 2.7 ≈ 1.85.
                yield return new WaitForSeconds(Mathf.Lerp(_params.startTimeBetweenStrikes, _params.endTimeBetweenStrikes, _params.intensity) / 2.7f);

                _firstStrikeDone = true;
                _startSecondTrack = true;
            }
            else if (_startSecondTrack)
            {
                // Spawns one strike per cycle, at the same interval as the first track.
                spawnPositions = FindSpawnPoints(1, _previousSpawnPositions,
                    _params.minDistanceBeetweenSpawnPositions, _params.maxDistanceBeetweenSpawnPositions, _params.onlySpawnInCamera);

                if (spawnPositions.Count > 0)
                {
                    int randomIndex = Random.Range(0, spawnPositions.Count);
                    _previousSpawnPositions.Add(spawnPositions[randomIndex]);
                    StartCoroutine(SpawnStormObject(spawnPositions[randomIndex]));

                    yield return new WaitForSeconds(Mathf.Lerp(_params.startTimeBetweenStrikes, _params.endTimeBetweenStrikes, _params.intensity));
                }
                else
                {
                    yield return new WaitForSeconds(1f);
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    IEnumerator SpawnStormObject(Vector2 spawnPosition)
    {
        GameObject stormObject;

        stormObject = Instantiate(_objectToSpawn, spawnPosition, Quaternion.identity, _spawnedObjectHolder.transform);
        RenderingLayerMaskUpdater.SetupFor(stormObject);

        if (_countProgress && _progressCounter != null)
        {
            _progressCounter.ItemSpawned();
        }

        var delayedEnable = stormObject.GetComponent<DelayedEnable>();
        if (delayedEnable != null)
        {
            // The warning time shrinks with intensity. For example, 3 to 2 at intensity 0.5 gives
            // 2.5.
            delayedEnable._timeBeforeEnable = Mathf.Lerp(_params.startTimeBeforeLightningFalls, _params.endTimeBeforeLightningFalls, _params.intensity);
        }

        var changeAnimation = stormObject.GetComponent<ChangeAnimationAfterSeconds>();
        if (changeAnimation != null)
        {
            // Reads delayedEnable, so this needs a DelayedEnable on the same object. For example,
            // 0.7 × 2.5 = 1.75 before the animation changes.
            changeAnimation._timeToWait = _params.animationChangeMultiplier * delayedEnable._timeBeforeEnable;
        }

        AddCurrencyOnEnable addCurrency = stormObject.GetComponentInChildren<AddCurrencyOnEnable>(true);
        if (addCurrency != null)
        {
            // Currency per strike is truncated to an int; with both ends at 1 it stays 1.
            addCurrency.currency = (int)Mathf.Lerp(_params.startCurrencyPerLightning, _params.endCurrencyPerLightning, _params.intensity);
        }

        var stormCollectible = stormObject.GetComponent<StormCollectible>();
        // Gives the collectible a reference back to this spawner; a StormCollectible component
        // must be present.
        stormCollectible._spawner = this;

        // Activation comes last, so the values set above are in place when the object enables,
        // provided the prefab is saved inactive.
        stormObject.SetActive(true);

        yield return null;
    }

    private void OnDrawGizmos()
    {
        // Draws the current cycle's strike positions in the scene view.
        foreach (var position in _previousSpawnPositions)
        {
            Gizmos.DrawWireSphere(position, 0.5f);
        }


    }
}
