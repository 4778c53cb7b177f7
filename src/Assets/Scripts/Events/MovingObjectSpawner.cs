/*
 * Runs a timed hazard event that launches moving objects from spawn points around the play area.
 * OnEnable raises the "Top" zone above the tallest boat building and starts SpawnObjects, which
 * starts one wave per entry of _sequenceObjectsToSpawn. Wave size, time between waves, speed and
 * currency per object are all lerped by the current intensity. Each spawn picks a reachable point
 * near the previous one, shows a pooled preview beam and instantiates a weighted-random object,
 * then configures its FX_ExocetSpawner. Update drives intensity from the curve. Once the duration
 * is over and no Rigidbody2D remains under the holder, Update destroys the holder and disables the
 * spawner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using Sirenix.OdinInspector;

public class MovingObjectSpawner : BaseEventSpawner
{
    public ItemData _ore;

    public bool _countProgress;
    public EventProgressCounter _progressCounter;

    public List<GameObject> _previewBeams;
    public float _previewBeamAnimSpeed;
    public AnimationCurve _previewBeamAlphaOverTime;

    public List<SpawnZone> _spawnZones = new List<SpawnZone>();

    public List<Transform> _allObjectSpawnPoints = new List<Transform>();

    public bool _useSpawnDistances = true;

    public float _maxDistanceBetweenSpawns = 20.0f;

    public float _maxDistanceBetweenSpawnsOfDifferentZones = 100.0f;

    public float _minDistanceBetweenSpawns = 20.0f;

    /// <summary>
    /// Round-robin index into the reused _previewBeams pool. SpawnObject wraps it modulo the pool
    /// size.
    /// </summary>
    int _nextCachedPreviewBeamIndex;

    public List<SequenceObjectSpawn> _sequenceObjectsToSpawn;

    [Serializable]
    public class EventParameters : BaseEventParameters
    {
        //torpedos, big torpedos
        [Space(10)]
        public int startNbElementsToSpawnAtOnce;
        public int endNbElementsToSpawnAtOnce;

        //time between spawns
        [Space(10)]
        public float startTimeBetweenSpawns;
        public float endTimeBetweenSpawns;


        //time before warning destroyed
        [Space(10)]
        public float startTimeBeforeWarningDestroyed;
        public float endTimeBeforeWarningDestroyed;

        //speed
        [Space(10)]
        public float startSpeed;
        public float endSpeed;

        //nb resources per object
        [Space(10)]
        public int startCurrencyPerObject;
        public int endCurrencyPerObject;
    }

    [Serializable]
    public struct ObjectSpawn
    {
        [Tooltip("Object to spawn")]
        public GameObject obj;

        [Tooltip("Value between 0 and 1")]
        public float probability;

        public bool spawnResources;
    }

    [Serializable]
    public struct SequenceObjectSpawn
    {
        [Tooltip("Object to spawn in sequence")]
        public ObjectSpawn[] objectsToSpawnInSequence;
    }

    [Serializable]
    public struct SpawnZone
    {
        public GameObject spawnZone;
        public Vector2 moveDirection;
    }

    public EventParameters _params;

    /// <summary>
    /// The top of the highest BoatStructure bounds, computed in OnEnable. It places the Top zone
    /// and blocks Left/Right points above it.
    /// </summary>
    float _highestPointOfTallestBuilding;

    float _leftestPointOfTallestBuilding;

    float _rightestPointOfTallestBuilding;

    //Spawn points where we can spawn comets
    List<Transform> _spawnPoints;

    //Last chosen spawn point
    Transform _usedSpawnPoint;

    public UnityEvent _onPortalSpawn;

    public void FillSpawnPointsList()
    {
	    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Must run before SpawnObjects starts, because GetReachableSpawnPoints compares Left/Right
        // points against this height.
        _highestPointOfTallestBuilding = FindHighestPointOfAllBuildings();

        foreach (SpawnZone sz in _spawnZones)
        {
            // Only the first zone named "Top" is moved, to 15 units above the tallest building.
            // Its child spawn points move with it.
            if (sz.spawnZone.name.Equals("Top"))
            {
                sz.spawnZone.transform.position = new Vector2(sz.spawnZone.transform.position.x, _highestPointOfTallestBuilding + 15.0f);
                break;
            }
        }

        if (_countProgress && _progressCounter != null)
        {
	          _progressCounter.StartCountingProgress();
        }
        StartCoroutine(SpawnObjects());
	      // StartCoroutine runs SpawnObjects up to its first wait straight away. The first wave
	      // therefore uses whatever intensity _params holds before Update evaluates the curve.
	      _startTime = GameUtil.GetCurrentTime(_params.timeMode);
    }

    void OnDisable()
    {
        if (_countProgress && _progressCounter != null)
        {
	          _progressCounter.CalculateSuccess();
	          _progressCounter.ToggleFade(false);
	      }
    }

    void Update()
    {
        float currentTime = GameUtil.GetCurrentTime(_params.timeMode);

	      // After the duration, stopping all coroutines halts further waves and any running beam
	      // animations, and intensity is no longer updated.
	      if (currentTime >= _startTime + _params.eventDuration)
	      {
            StopAllCoroutines();
        }
        else
        {
	          // Intensity is the curve sampled at normalized elapsed time. With eventDuration 60
	          // and 15 s elapsed, the curve is evaluated at 0.25.
	          _params.intensity = _params.intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_params.timeMode) - _startTime) / _params.eventDuration));
        }

        if (currentTime >= _startTime + _params.eventDuration)
	      {
	          // Objects that still exist keep the event alive. The holder is destroyed and the
	          // spawner disabled only once no Rigidbody2D is left under it.
	          if (_spawnedObjectHolder.GetComponentsInChildren<Rigidbody2D>().Length == 0)
            {
	              Destroy(_spawnedObjectHolder);
	              gameObject.SetActive(false);
	          }
        }

        Debug.DrawLine(GameUtil.BoatManager._currentBoat.ConstructibleBotLeft, GameUtil.BoatManager._currentBoat.ConstructibleTopRight);
    }

    IEnumerator SpawnObjects()
    {
        int sequenceObjectsCounter = 0;
        do
        {
            // The wave size is truncated, not rounded. With start 1, end 4 and intensity 0.5, the
            // lerp gives 2.5, so 2 objects spawn.
            int intensities = (int)Mathf.Lerp(_params.startNbElementsToSpawnAtOnce, _params.endNbElementsToSpawnAtOnce, _params.intensity);

            for (int k = 0; k < intensities; k++)
            {
                StartCoroutine(SpawnObject(sequenceObjectsCounter));
            }

            yield return new WaitForSeconds(
                Mathf.Lerp(
                    _params.startTimeBetweenSpawns,
                    _params.endTimeBetweenSpawns,
                    _params.intensity));

            // Each wave k passes k to every SpawnObject it starts, and the loop ends after the
            // last sequence entry.
            sequenceObjectsCounter++;
        } while (sequenceObjectsCounter < _sequenceObjectsToSpawn.Count);
    }

    IEnumerator SpawnObject(int k)
    {
        // First tries points within the distance limits of the last used point. If none qualify,
        // it retries with no previous point, which keeps only the blocking test. If there are
        // still none, this object is skipped.
        _spawnPoints = GetReachableSpawnPoints(_usedSpawnPoint);
        if (_spawnPoints.Count == 0)
        {
            _spawnPoints = GetReachableSpawnPoints(null);
        }
        if (_spawnPoints.Count == 0)
        {
            yield break;
        }

        // Every spawn overwrites this, including spawns in the same wave, so the next spawn's
        // distance limits are measured from here.
        _usedSpawnPoint = _spawnPoints[UnityEngine.Random.Range(0, _spawnPoints.Count)];

        // Matches the zone whose GameObject is the point's direct parent. Its moveDirection sets
        // the object's rotation, its travel direction and the beam's placement.
        SpawnZone spawnZone = _spawnZones.Find(p => p.spawnZone.transform == _usedSpawnPoint.parent);

        var spawnedBeam = _previewBeams[_nextCachedPreviewBeamIndex];
        _nextCachedPreviewBeamIndex = (_nextCachedPreviewBeamIndex + 1) % _previewBeams.Count;
        StartCoroutine(PreviewBeamAnimation(spawnedBeam, _usedSpawnPoint.position, spawnZone.moveDirection));

        ObjectSpawn toSpawn = RandomObjectToSpawnWithProbability(_sequenceObjectsToSpawn[k].objectsToSpawnInSequence);

        // The rotation is the signed angle from +X to moveDirection. For example, a direction of
        // (0,-1) gives -90 degrees.
        GameObject spawnedObj = Instantiate(toSpawn.obj, 
                                            _usedSpawnPoint.position,
                                            Quaternion.Euler(0,0,Vector2.SignedAngle(Vector2.right, spawnZone.moveDirection)),
                                            _spawnedObjectHolder.transform);
        spawnedObj.SetActive(true);

        RenderingLayerMaskUpdater.SetupFor(spawnedObj);
        FX_ExocetSpawner fx = spawnedObj.GetComponent<FX_ExocetSpawner>();

        fx._movingObjectSpawner = this;
        fx._moveDirection = spawnZone.moveDirection;
        fx._speed = Mathf.Lerp(_params.startSpeed, _params.endSpeed, _params.intensity);

        // Currency per object is truncated after the lerp, like the wave size.
        fx._nbGlimsToSpawn = (int)Mathf.Lerp(_params.startCurrencyPerObject, _params.endCurrencyPerObject, _params.intensity);
        fx._spawnResources = toSpawn.spawnResources;
        // Resource-spawning objects drop one _ore item instead of collecting glims. The glim count
        // set above is still assigned.
        if (toSpawn.spawnResources)
        {
            fx._collectGlims = false;

            fx._nbResourcesToSpawn = 1;
            fx._resource = _ore;
        }

        yield return null;
    }

    /// <summary>
    /// Runs for 1 / _previewBeamAnimSpeed seconds, because timer grows by deltaTime times the speed
    /// until it reaches 1. With speed 2 that is 0.5 s, and the curve maps the 0 to 1 timer to the
    /// beam's alpha.
    /// </summary>
    public IEnumerator PreviewBeamAnimation(GameObject beam, Vector2 position, Vector2 direction)
    {
        beam.SetActive(true);
        beam.transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.right, direction));
        beam.transform.position = position;

        SpriteRenderer sr = beam.GetComponent<SpriteRenderer>();

        float timer = 0;

        while (timer < 1)
        {
            timer += Time.deltaTime * _previewBeamAnimSpeed;

            // The camera edges are read again every frame, so the beam stays on the screen edge
            // the object enters from while the camera moves.
            float leftCamPoint = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).x;
            float rightCamPoint = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(1, 0, GameUtil.mainCamera.nearClipPlane)).x;

            float bottomCamPoint = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).y;
            float topCamPoint = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 1, GameUtil.mainCamera.nearClipPlane)).y;

            Vector3 beamPos = beam.transform.position;
            // Only the axis facing the entry edge is pinned, and x is checked before y. A
            // rightward direction puts the beam on the left camera edge, and a downward one puts
            // it on the top edge. If neither axis exceeds 0.5 in size, the beam keeps the spawn
            // position.
            if (direction.x > 0.5)
            {
                beamPos.x = leftCamPoint;
            }
            else if (direction.x < -0.5)
            {
                beamPos.x = rightCamPoint;
            }
            else if (direction.y < -0.5)
            {
                beamPos.y = topCamPoint;
            }
            else if (direction.y > 0.5)
            {
                beamPos.y = bottomCamPoint;
            }

            beam.transform.position = beamPos;

            Color col = sr.color;
            col.a = _previewBeamAlphaOverTime.Evaluate(timer);
            sr.color = col;

            yield return null;
        }

        beam.SetActive(false);
    }

    /// <summary>
    /// Makes a cumulative weighted pick. With probabilities 0.2, 0.5 and 0.3 and a roll of 0.6, the
    /// running sum first reaches the roll at 0.7, so the second entry is returned. If the
    /// probabilities add up to less than the roll, a default ObjectSpawn with a null obj is
    /// returned.
    /// </summary>
    public ObjectSpawn RandomObjectToSpawnWithProbability(ObjectSpawn[] objectsToSpawn)
    {
        ObjectSpawn spawn = new ObjectSpawn();
        float randDecision = UnityEngine.Random.value;

        float addedUpProbability = 0;
        for (int i = 0; i < objectsToSpawn.Length; i++)
        {
            addedUpProbability += objectsToSpawn[i].probability;

            if (randDecision <= addedUpProbability)
            {
                spawn = objectsToSpawn[i];
                break;
            }
        }

        return spawn;
    } 

    /// <summary>
    /// Sorts the list in place by the top of each bounds (center.y + extents.y), highest first, and
    /// returns the top of the first entry.
    /// </summary>
    public float FindHighestPointOfAllBuildings()
    {
        List<BoatStructure> buildings = GameUtil.BoatManager.GetBoatComponents<BoatStructure>();

        // Simple swap sort, the list is small.
        for (int i = 0; i < buildings.Count; i++)
        {
            for (int j = i; j < buildings.Count; j++)
            {
                if ((buildings[i].Bounds.center.y + buildings[i].Bounds.extents.y)
                    < (buildings[j].Bounds.center.y + buildings[j].Bounds.extents.y))
                {
                    BoatStructure temp = buildings[i];
                    buildings[i] = buildings[j];
                    buildings[j] = temp;
                }
            }
        }
        return buildings[0].Bounds.center.y + buildings[0].Bounds.extents.y;
    }

    /// <summary>
    /// Filters a copy of _allObjectSpawnPoints, iterating backwards so that RemoveAt does not skip
    /// entries. Left/Right points above the tallest building are dropped, as are Top/Bottom points
    /// outside the _bottomLeft to _topRight x span. With a previous point and _useSpawnDistances
    /// on, a point must also lie between the minimum and a maximum that is larger across zones.
    /// With the defaults 20 and 100, a point 50 units away passes only if it is in another zone.
    /// </summary>
    public List<Transform> GetReachableSpawnPoints(Transform previousSpawnPoint)
    {
        List<Transform> tempSpawnPoints = new List<Transform>(_allObjectSpawnPoints);

        // With a null previous point the predicate never matches and Find returns a default
        // SpawnZone. That value is only read when previousSpawnPoint is not null.
        var previousSpawnZone = _spawnZones.Find(p => previousSpawnPoint != null && p.spawnZone.transform == previousSpawnPoint.parent);
        for (int i = tempSpawnPoints.Count - 1; i >= 0; i--)
        {
            var spawnZone = _spawnZones.Find(p => p.spawnZone.transform == tempSpawnPoints[i].parent);

            bool isPointBlocked = false;
            if (spawnZone.spawnZone.name == "Left" || spawnZone.spawnZone.name == "Right")
            {
                isPointBlocked = tempSpawnPoints[i].position.y > _highestPointOfTallestBuilding;
            }
            else if (spawnZone.spawnZone.name == "Top" || spawnZone.spawnZone.name == "Bottom")
            {
                isPointBlocked = tempSpawnPoints[i].position.x > _topRight.position.x || tempSpawnPoints[i].position.x < _bottomLeft.position.x;
            }
                    
            bool isPointInSpawnRange = true;
            if (previousSpawnPoint != null && _useSpawnDistances)
            {
                float maxDistance = (spawnZone.spawnZone != previousSpawnZone.spawnZone) ? _maxDistanceBetweenSpawnsOfDifferentZones : _maxDistanceBetweenSpawns;
                float distance = Vector2.Distance(previousSpawnPoint.position, tempSpawnPoints[i].position);
                isPointInSpawnRange = (distance <= maxDistance && distance >= _minDistanceBetweenSpawns);
            }
                    
            if (isPointBlocked || !isPointInSpawnRange)
            {
                tempSpawnPoints.RemoveAt(i);
            }
        }
              
        return tempSpawnPoints;
    }
}
