/*
 * Runs a timed meteor shower. On enable it resets its state and starts a coroutine that repeatedly
 * asks FindSpawnPoints for ground positions and launches a batch of MeteorCollectible objects at
 * them. Batch size, pacing and fall speed all follow an intensity value, which Update reads from
 * an animation curve over the event's duration. Each meteor registers in _meteorsSpawned, sets the
 * shared mist goal colour while falling, and removes itself after it is collected or times out.
 * When time runs out, EndEvent waits up to about 20 seconds for that list to empty, then
 * deactivates the object, and OnDisable clears away any meteors left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MeteorSpawner : BaseEventSpawner
{
    public GameObject _meteor;
    public ChangeCameraAngle _cameraAngleChange;
    public SpriteRenderer _vfxEnvironmentMist;
    private Color _vfxMistStartColor;
    /// <summary>
    /// Written every frame by each falling MeteorCollectible; Update eases the mist sprite toward
    /// it.
    /// </summary>
    [System.NonSerialized] public Color _vfxMistGoalColor;
    /// <summary>
    /// Fraction of the remaining colour gap closed per second, so larger values make the mist
    /// follow meteor colours faster.
    /// </summary>
    public float _mistLightingColorSeekRate;

    public float _yOffsetAboveTopOfBoatToSpawnMeteor = 20;
    /// <summary>
    /// Meteors start this far to the right of their target x, and
    /// _yOffsetAboveTopOfBoatToSpawnMeteor above _topRight, so they fall in on a diagonal from the
    /// upper right.
    /// </summary>
    public float _xOffsetToSpawnPosition = 20;

    [System.Serializable]
    public class EventParameters : BaseEventParameters
    {
        public bool onlySpawnInCamera;

        [Space(10)]
        public ContactFilter2D filter;

        [Tooltip("Two meteors will not fall closer to each other than this distance.")]
        public float minDistanceBeetweenSpawnPositions = 10f;
        [Tooltip("Two strikes will not fall further to each other than this distance. If -1f max distance is not used.")]
        public float maxDistanceBeetweenSpawnPositions = -1f;

        [Tooltip("Make intensity of number of meteors at once increase/decrease (multiple simultaneous meteor arrive earlier/later in the event)")]
        public float meteorNumberIntensityMultiplier = 1f;

        /// <summary>
        /// Each start/end pair is blended by _params.intensity, which is 0 when the event starts;
        /// only the meteor count also scales intensity by meteorNumberIntensityMultiplier.
        /// </summary>
        [Space(10)]
        public int startNbOfMeteorsAtOnce = 1;
        public int endNbOfMeteorsAtOnce = 2;

        [Space(10)]
        public float startTimeBetweenMeteors = 5f;
        public float endTimeBetweenMeteors = 3f;

        [Space(10)]
        public float startTimeMeteorAvailable = 3;
        public float endTimeMeteorAvailable = 2;

        [Space(10)]
        public float startSpeed = 3f;
        public float endSpeed = 2f;

        [Space(10)]
        public int startCurrencyPerMeteor = 1;
        public int endCurrencyPerMeteor = 1;
    }

    public EventParameters _params;

    private bool _firstMeteorFallen;

    public UnityEvent _onMeteorHitGround;
    public UnityEvent _onMeteorSpawn;

    private bool _outOfTime = false;

    /// <summary>
    /// Meteors still in play; EndEvent treats an empty list as every meteor having finished.
    /// </summary>
    [System.NonSerialized] public List<MeteorCollectible> _meteorsSpawned;

    public override void OnEnable()
    {
        _outOfTime = false;

        // Allocated once and cleared on each enable, so a re-enabled spawner starts with no stale
        // entries.
        if (_meteorsSpawned == null)
        {
            _meteorsSpawned = new List<MeteorCollectible>(16);
        }

        _meteorsSpawned.Clear();

        base.OnEnable();

        // Reset after base.OnEnable so that the first batch is chosen at zero intensity.
        _params.intensity = 0;

        // StartCoroutine runs the coroutine up to its first yield straight away, so the first
        // batch is picked before _startTime is set.
        StartCoroutine(MeteorShowerTrack());

        _startTime = GameUtil.GetCurrentTime(_params.timeMode);
    }

    private void Update()
    {
        // Latches once: setting _outOfTime also ends MeteorShowerTrack's loop and freezes
        // intensity at its last value.
        if (!_outOfTime && GameUtil.GetCurrentTime(_params.timeMode) >= _startTime + _params.eventDuration)
        {
            _outOfTime = true;
            StartCoroutine(EndEvent());
        }

        if (!_outOfTime)
        {
            // Elapsed fraction of the event, clamped to 0..1, is mapped through intensityCurve;
            // for example, 30 s into a 60 s event samples the curve at 0.5.
            _params.intensity = _params.intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_params.timeMode) - _startTime) / _params.eventDuration));
        }

        // Keeps running after the event ends, so the mist goes on easing toward the last goal
        // colour.
        _vfxEnvironmentMist.color = Color.Lerp(_vfxEnvironmentMist.color, _vfxMistGoalColor, Time.deltaTime * _mistLightingColorSeekRate);
    }

    IEnumerator EndEvent()
    {
        // Grace period in seconds for landed meteors to be collected or time out before the
        // spawner shuts itself off.
        float timer = 20;

        while (timer > 0)
        {
            if (_meteorsSpawned.Count == 0)
            {
                break;
            }

            timer -= Time.deltaTime;
            yield return null;
        }

        // Deactivating triggers OnDisable, which stops coroutines and clears any meteors still
        // around.
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        // Meteors are parented under _spawnedObjectHolder in SpawnMeteor; they are deactivated
        // before the holder itself is destroyed.
        MeteorCollectible[] _meteorMeteorCollectionsToDestroy = _spawnedObjectHolder.GetComponentsInChildren<MeteorCollectible>();

        foreach (MeteorCollectible meteorCollectible in _meteorMeteorCollectionsToDestroy)
        {
            meteorCollectible.gameObject.SetActive(false);
        }

        Destroy(_spawnedObjectHolder);
    }

    private IEnumerator MeteorShowerTrack()
    {
        List<Vector2> meteorPositions = new List<Vector2>();
        int nbObjectsToSpawnAtOnce = _params.startNbOfMeteorsAtOnce;

        while (!_outOfTime)
        {
            // Cleared before each batch, so positions recorded in the previous batch are not
            // passed on to FindSpawnPoints.
            _previousSpawnPositions.Clear();

            // Mathf.Lerp clamps its factor to 0..1 and the cast truncates. With counts 1 and 2,
            // intensity 0.6 and multiplier 1 give 1.6, so 1 meteor; multiplier 2 gives a factor of
            // 1.2, clamped to 1, so 2 meteors.
            nbObjectsToSpawnAtOnce = (int)Mathf.Lerp(_params.startNbOfMeteorsAtOnce, _params.endNbOfMeteorsAtOnce, _params.intensity * _params.meteorNumberIntensityMultiplier);

            meteorPositions = FindSpawnPoints(
                nbObjectsToSpawnAtOnce,
                _previousSpawnPositions,
                _params.minDistanceBeetweenSpawnPositions,
                _params.maxDistanceBeetweenSpawnPositions,
                _params.onlySpawnInCamera
            );

            if (meteorPositions.Count > 0)
            {
                _onMeteorSpawn.Invoke();
                // Stops early if fewer points were found than requested. Each chosen point is
                // removed so none is used twice, and meteors in one batch are staggered by 0.1 to
                // 0.3 s.
                for (int i = 0; i < nbObjectsToSpawnAtOnce && meteorPositions.Count > 0; ++i)
                {
                    int index = Random.Range(0, meteorPositions.Count);
                    _previousSpawnPositions.Add(meteorPositions[index]);
                    StartCoroutine(SpawnMeteor(meteorPositions[index]));
                    meteorPositions.RemoveAt(index);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
                }

                // Pause before the next batch; for example, 5 s and 3 s at intensity 0.5 give 4 s.
                yield return new WaitForSeconds(Mathf.Lerp(_params.startTimeBetweenMeteors, _params.endTimeBetweenMeteors, _params.intensity));
            }
            else
            {
                // No usable point this round: wait a second and retry without firing
                // _onMeteorSpawn.
                yield return new WaitForSeconds(1f);
            }
        }
    }

    private IEnumerator SpawnMeteor(Vector2 spawnPosition)
    {
        // Example: spawn point (4, -2), both offsets 20 and _topRight at y 10 give a start of (24,
        // 30) and an end point of (4, -1).
        Vector2 startPoint = new Vector2(spawnPosition.x + _xOffsetToSpawnPosition, _topRight.position.y + _yOffsetAboveTopOfBoatToSpawnMeteor);
        GameObject meteor = Instantiate(_meteor, startPoint, Quaternion.identity, _spawnedObjectHolder.transform);
        meteor.SetActive(true);

        MeteorCollectible collectible = meteor.GetComponent<MeteorCollectible>();
        _meteorsSpawned.Add(collectible);

        collectible.StartPoint = startPoint;
        collectible.EndPoint = new Vector2(spawnPosition.x, spawnPosition.y + 1);
        collectible.MeteorSpawner = this;
        collectible.Speed = Mathf.Lerp(_params.startSpeed, _params.endSpeed, _params.intensity);
        // The hit box stays off during the fall and is switched on once the meteor reports
        // IsFalling false on landing.
        collectible._collectHitBox.SetActive(false);

        meteor.SetActive(true);

        yield return new WaitUntil(() => !collectible.IsFalling);

        collectible._collectHitBox.SetActive(true);
    }
}
