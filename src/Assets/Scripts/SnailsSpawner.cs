/*
 * Runs a snail-catching minigame around a boat. OnEnable centres the spawner on the boat, the jump
 * coroutines move the snail pot along curved arcs out of and back into the water, and
 * StartMinigame scatters snails from the pot to points on the surfaces. Each snail calls
 * SnailPutBackInPot when it reaches the pot, which pays a reward and raises _onAllSnailsCaught
 * once the count reaches the spawn total. A looping coroutine turns free normal snails special at
 * random. StartMinigame must fill _pointsOnSurface before any SpawnSnail runs, since each spawn
 * reads it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;

public class SnailsSpawner : BaseEventSpawner
{
    public GameObject _snail;
    public WorldAgendaTarget _snailTarget;
    public GameObject _snailPot;
    public CollectibleRewardSpawner _rewardSpawner;
    public ParticleSystem _collectParticles;
    public EventParameters _params;

    /// <summary>
    /// Minimum distance in world units between the pot and a snail's landing point or wander
    /// target; SpawnSnail also keeps the target this far from the snail.
    /// </summary>
    float _distanceBetweenElements = 12f;

    List<Vector2> _targetPositions;
    Vector2 _centerBoatPos;
    /// <summary>
    /// Z captured in OnEnable and forced onto the pot during both jumps, so the arcs only move it
    /// in x and y.
    /// </summary>
    float _initialZ;

    /// <summary>
    /// Catches in the current round; StartMinigame resets it and CheckNumberOfSnailsCaught compares
    /// it with _params.nbSnailsToSpawn to end the round.
    /// </summary>
    int _nbSnailsPutBackInPot = 0;
    bool _allSnailsCaught;

    List<Vector2> _pointsOnSurface;
    /// <summary>
    /// Snapshot of the spawned snails that SpecialSnailSpawner picks from; StartMinigame fills it
    /// and every catch refreshes it.
    /// </summary>
    List<SnailCollectible> _snails = new List<SnailCollectible>();

    public float _waterJumpAnimSpeed;
    public Transform _jump1, _jump2, _jump3, _jump4, _jump5;
    public AnimationCurve _jumpAnimCurve;
    public AnimationCurve _jumpInAnimCurve;

    public UnityEvent _onHitBoatSurface;
    public float _jumpSplashAnimPoint;
    public float _jumpInSplashAnimPoint;
    public UnityEvent _splashEvent;
    public UnityEvent _onAllSnailsCaught;
    public UnityEvent _onSnailCaught;

    public Transform _splashObj;
    public Transform _jumpOutSplashPos;
    public Transform _jumpInSplashPos;

    private void Update()
    {
    }

    /// <summary>
    /// Acts as the drop-off zone: a Player or Cat carrying a snail that enters releases it, and the
    /// snail flies into the pot, ending in SnailPutBackInPot.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        var character = collision.transform.GetComponentInParent<Character>();

        if (character != null)
        {
            if (character.gameObject.tag == "Player" || character.gameObject.tag == "Cat")
            {
                EverlightStats everlight = character.GetComponent<EverlightStats>();

                if (everlight._carriedObject != null)
                {
                    SnailCollectible collectible = everlight._carriedObject.GetComponent<SnailCollectible>();
                    if (collectible != null)
                    {
                        // Both links are cleared before the flight so the carrier can grab another
                        // snail and the snail stops trailing the carrier in its Update.
                        everlight._carriedObject = null;
                        collectible._attachedTo = null;
                        collectible.StartCoroutine(collectible.GoHomeAnimation(_snailPot.transform));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the jump, spawn and special-snail coroutines and destroys everything spawned under the
    /// holder, so the next round starts empty.
    /// </summary>
    public void OnDisable()
    {
        StopAllCoroutines();

        foreach (Transform child in _spawnedObjectHolder.transform)
        {
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // x is the midpoint of the two corners and y sits 1.95 above the bottom corner; with
        // corners at x 0 and 20 the centre is x 10. The jump out ends here because _jump3 is moved
        // onto it.
        _centerBoatPos = new Vector2(_topRight.transform.position.x - (_topRight.transform.position.x - _bottomLeft.transform.position.x) / 2,
                               _bottomLeft.transform.position.y + 0.75f + 1.2f);

        _jump3.position = _centerBoatPos;

        Vector3 startPos = new Vector3(_centerBoatPos.x, transform.position.y, transform.position.z);
        transform.position = startPos;

        _initialZ = transform.position.z;
    }

    public void StartWaterJumpOutAnimation()
    {
        StartCoroutine(WaterJumpOutAnimation());
    }

    /// <summary>
    /// Moves the pot along a quadratic Bezier from _jump1 through control point _jump2 to _jump3,
    /// with _jumpAnimCurve shaping the pace, then fires _onHitBoatSurface.
    /// </summary>
    public IEnumerator WaterJumpOutAnimation()
    {
        _splashObj.position = _jumpOutSplashPos.position;

        bool jumpOutSplashed = false;
        float t = 0;

        // t is clamped to 1, so it reaches 1 exactly and the loop ends on the frame the pot lands
        // at _jump3.
        while (!Mathf.Approximately(t, 1))
        {
            // The splash fires once, on the first frame t passes _jumpSplashAnimPoint; a value of
            // 1 or more never fires it.
            if (!jumpOutSplashed && t > _jumpSplashAnimPoint)
            {
                jumpOutSplashed = true;
                _splashEvent.Invoke();
            }

            t = Mathf.Clamp01(t + Time.deltaTime * _waterJumpAnimSpeed);
            Vector3 pos = Vector3.Lerp(Vector3.Lerp(_jump1.position, _jump2.position, _jumpAnimCurve.Evaluate(t)),
                                       Vector3.Lerp(_jump2.position, _jump3.position, _jumpAnimCurve.Evaluate(t)), _jumpAnimCurve.Evaluate(t));

            pos.z = _initialZ;
            _snailPot.transform.position = pos;

            yield return null;
        }

        _onHitBoatSurface.Invoke();
    }

    public void StartWaterJumpInAnimation()
    {
        StartCoroutine(WaterJumpInAnimation());
    }

    /// <summary>
    /// Mirror of the jump out: the pot goes from the boat at _jump3 via _jump4 to _jump5 with its
    /// own curve and splash point, and raises no event at the end.
    /// </summary>
    public IEnumerator WaterJumpInAnimation()
    {
        _splashObj.position = _jumpInSplashPos.position;

        bool jumpOutSplashed = false;
        float t = 0;

        while (!Mathf.Approximately(t, 1))
        {
            if (!jumpOutSplashed && t > _jumpInSplashAnimPoint)
            {
                jumpOutSplashed = true;
                _splashEvent.Invoke();
            }

            t = Mathf.Clamp01(t + Time.deltaTime * _waterJumpAnimSpeed);
            Vector3 pos = Vector3.Lerp(Vector3.Lerp(_jump3.position, _jump4.position, _jumpInAnimCurve.Evaluate(t)),
                                       Vector3.Lerp(_jump4.position, _jump5.position, _jumpInAnimCurve.Evaluate(t)), _jumpInAnimCurve.Evaluate(t));

            pos.z = _initialZ;
            _snailPot.transform.position = pos;

            yield return null;
        }
    }

    /// <summary>
    /// Starts a round: resets the counters, samples surface points, sends each snail to its own
    /// point far from the pot, then begins the special-snail rolls.
    /// </summary>
    public void StartMinigame()
    {
        _allSnailsCaught = false;
        _nbSnailsPutBackInPot = 0;

        _startTime = GameUtil.GetCurrentTime(_params.timeMode);

        _pointsOnSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface(true, false);
        _targetPositions = new List<Vector2>(_pointsOnSurface);

        _targetPositions = _targetPositions.FindAll(p => Vector2.Distance(p, _snailPot.transform.position) > _distanceBetweenElements);

        // Caps the spawn count at the number of eligible points and writes it back into _params,
        // so the end-of-round check uses the capped value; 5 requested with 3 points gives 3.
        _params.nbSnailsToSpawn = _targetPositions.Count < _params.nbSnailsToSpawn ? _targetPositions.Count : _params.nbSnailsToSpawn;

        for (int i = 0; i < _params.nbSnailsToSpawn; i++)
        {
            Vector2 targetPosition = _targetPositions[Random.Range(0, _targetPositions.Count)];

            StartCoroutine(SpawnSnail(targetPosition));

            // Removing the used point gives each snail a different landing point.
            _targetPositions.Remove(targetPosition);
        }

        // StartCoroutine runs SpawnSnail up to its first yield at once, so all snails are already
        // instantiated and active under the holder here.
        _snails = _spawnedObjectHolder.GetComponentsInChildren<SnailCollectible>().ToList();

        StartCoroutine(SpecialSnailSpawner());
    }

    /// <summary>
    /// Called by a snail when its flight home ends; pays the special or normal reward by the type
    /// the snail had when delivered.
    /// </summary>
    public void SnailPutBackInPot(SnailType snailType)
    {
        // The delivered snail stays a child for three more seconds but has _collectible false, so
        // SpecialSnailSpawner skips it.
        _snails = _spawnedObjectHolder.GetComponentsInChildren<SnailCollectible>().ToList();

        _nbSnailsPutBackInPot++;
        _onSnailCaught.Invoke();

        if (snailType == SnailType.SPECIAL)
        {
            CheckNumberOfSnailsCaught(_params.nbGlimsToGivePerSpecialSnail, _params.nbResourceToGivePerSpecialSnail);
        }
        else
        {
            CheckNumberOfSnailsCaught(_params.nbGlimsToGivePerSnail, _params.nbResourceToGivePerSnail);
        }
    }

    /// <summary>
    /// Also pays the reward: loads the amounts into the reward spawner, clears its collected flags
    /// and spawns at the player, then ends the round once the count is reached.
    /// </summary>
    public void CheckNumberOfSnailsCaught(int glimReward, int resourceReward)
    {
        _rewardSpawner._glimCollect.nbOfGlimPerParticle = glimReward;
        _rewardSpawner._resourceSpawn.nbItemsToSpawn = resourceReward;

        _rewardSpawner.GlimCollected = false;
        _rewardSpawner.resourceCollected = false;

        _rewardSpawner.SpawnReward(GameUtil.PlayerObject.transform);

        if (_nbSnailsPutBackInPot >= _params.nbSnailsToSpawn)
        {
            _allSnailsCaught = true;

            _onAllSnailsCaught.Invoke();
        }
    }

    /// <summary>
    /// Flies a new snail from the pot to its landing point, waits for that flight to finish, then
    /// gives it a wander target and marks it ready to be picked up.
    /// </summary>
    private IEnumerator SpawnSnail(Vector2 targetPosition)
    {
        GameObject snailInstance = Instantiate(_snail, _snailPot.transform.position, Quaternion.identity, _spawnedObjectHolder.transform);
        SnailCollectible collectible = snailInstance.GetComponent<SnailCollectible>();
        collectible.SetSnailSpeed(Random.Range(_params.minSnailSpeed, _params.maxSnailSpeed), true);

        snailInstance.SetActive(true);

        collectible.StartPoint = _snailPot.transform.position;
        collectible.EndPoint = new Vector2(targetPosition.x, targetPosition.y + 1f);
        collectible.SnailIntroExplosion = true;
        collectible._parentSpawner = this;
        // IsMovingAfterExplosion starts true, and MoveSnail clears it after about one second of
        // flight.
        yield return new WaitUntil(() => !collectible.IsMovingAfterExplosion);
        collectible.SnailIntroExplosion = false;

        // Target position chosen away from the pot and from this snail
        List<Vector2> pointsOnSurface = new List<Vector2>(_pointsOnSurface);
        pointsOnSurface = pointsOnSurface.FindAll(p => Vector2.Distance(p, _snailPot.transform.position) > _distanceBetweenElements &&
                                                       Vector2.Distance(p, snailInstance.transform.position) > _distanceBetweenElements);

        Vector2 targetPos = pointsOnSurface[Random.Range(0, pointsOnSurface.Count)];
        GameObject target = Instantiate(_snailTarget.gameObject, targetPos, Quaternion.identity, _spawnedObjectHolder.transform);
        target.SetActive(true);

        // Until this is set the snail's own trigger ignores players, so it cannot be grabbed
        // mid-flight.
        collectible._initialized = true;
    }

    /// <summary>
    /// Once per second, with chance probabilityOfSpecialSnail, turns one random normal, uncarried,
    /// collectible snail special; it loops until the spawner's coroutines are stopped.
    /// </summary>
    private IEnumerator SpecialSnailSpawner()
    {
        while (true)
        {
            float rand = Random.value;

            if (rand <= _params.probabilityOfSpecialSnail)
            {
                List<SnailCollectible> snailsNotCollected = _snails.FindAll(p => p._snailType != SnailType.SPECIAL &&
                                                                                 p._attachedTo == null &&
                                                                                 p._collectible);
                if (snailsNotCollected.Count > 0)
                {
                    SnailCollectible snail = snailsNotCollected[Random.Range(0, snailsNotCollected.Count)];
                    // Duration and speed are set before TransformToSpecialSnail, which applies
                    // SpecialSnailSpeed; the snail's Update counts _timeStaySpecial down.
                    snail._timeWentSpecial = Time.time;
                    snail._timeStaySpecial = Random.Range(_params.minTimeStaySpecial, _params.maxTimeStaySpecial);
                    snail._snailType = SnailType.SPECIAL;
                    snail.SpecialSnailSpeed = Random.Range(_params.minSpecialSnailSpeed, _params.maxSpecialSnailSpeed);
                    snail.TransformToSpecialSnail();
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    public void SetZPosition(float z)
    {
        Vector3 pos = transform.position;
        pos.z = z;
        transform.position = pos;
    }

    /// <summary>
    /// Draws both pot jump arcs as 50 small cubes each, spaced evenly in the raw Bezier parameter
    /// without the animation curves; the last sample is at 49/50, just short of the end point.
    /// </summary>
    public void OnDrawGizmos()
    {
        int division = 50;

        for (int i = 0; i < division; i++)
        {
            Vector2 point = Vector2.Lerp(Vector2.Lerp(_jump1.position, _jump2.position, i / (float)division),
                                                                      Vector2.Lerp(_jump2.position, _jump3.position, i / (float)division), i / (float)division);

            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(point, Vector3.one * 0.1f);
        }

        for (int i = 0; i < division; i++)
        {
            Vector2 point = Vector2.Lerp(Vector2.Lerp(_jump3.position, _jump4.position, i / (float)division),
                                                      Vector2.Lerp(_jump4.position, _jump5.position, i / (float)division), i / (float)division);
            
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(point, Vector3.one * 0.1f);
        }
    }
    
    [System.Serializable]
    public class EventParameters : BaseEventParameters
    {
        [Space(10)] 
        public int nbSnailsToSpawn = 5;
        
        /// <summary>
        /// Rolled once per second, so 0.05 means about one special attempt every 20 seconds while
        /// eligible snails exist.
        /// </summary>
        public float probabilityOfSpecialSnail = 0.05f;

        [Space(10)]
        public int nbGlimsToGivePerSnail = 2;
        public float nbGlimsToGivePerSnailEnd = 4;

        public int nbGlimsToGivePerSpecialSnail = 8;

        [Space(10)]
        public int nbResourceToGivePerSnail = 1;
        public float nbResourceToGivePerSnailEnd = 0.5f;

        public int nbResourceToGivePerSpecialSnail = 3;

        [Space(10)]
        public float minSnailSpeed = 1f;
        public float maxSnailSpeed = 2.5f;

        public float minSpecialSnailSpeed = 3f;
        public float maxSpecialSnailSpeed = 4f;

        [Space(10)]
        public float minTimeStaySpecial = 2f;
        public float maxTimeStaySpecial = 10f;
    }
}
