/*
 * Runs a timed dust bunny hunt. Waves of pooled bunnies are placed on navigation surface points
 * far enough from the player. Wave 0 spawns on enable, and each later wave unlocks at an even
 * fraction of the event duration. The event can end in two ways. When time runs out, every tracked
 * bunny is told to disappear and the object deactivates a second later. When DustBunnyCaught
 * empties the list after the last wave has spawned, Update deactivates the object. OnDisable stops
 * coroutines and clears the spawned-object holder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DustBunnySpawner : BaseEventSpawner
{
    [System.Serializable]
    public class EventParameters : BaseEventParameters
    {
        public List<DustBunnyWave> spawnWaves = new List<DustBunnyWave>();
    }

    [System.Serializable]
    public class DustBunnyWave
    {
        public int nbDustbunnies;
        [HideInInspector]
        public bool _spawned;  // Ref assigned at spawn
        public float dustbunnyMoveSpeed = 1.5f;  // The speed that the dust bunny will display during its run away move
    }

    public ObjectPool _objectPool;
    public GameObject _dustBunny;
    public GameObject _fleeTarget;
    public GameObject _pointer;
    public float _timeToLeavePointerOn;
    public ContactFilter2D _filter;

    public EventParameters _params;

    [SerializeField]
    private List<DustBunny_V2> _dustBunnies = new List<DustBunny_V2>();
    private bool _disableSpawnerFlag;
    private bool _outOfTime;
    List<Vector2> _targetPositions = new List<Vector2>();
    DustBunny_V2 _dustBunnyV2;

    public override void OnEnable()
    {
        _dustBunnies.Clear();
        // The prefab's DustBunny_V2 is read only for _runAwayDistance, which filters the spawn
        // points.
        _dustBunnyV2 = _dustBunny.GetComponent<DustBunny_V2>();
        _disableSpawnerFlag = false;
        _outOfTime = false;
        // _spawned is serialized state, so the waves are reset here to keep one run's progress
        // from carrying into the next.
        foreach (DustBunnyWave wave in _params.spawnWaves) wave._spawned = false;
        base.OnEnable();
        SpawnDustbunnies(0);
        _startTime = GameUtil.GetCurrentTime(_params.timeMode);

    }

    private void FindTargetPositions()
    {
        _targetPositions = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface(false, false);
        // Only points farther from the player than a bunny's run-away distance are kept. With a
        // distance of 8, a point 5 units away is dropped.
        _targetPositions = _targetPositions.FindAll(p => Vector2.Distance(p, GameUtil.PlayerObject.transform.position) > _dustBunnyV2._runAwayDistance);
    }

    void SpawnDustbunnies(int wave)
    {
        FindTargetPositions();

        if (_params.spawnWaves.Count > 0)
        {
            // The wave is capped at the number of free points. The capped value is written back
            // into the wave, so it stays lowered for later runs.
            _params.spawnWaves[wave].nbDustbunnies = _targetPositions.Count < _params.spawnWaves[wave].nbDustbunnies ?
                _targetPositions.Count : _params.spawnWaves[wave].nbDustbunnies;

            for (int i = 0; i < _params.spawnWaves[wave].nbDustbunnies; ++i)
            {
                Vector2 spawnPoint = _targetPositions[Random.Range(0, _targetPositions.Count)];  // Picks a random target position for a bunny
                StartCoroutine(SpawnDustBunnyV2(spawnPoint, _params.spawnWaves[wave].dustbunnyMoveSpeed));
                // Removing the chosen point keeps two bunnies in one wave from sharing a position.
                _targetPositions.Remove(spawnPoint);
            }
            _params.spawnWaves[wave]._spawned = true;
        }
    }

    void Update()
    {
        if (!_outOfTime && GameUtil.GetCurrentTime(_params.timeMode) >= _startTime + _params.eventDuration)
        {
            _outOfTime = true;
            StartCoroutine(TimeUp());
        }
        else
        {
            _params.intensity = _params.intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_params.timeMode) - _startTime) / _params.eventDuration));

            if (_params.spawnWaves.Count > 1)
            {
                for (int i = 1; i < _params.spawnWaves.Count; i++)
                {
                    if (!_params.spawnWaves[i]._spawned)
                    {
                        // Wave i unlocks at i/Count of the duration. With 4 waves over 40 seconds,
                        // waves 1, 2 and 3 spawn at 10, 20 and 30 seconds.
                        float ratioToTimer = (float)i / (float)_params.spawnWaves.Count;
                        if (GameUtil.GetCurrentTime(_params.timeMode) >= _startTime + _params.eventDuration * ratioToTimer)
                        {
                            _params.spawnWaves[i]._spawned = true;
                            SpawnDustbunnies(i);
                        }
                    }
                }
            }
        }

        // This applies the flag raised by DustBunnyCaught, and deactivating the object runs
        // OnDisable.
        if (_disableSpawnerFlag && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    IEnumerator TimeUp()
    {
        foreach (DustBunny_V2 dustBunny in _dustBunnies)
        {
            // Each Disappear runs on the bunny's own MonoBehaviour, so the StopAllCoroutines call
            // in this spawner's OnDisable does not stop it.
            dustBunny.StartCoroutine(dustBunny.Disappear());
        }
        yield return new WaitForSeconds(1f);
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnDisable()
    {
        StopAllCoroutines();
        // Deactivating first hides the children at once, because Destroy only takes effect later
        // in the frame.
        foreach (Transform child in _spawnedObjectHolder.transform)
        {
            child.gameObject.SetActive(false);
        }
        foreach (Transform child in _spawnedObjectHolder.transform)
        {
            Destroy(child.gameObject);
        }
    }

    public void DustBunnyCaught(DustBunny_V2 collectible)
    {
        if (_dustBunnies.Contains(collectible))
        {
            _dustBunnies.Remove(collectible);
        }
        // The event counts as cleared only when no tracked bunny is left and the last wave has
        // spawned. Catching every bunny of an early wave does not end it.
        if (_dustBunnies.Count == 0 &&_params.spawnWaves[_params.spawnWaves.Count - 1]._spawned)
        {
            _disableSpawnerFlag = true;
        }
    }

    IEnumerator SpawnDustBunnyV2(Vector2 position, float moveSpeed)
    {
        GameObject dustBunnyAsGameObject = _objectPool.GetPooledObject();
        // The bunny is positioned before activation, so it is already at its spawn point when it
        // becomes active.
        dustBunnyAsGameObject.transform.position = position;
        dustBunnyAsGameObject.SetActive(true);
        DustBunny_V2 dustBunny = dustBunnyAsGameObject.GetComponent<DustBunny_V2>();
        dustBunny._dustBunnySpawner = this;
        dustBunny._moveSpeed = moveSpeed;
        // Evade speed is 83% of move speed, so the default 1.5 gives 1.245.
        dustBunny._evadeSpeed = .83f * moveSpeed;
        _dustBunnies.Add(dustBunny);
        yield return null;
    }
}
