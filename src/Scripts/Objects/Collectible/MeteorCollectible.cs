/*
 * Flies one meteor along a quadratic curve from the start and end points set by MeteorSpawner,
 * speeding up as it goes, then lands and stays collectible for a limited time. While falling it
 * sets the spawner's mist goal colour from its own cycling colour, and on landing it fires the
 * hit-ground events and sets the spawner's camera angle. After landing, a countdown from 1 to 0
 * fades its trail and ground particles and picks which reward tier the CollectibleRewardSpawner
 * grants. Whether collected or timed out, the meteor removes itself from the spawner's
 * _meteorsSpawned list three seconds later and is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MeteorCollectible : MonoBehaviour
{
    [Tooltip("Width of curve (0 = no curve)")]
    public float _curveWidth = 0f;

    public CollectibleRewardSpawner _rewardSpawner;
    public GameObject _collectHitBox;

    private MeteorSpawner _meteorSpawner;
    private Vector2 _startPoint;
    private Vector2 _curvePoint;
    private Vector2 _endPoint;
    private float _count;
    private float _speed;
    private Vector3 _initialScale;
    private Rigidbody2D _rb;
    /// <summary>
    /// Starts true; SpawnMeteor waits for it to turn false before enabling the collect hit box.
    /// </summary>
    private bool _isFalling = true;
    private bool _collected;
    public UnityEvent _OnHitGround;
    public UnityEvent _OnCollect;
    public UnityEvent _onMeteorDestroyed;
    public UnityEvent _stopLootLoop;
    public UnityEvent _onSpawn;

    public Gradient _colorCycle;
    public float _colorCycleSpeed;
    public SpriteRenderer _coloredSection;

    public TrailRenderer _meteorTrail;
    public float _trailFadeTime;
    public float _mistGIDarkenFactor;

    public ParticleSystem _onGroundParticles;
    public ParticleSystem _onGroundCenterParticles;
    public float _rewardDisappearTime;

    private ParticleSystem.EmissionModule _onGroundParticlesEmission;
    private ParticleSystem.MainModule _onGroundCenterParticlesMain;
    private ParticleSystem.MinMaxCurve _onGroundCenterParticlesStartSizeMinMax;

    private float _onGroundParticlesInitialEmissionRate;
    private float _onGroundCenterParticlesInitialSize;

    /// <summary>
    /// Both timers count down from 1 to 0 after landing: this one over _trailFadeTime, the next
    /// over _rewardDisappearTime.
    /// </summary>
    private float _vfxFadeTimer = 1f;
    private float _CollectibleDisappearTimer = 1f;

    private RaycastHit2D[] _hit = new RaycastHit2D[1];

    private float _colorTimer;
    private bool _hitGround;
    private float _meteorTrailStartingWidth;

    /// <summary>
    /// True only between landing and timing out; triggers are ignored at any other time.
    /// </summary>
    private bool _collectable;
    private bool _timedOut;

    public float Speed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    public MeteorSpawner MeteorSpawner
    {
        get { return _meteorSpawner; }
        set { _meteorSpawner = value; }
    }

    public Vector2 StartPoint
    {
        get { return _startPoint; }
        set { _startPoint = value; }
    }

    public Vector2 EndPoint
    {
        get { return _endPoint; }
        set { _endPoint = value; }
    }

    public bool IsFalling
    {
        get { return _isFalling; }
        set { _isFalling = value; }
    }


    [System.Serializable]
    public struct CometGlimPickupTime
    {
        [Tooltip("If fadeout time is superior to this time, will spawn these comet/glim quantities on pickup")]
        public float minPickupTime;
        public float maxPickupTime;
        public int cometRockQuantity;
        public int glimValue;
    }

    /// <summary>
    /// Reward tiers matched against the remaining pickup window; their times are in seconds and get
    /// normalised by _rewardDisappearTime.
    /// </summary>
    public List<CometGlimPickupTime> _cometGlimPickupTimes = new List<CometGlimPickupTime>();

    // Start is called before the first frame update
    public void Start()
    {
        _count = 0;
        _rb = GetComponent<Rigidbody2D>();
        _initialScale = transform.localScale;
        _meteorTrailStartingWidth = _meteorTrail.widthMultiplier;

        // EmissionModule and MainModule are handles onto the particle systems, so assigning
        // through these cached copies changes the systems themselves.
        _onGroundParticlesEmission = _onGroundParticles.emission;
        _onGroundParticlesInitialEmissionRate = _onGroundParticlesEmission.rateOverTime.constant;

        _onGroundCenterParticlesMain = _onGroundCenterParticles.main;
        // Starting values are read from the constant fields and scaled down after landing.
        _onGroundCenterParticlesInitialSize = _onGroundCenterParticlesMain.startSize.constant;
        _onGroundCenterParticlesStartSizeMinMax = new ParticleSystem.MinMaxCurve();

        _onSpawn.Invoke();
    }

    // Update is called once per frame
    private void Update()
    {
        // Recomputed every frame, so a change to _curveWidth applies mid-flight; the control point
        // sits _curveWidth to the left of the midpoint.
        _curvePoint = _startPoint + (_endPoint - _startPoint) / 2 + Vector2.left * _curveWidth; //create a middle curve point wherever you want

        if (_count < 1f)
        {
            _isFalling = true;
            // Speed rises by 0.1 each frame, so the meteor accelerates; for example, speed 2
            // becomes 2.1 on the first frame and progress grows by deltaTime * 0.42.
            _speed += 0.1f;
            _count += 1 * Time.deltaTime * (_speed / 5);
            Vector3 A = Vector3.Lerp(_startPoint, _curvePoint, _count);          //blends the transform between the points as percentage "x"
            Vector3 B = Vector3.Lerp(_curvePoint, _endPoint, _count);
            transform.position = Vector3.Lerp(A, B, _count);         //blends the transform between the positions calculated above for A and B, blended by "x"
        }
        else if (_isFalling)
        {
            _collectable = true;
            _isFalling = false;
            _OnHitGround.Invoke();
            _meteorSpawner._onMeteorHitGround.Invoke();
            // A random value in this range is written into the spawner's camera angle component on
            // every landing.
            _meteorSpawner._cameraAngleChange._angleChange = UnityEngine.Random.Range(1.1f, 2.3f);
            _hitGround = true;
        }

        if (_hitGround)
        {
            //meteor VFX
            _vfxFadeTimer = Mathf.Clamp01(_vfxFadeTimer - Time.deltaTime / _trailFadeTime);
            _meteorTrail.widthMultiplier = _meteorTrailStartingWidth * _vfxFadeTimer;

            //comet-rock and glim VFX and item spawned on player pickup
            _CollectibleDisappearTimer = Mathf.Clamp01(_CollectibleDisappearTimer - Time.deltaTime / _rewardDisappearTime);
            // Emission rate and particle size shrink in proportion to the remaining fraction.
            _onGroundParticlesEmission.rateOverTime = _onGroundParticlesInitialEmissionRate * _CollectibleDisappearTimer;

            _onGroundCenterParticlesStartSizeMinMax.constant = _onGroundCenterParticlesInitialSize * _CollectibleDisappearTimer;
            _onGroundCenterParticlesMain.startSize = _onGroundCenterParticlesStartSizeMinMax;

            for (int i = 0; i < _cometGlimPickupTimes.Count; ++i)
            {
                // Example: with _rewardDisappearTime 10, a tier of 5 to 10 s becomes 0.5 to 1, so
                // it applies during the first 5 s after landing; where windows overlap, the later
                // entry wins.
                float minPickupTimeNormalized = _cometGlimPickupTimes[i].minPickupTime / _rewardDisappearTime;
                float maxPickupTimeNormalized = _cometGlimPickupTimes[i].maxPickupTime / _rewardDisappearTime;
                if (_CollectibleDisappearTimer >= minPickupTimeNormalized && _CollectibleDisappearTimer <= maxPickupTimeNormalized)
                {
                    _rewardSpawner._glimCollect.nbOfGlimPerParticle = _cometGlimPickupTimes[i].glimValue;
                    _rewardSpawner._resourceSpawn.nbItemsToSpawn = _cometGlimPickupTimes[i].cometRockQuantity;
                }
            }


            // _timedOut stops the coroutine from starting more than once.
            if (_CollectibleDisappearTimer <= 0 && !_timedOut)
            {
                _timedOut = true;
                _collectable = false;
                StartCoroutine(TimedOut());
            }
        }

        _coloredSection.color = _colorCycle.Evaluate(_colorTimer);
        // Repeat wraps the gradient position back into 0..1, so the colour keeps cycling.
        _colorTimer = Mathf.Repeat(_colorTimer + Time.deltaTime * _colorCycleSpeed, 1);

        if (_isFalling)
        {
            // Alpha is forced to 1; with several meteors falling, whichever one updates last sets
            // that frame's goal colour.
            _meteorSpawner._vfxMistGoalColor = new Color(_coloredSection.color.r * _mistGIDarkenFactor, _coloredSection.color.g * _mistGIDarkenFactor, _coloredSection.color.b * _mistGIDarkenFactor, 1);
        }
    }

    private IEnumerator TimedOut()
    {
        _stopLootLoop.Invoke();
        yield return new WaitForSeconds(3f);
        // Removal lets MeteorSpawner's EndEvent see when every meteor has finished.
        _meteorSpawner._meteorsSpawned.Remove(this);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Invoked here too, so the loot loop also stops when the spawner tears the meteor down.
        _stopLootLoop.Invoke();
        _onMeteorDestroyed.Invoke();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Collect only once, and only while landed and not timed out.
        if (!_collected && _collectable)
        {
            Character touchingCharacter = collision.transform.root.GetComponentInChildren<Character>();

            // Same contact rule as MovingObjectCollectible: a Player-tagged Character under the
            // collider's root, or any collider on the PLAYER_COLLECT layer.
            if (touchingCharacter != null && touchingCharacter.gameObject.tag == "Player" || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
            {
                _collected = true;
                StartCoroutine(Collect(collision.transform));
            }
        }
    }

    public IEnumerator Collect(Transform playerPos)
    {
        _rewardSpawner.SpawnReward(playerPos);
        _OnCollect.Invoke();
        // The meteor stays in the spawner's list for these three seconds, so EndEvent keeps
        // waiting meanwhile.
        yield return new WaitForSeconds(3f);
        _meteorSpawner._meteorsSpawned.Remove(this);
        Destroy(gameObject);
    }

    private void OnDrawGizmos()
    {
        // Editor markers for the start, control and end points.
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_startPoint, 1);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(_curvePoint, 1);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_endPoint, 1);
    }
}
