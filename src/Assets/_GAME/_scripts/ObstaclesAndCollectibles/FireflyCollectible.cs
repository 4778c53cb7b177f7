/*
 * Drives one collectible creature that drifts left past the boat in one of three movement styles
 * and is collected when the player touches it. It never updates itself: FireflyEventController
 * calls DoFixedUpdate and DoUpdate for every listed instance. The creature reports to the
 * controller's FireflyDestroyed when it drifts past the controller's cutoff X, when its lifetime
 * runs out, or when collection finishes. OnEnable resets per-spawn state so pooled instances can
 * be reused. Collect shrinks or fades the creature, spawns the reward halfway through, then
 * destroys the object or restores it and returns it to the pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class FireflyCollectible : MonoBehaviour {
    /// <summary>
    /// Chooses which branch of DoFixedUpdate moves the creature: steady jittery pushes, periodic
    /// pulse strokes, or hops timed to the animation frame.
    /// </summary>
    public enum FireflyMovementType{
        Insect,
        Jellyfish,
        Rabbit
    }
    public FireflyMovementType _moveType;

    public float _speedMult;
    public float _yMovement;
    public float sineAmp = 40;
    public float _lifetime = 300;//Mostly just there as a failsafe in case a firefly gets stuck.
    /// <summary>
    /// Animation frame from which one rabbit hop force is applied per loop; landPoint is the frame
    /// from which heavy drag stops the hop.
    /// </summary>
    public int jumpPoint = 6;
    public int _pointValue;
    /// <summary>
    /// Multipliers on the insect's forces during a crazy burst; an X value of 1 also serves as the
    /// marker that no burst is active.
    /// </summary>
    private int _crazyMultiplierX = 1;
    private int _crazyMultiplierY = 1;
    /// <summary>
    /// Fixed seconds between jellyfish strokes; zero means a random gap of 1 to 2 seconds is picked
    /// after each stroke.
    /// </summary>
    public float _enteredMovementCooldown;
    public Transform boatTransform;
    public tk2dSpriteAnimator _tk2dAnimator;
    public SpriteRenderer[] lightSources;
    public SpriteRenderer jellyfishGlimGlow;
    public Transform[] tentacleTrails;
    private Vector3[] tentacleInitialPositions;
    [HideInInspector]
    public FireflyEventController _fireflyEventController;
    public int landPoint;
    public SpriteRenderer rabbitGlimGlow;
    public float _rabbitClipFps;
    public SpriteRenderer _insectRenderer;
    public SpriteRenderer _insectLineRenderer;
    public string _playThisSoundOnCollide;
    public string _playThisSoundOnPop;
    public ParticleSystem particles;
    public ParticleSystem deathParticles;

    int _movementCount;
    private WaitForSeconds _fireFlyMoveDelay;
    private SpriteRenderer sr;
    /// <summary>
    /// Two styles share this field: for jellyfish it counts down seconds to the next stroke, and
    /// for rabbits it latches at 1 after a hop until the frame drops below jumpPoint.
    /// </summary>
    private float _movementCooldown;

    /// <summary>
    /// Picked at random from a selector array in OnEnable; values below 1 disable the collider and
    /// dim the sprite, and it scales the wobble.
    /// </summary>
    private float _depth;

    protected Rigidbody2D _rb;
    protected Vector3 _initialScale;

    protected tk2dSpriteAnimator _animator;
    public AnimationCurve shrinkCurve;
    public Transform glim;
    public CollectibleRewardSpawner _collectibleRewardSpawner;
    public UnityEvent _collectEvent;

    private bool _isCrazyFirefly;
    public bool IsCrazyFirefly {
        get {
            return _isCrazyFirefly;
        }

        set {
            _isCrazyFirefly = value;
        }
    }

    /// <summary>
    /// Squash-and-stretch wobble: _sinePeriod is the time since the last jellyfish stroke, and
    /// _sineIntensity eases toward _sineIntensityGoal while both decay to zero.
    /// </summary>
    private float _sineAmplitude;
    private float _sineIntensity;
    private float _sineIntensityGoal;
    private float _randomSineOffset;
    private float _sinePeriod;
    /// <summary>
    /// Flash level set to 1 by a jellyfish stroke or rabbit hop and drained by fixedDeltaTime, so
    /// the glow fades over one second.
    /// </summary>
    private float _lightBrightness;
    private Transform _gfxTransform;
    private Vector3 _initialGfxScale;
    /// <summary>
    /// Set on the first qualifying trigger contact so collection starts only once; cleared again
    /// only when a pooled object is restored.
    /// </summary>
    private bool _collected;
    /// <summary>
    /// Time.time stamps for insect crazy bursts; a stamp of zero means no burst has happened yet.
    /// </summary>
    private float _timeWentCrazy;
    private float _timeStoppedCrazy;
    private float _timeToStayCrazy;
    private float _crazyCooldown;
    private GameObject _pointer;
    /// <summary>
    /// When true, removal destroys the GameObject instead of returning it to the controller's
    /// object pool.
    /// </summary>
    private bool _isPrefabOveridden;
    /// <summary>
    /// Copy of the inspector lifetime taken in Awake, so each OnEnable restarts the countdown from
    /// the full value.
    /// </summary>
    private float _initialLifetime;
    public GameObject Pointer {
        get {
            return _pointer;
        }

        set {
            _pointer = value;
        }
    }

    public bool IsPrefabOveridden {
        get {
            return _isPrefabOveridden;
        }

        set {
            _isPrefabOveridden = value;
        }
    }

    /// <summary>
    /// Start runs only once per object, so OnEnable repeats these assignments for later reuse from
    /// the pool.
    /// </summary>
    protected virtual void Start() {
        _rb = GetComponent<Rigidbody2D>();
        _initialScale = transform.localScale;
    }

    void Awake() {
        _animator = _tk2dAnimator;
        _initialLifetime = _lifetime;
    }

    /// <summary>
    /// Runs on every activation, including reuse from the pool; it re-caches components and
    /// randomizes phases so copies spawned together do not move in step.
    /// </summary>
    void OnEnable() {
        _lifetime = _initialLifetime;
        // With the default sineAmp of 40, the wobble amplitude is 2 scale units before intensity
        // and depth are applied.
        _sineAmplitude = sineAmp * 0.05f;
        _fireFlyMoveDelay = new WaitForSeconds(0.2f);
        float[] selector = new float[]{1f};
        _rb = GetComponent<Rigidbody2D>();
        // Expects the graphic to be the first child and to carry a SpriteRenderer.
        _gfxTransform = transform.GetChild(0);
        sr = _gfxTransform.GetComponent<SpriteRenderer>();
        _depth = selector[UnityEngine.Random.Range(0, selector.Length)];
        _initialGfxScale = _gfxTransform.localScale * _depth;
        _initialScale = transform.localScale;
        _randomSineOffset = UnityEngine.Random.Range(0, 360);
        
        if (_depth < 1f) {//Turn collider off.
            Collider2D _boxCollier = GetComponent<Collider2D>();

            if (_boxCollier != null) {
                _boxCollier.enabled = false;
            }
        }

        if (_depth < 1f) {//Dim sprite.
            sr.color = new Color(sr.color.r * 0.8f, sr.color.g * 0.8f, sr.color.g * 0.8f, 0.5f);
            _gfxTransform.localPosition = new Vector3(_gfxTransform.localPosition.x,
                _gfxTransform.localPosition.y, 2);
        }

        // Stores the tentacles' rest positions so DoUpdate offsets from them each frame instead of
        // adding to the previous offset.
        if (_moveType == FireflyMovementType.Jellyfish && tentacleTrails.Length > 0) {
            tentacleInitialPositions = new Vector3[tentacleTrails.Length];

            for (int i = 0; i < tentacleTrails.Length; i ++) {
                tentacleInitialPositions[i] = tentacleTrails[i].localPosition;
            }
        }
        
        if (_tk2dAnimator != null && _moveType == FireflyMovementType.Rabbit) {
            // A random start frame and frame rate desynchronise rabbits, but DoFixedUpdate later
            // overwrites ClipFps with _rabbitClipFps.
            _tk2dAnimator.PlayFrom(UnityEngine.Random.Range(0, 100));
            _tk2dAnimator.ClipFps = UnityEngine.Random.Range(32, 35);
        }

        tk2dSpriteAnimator _glimAnimator = glim.GetComponent<tk2dSpriteAnimator>();
        // Starts the glim animation on a random frame within the length of clip id 3.
        _glimAnimator.PlayFromFrame(Random.Range(0, _glimAnimator.GetClipById(3).frames.Length));
    }

    /// <summary>
    /// Called from the controller's FixedUpdate. It applies the forces for the current style, then
    /// runs the shared steps: lift near the boat, removal past the cutoff, and hiding the pointer.
    /// </summary>
    public void DoFixedUpdate() {
        _lightBrightness = Mathf.Max(_lightBrightness - Time.fixedDeltaTime, 0f);

        if (_moveType == FireflyMovementType.Jellyfish) {
            _movementCooldown = Mathf.Max(_movementCooldown - Time.fixedDeltaTime, 0f);

            // When the countdown reaches zero, a stroke coroutine starts and the countdown is
            // rearmed, so strokes repeat every _enteredMovementCooldown seconds, or every 1 to 2
            // seconds when that is zero.
            if (_movementCooldown <= 0f) {
                StartCoroutine(MoveFireflyJelly());

                if (_enteredMovementCooldown == 0) {
                    _movementCooldown = UnityEngine.Random.Range(1f, 2f);
                } else {
                    _movementCooldown = _enteredMovementCooldown;
                }
            }

            // A constant leftward push keeps jellyfish drifting between strokes.
            _rb.AddForce(new Vector2(-3f, 0.0f));

            foreach (SpriteRenderer _light in lightSources) {
                // The alpha runs from 0.5 to 0.65 as _lightBrightness goes from 0 to 1.
                _light.color = new Color(_light.color.r, _light.color.g, _light.color.b, 0.5f + (_lightBrightness * 0.15f) );
            }

            jellyfishGlimGlow.color = new Color(jellyfishGlimGlow.color.r, jellyfishGlimGlow.color.g, jellyfishGlimGlow.color.b, 0.1f + (_lightBrightness * 0.9f) );

        } else if (_moveType == FireflyMovementType.Insect){
            if (IsCrazyFirefly) {
                float chance = UnityEngine.Random.value;
                // A burst starts on about 1% of physics steps, only when none is active and the
                // cooldown since the last burst has passed or no burst has happened yet.
                if (_crazyMultiplierX == 1 && chance >= 0.99f && (_timeStoppedCrazy == 0f || Time.time - _timeStoppedCrazy >= _crazyCooldown)) {
                    _timeWentCrazy = Time.time;
                    _timeToStayCrazy = UnityEngine.Random.Range(0.5f, 1f);
                    //Randomize direction.
                    _crazyMultiplierX = ((UnityEngine.Random.Range(0, 2) * 2) - 1) * UnityEngine.Random.Range(2, 6);
                    _crazyMultiplierY = UnityEngine.Random.Range(2, 5);
                } else if (_crazyMultiplierX != 1 && (_timeWentCrazy == 0f || Time.time - _timeWentCrazy >= _timeToStayCrazy)) {
                    _crazyMultiplierX = 1;
                    _crazyCooldown = UnityEngine.Random.Range(1f, 2f);
                    _timeStoppedCrazy = Time.time;
                }
            }
            // Horizontal force is -50 × _speedMult per unit of the X multiplier, plus jitter in
            // steps of 10 from -100 to 90; vertical force is that jitter alone, scaled by the Y
            // multiplier.
            _rb.AddForce(new Vector2((_crazyMultiplierX * _speedMult * -50f) + (UnityEngine.Random.Range(-10, 10) * 10), 
                _crazyMultiplierY * (UnityEngine.Random.Range(-10, 10) * 10) ));
            // Keeps insects at a world Y of at least 1.
            if (_rb.position.y < 1f) {
                _rb.position = new Vector2(_rb.position.x, 1f);
            }
        } else if (_moveType == FireflyMovementType.Rabbit) {
            _tk2dAnimator.ClipFps = _rabbitClipFps;
            float clipTime = _tk2dAnimator.ClipTimeSeconds;
            float _timeDuration = _tk2dAnimator.CurrentClip.frames.Length * (1 / _tk2dAnimator.ClipFps);
            float animPercent = Mathf.Repeat(clipTime, _timeDuration);

            // The hop fires when the animation reaches jumpPoint; the latch stays at 1 until the
            // frame falls back below jumpPoint on the next loop, which gives one hop per loop.
            if (_tk2dAnimator.CurrentFrame >= jumpPoint && _movementCooldown <= 0f) {
                // With a positive _speedMult, X lies between -800 and -1000 times _speedMult, so
                // the hop always goes left, and Y lies between -500 and 500 times _speedMult.
                _rb.AddForce( new Vector2(UnityEngine.Random.Range(1000f * _speedMult * -0.8f, -1000f * _speedMult),
                    UnityEngine.Random.Range(500f * _speedMult, -500f * _speedMult)) );
                _movementCooldown = 1f;
                particles.Play();
                _lightBrightness = 1f;
            }

            if (_tk2dAnimator.CurrentFrame < jumpPoint) {
                _movementCooldown = 0f;
            }

            // No drag while the airborne frames play, and heavy drag from landPoint onward so the
            // rabbit stops soon after landing.
            if (_tk2dAnimator.CurrentFrame < landPoint) {
                _rb.drag = 0f;
            } else if (_tk2dAnimator.CurrentFrame >= landPoint) {
                _rb.drag = 40f;
            }

            if (!_collected) {
                foreach (SpriteRenderer _light in lightSources) {
                    _light.color = new Color(_light.color.r, _light.color.g, _light.color.b, 0.5f + (_lightBrightness * 0.25f) );
                }

                rabbitGlimGlow.color = new Color(rabbitGlimGlow.color.r, rabbitGlimGlow.color.g, rabbitGlimGlow.color.b, 
                    0.2f + (Mathf.Sin(_randomSineOffset + Time.time * 3f) * 0.05f) + (_lightBrightness * 0.2f) );
            }

        }

        // Below the boat's Y, a falling creature loses 20% of its fall speed each step and a
        // rising one gains 0.5, which pushes it back up.
        if (transform.position.y < boatTransform.position.y) {
            if (_rb.velocity.y < 0f) {
                _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y * 0.8f);
            } else {
                _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y + 0.5f);
            }
        }

        // Drifting past the cutoff counts toward the controller's total just as a catch does.
        if (!_collected && transform.position.x <= _fireflyEventController._destroyPastXPosition) {
            _fireflyEventController.FireflyDestroyed(this);
            
            if (_pointer != null) {
                Destroy(_pointer);
            }
            
            if (_isPrefabOveridden) {
                Destroy(gameObject);
            } else {
                _fireflyEventController.objectPool.DestroyObjectPool(gameObject);
            }
        }

        // The pointer is hidden once the creature is left of the boat's ConstructibleBotLeft X and
        // also left of both the player and the cat.
        if (_pointer != null && transform.position.x < GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.x ) {
            if (transform.position.x < GameUtil.PlayerObject.transform.position.x 
                && transform.position.x < GameUtil.CatObject.transform.position.x) {
                _pointer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called from the controller's Update; it counts down the lifetime and animates the wobble on
    /// the graphic and the tentacles.
    /// </summary>
    public void DoUpdate() {
        _lifetime -= Time.deltaTime;

        // When the lifetime expires the object is destroyed outright, even if it came from the
        // pool.
        if (_lifetime <= 0f) {
            _fireflyEventController.FireflyDestroyed(this);
            Destroy(gameObject);
        }

        _sinePeriod += Time.deltaTime;
        _sineIntensity = Mathf.Lerp(_sineIntensity, _sineIntensityGoal, 0.1f);
        _sineIntensityGoal = Mathf.Max(_sineIntensityGoal - Time.deltaTime, 0f);
        _sineIntensity = Mathf.Max(_sineIntensity - Time.deltaTime, 0f);
        // Width and height oscillate at 10 radians per second; the width swing is inverted and 1.5
        // times larger, and both fade as _sineIntensity decays.
        _gfxTransform.localScale = new Vector3(
            (_initialGfxScale.x * 1f) + ( Mathf.Sin(_sinePeriod * 10f) * -_sineAmplitude * _sineIntensity * 1.5f * _depth),
            (_initialGfxScale.y) + (Mathf.Sin(90f + (_sinePeriod * 10f)) * _sineAmplitude * _sineIntensity * _depth)
        , 1f);

        if (_moveType == FireflyMovementType.Jellyfish) {
            if (tentacleTrails.Length > 0) {
                for (int i = 0; i < tentacleTrails.Length; i ++) {
                    // Tentacles share the body's wobble; the vertical part takes the sign of each
                    // tentacle's rest Y, so upper and lower tentacles mirror each other.
                    tentacleTrails[i].localPosition = tentacleInitialPositions[i] + new Vector3(
                        ( Mathf.Sin(_sinePeriod * 10f) * _sineAmplitude * _sineIntensity * 1.5f * _depth),
                        Mathf.Sin(90f + (_sinePeriod * 10f)) * _sineAmplitude * _sineIntensity * _depth * Mathf.Sign(tentacleInitialPositions[i].y)
                    );
                }
            }

            // The glim spins at 40 degrees per second.
            glim.Rotate(new Vector3(0f, 0f, Time.deltaTime * 40f));
        }
    }

    /// <summary>
    /// Any collider whose root has a Character tagged Player among its children collects the
    /// creature, as does any collider on the PLAYER_COLLECT layer; the _collected check allows only
    /// one Collect coroutine.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision) {
        if (!_collected) {
            Character _characterComponent = collision.transform.root.GetComponentInChildren<Character>();

            if ((_characterComponent != null && _characterComponent.gameObject.tag == "Player") 
                    || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT ) {
                _collected = true;

                if (_pointer != null) {
                    Destroy(_pointer);
                }

                StartCoroutine(Collect(collision.transform));
            }
        }
    }

    /// <summary>
    /// Jellyfish stroke: it restarts the wobble at full intensity, waits 0.2 s, flashes the light,
    /// and pushes left by 450 × _speedMult with _yMovement, or a random integer from -40 to 39, as
    /// the vertical force.
    /// </summary>
    IEnumerator MoveFireflyJelly() {
        _sinePeriod = 0f;
        _sineIntensityGoal = 1f;
        
        yield return _fireFlyMoveDelay;

        _lightBrightness = 1f;

        if (!_collected) {
            particles.Play();
        }

        if (_yMovement != 0f) {
            _rb.AddForce(new Vector2((-450f * _speedMult), _yMovement ) );
        } else {
            _rb.AddForce(new Vector2((-450f * _speedMult), UnityEngine.Random.Range(-40, 40) ) );
        }

        _movementCount += 1;
    }

    /// <summary>
    /// t rises from 0 to 1: non-rabbits shrink along shrinkCurve in about 1/3 s, while rabbits fade
    /// their sprite and glows in about 1/2 s. The particles, reward and collect event fire once
    /// when t passes 0.5.
    /// </summary>
    public IEnumerator Collect(Transform playerPos) {
        bool glimBursted = false;
        tk2dSprite glimSprite = glim.GetComponent<tk2dSprite>();
        float glimInitialAlpha = glimSprite.color.a;
        tk2dBaseSprite animalSprite = null;
        float animalSpriteInitialAlpha = 0f;
        float rabbitGlimGlowInitialAlpha = 0f;
        if (_moveType == FireflyMovementType.Rabbit) {
            animalSprite = _tk2dAnimator.Sprite;
            animalSpriteInitialAlpha = animalSprite.color.a;
            rabbitGlimGlowInitialAlpha = rabbitGlimGlow.color.a;
        }
        _rb.velocity = Vector2.zero;
        
        if (_animator != null) {
            _animator.Stop();
        }

        float t = 0;

        while (t < 1f) {
            // Each step waits for the end of a frame and then advances t by that frame's
            // deltaTime.
            yield return new WaitForEndOfFrame();
            if (_moveType != FireflyMovementType.Rabbit) {
                t = Mathf.Min(t + 3f * Time.deltaTime, 1f);
                transform.localScale = new Vector3(
                    _initialScale.x * shrinkCurve.Evaluate(t), _initialScale.y * shrinkCurve.Evaluate(t), transform.localScale.z );
            } else {
                t = Mathf.Min(t + 2f * Time.deltaTime, 1f);            
                foreach (SpriteRenderer _light in lightSources) {
                    _light.color = new Color(_light.color.r, _light.color.g, _light.color.b, _light.color.a - Time.deltaTime );
                }
                rabbitGlimGlow.color = new Color(rabbitGlimGlow.color.r, rabbitGlimGlow.color.g, rabbitGlimGlow.color.b, 
                    rabbitGlimGlowInitialAlpha * (1f - t) );
                animalSprite.color = new Color(animalSprite.color.r, animalSprite.color.g, animalSprite.color.b, 
                    animalSpriteInitialAlpha * (1f - t) );
            }
            glimSprite.color = new Color(glimSprite.color.r, glimSprite.color.g, glimSprite.color.b, 
                glimInitialAlpha * (1f - t) );

            if (t > 0.5f && !glimBursted) {
                glimBursted = true;
                deathParticles.Play();
                _collectibleRewardSpawner.SpawnReward(playerPos);
                _collectEvent.Invoke();
            }
        }

        if (!string.IsNullOrEmpty(_playThisSoundOnPop)) {
            _fireflyEventController._audioManager.PlaySound(_playThisSoundOnPop);
        }

        if (_moveType == FireflyMovementType.Jellyfish && tentacleTrails.Length > 0) {
            foreach (Transform trail in tentacleTrails) {
                trail.gameObject.SetActive(false);
            }
        }

        // The 3 second wait leaves time for the death particles and pop sound before the object is
        // removed.
        yield return new WaitForSeconds(3f);
        _fireflyEventController.FireflyDestroyed(this);

        if (_isPrefabOveridden) {
            Destroy(gameObject);
        } else {
            // OnEnable does not reset the scale, alphas or tentacles changed by collection, so
            // they are restored here before the object goes back to the pool.
            transform.localScale = _initialScale;

            _collected = false;
            glimBursted = false;
            glimSprite.color = new Color(glimSprite.color.r, glimSprite.color.g, glimSprite.color.b, 
                glimInitialAlpha);

            if (_moveType == FireflyMovementType.Rabbit) {
                animalSprite.color = new Color(animalSprite.color.r, animalSprite.color.g, animalSprite.color.b, 
                    animalSpriteInitialAlpha);
                rabbitGlimGlow.color = new Color(rabbitGlimGlow.color.r, rabbitGlimGlow.color.g, rabbitGlimGlow.color.b, 
                    rabbitGlimGlowInitialAlpha);
            }

            if (_moveType == FireflyMovementType.Jellyfish && tentacleTrails.Length > 0) {
                foreach (Transform trail in tentacleTrails) {
                    trail.gameObject.SetActive(true);
                }
            }
            
            _fireflyEventController.objectPool.DestroyObjectPool(gameObject);
        }        
    }
            
}
