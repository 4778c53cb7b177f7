/*
 * Runs one item lying in the world, from landing to collection. Start and OnEnable reset the
 * state, which disables the pickup trigger and restarts a countdown that Update advances using
 * NORMAL_TIME game time. Once the countdown ends, Update turns the trigger on, and a Character
 * touching it collects the item. With no trigger, or with a forced character set, Update collects
 * the item automatically instead. PickUp adds the item to the inventory first. If that works,
 * SlurpItem flies the sprite to the character, logs the pickup, fires ITEM_PICKED_UP and destroys
 * the object. FixedUpdate applies custom buoyancy and extra gravity until the item is picked up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemPickup : MonoBehaviour
{
    /// <summary>
    /// ColliderXFactor also sets the upper bound of the random start delay in SlurpItem.
    /// </summary>
    public const float ItemSlopeTolerance = 25f, ColliderXFactor = 0.25f;

    public ItemData _item;
    public int _quantity = 1;
    public LayerMask _stopOnCollisionLayers;
    public LayerMask _WaterCollisionLayers;
    public AnimationCurve _spriteRestingMovement;
    public SpriteRenderer _sprite, _spriteShadow, _spriteBackground, _spriteHighlight;
    public CurveData defaultSlurpCurve;
    public ColorData defaultItemBackgroundColor;
    public ColorData defaultHighlightColor;
    [Tooltip("The time until a character can pickup the object. This is in realtime")]
    public float _timeUntilPickup;
    [Tooltip("Wait until the object is on the ground before being able to pickup?")]
    public bool _pickupGroundedOnly = false;
    [Space(10), Header("(Optional) Automatically Update")]
    public CapsuleCollider2D _groundCollider;
    public CircleCollider2D _pickupTrigger;

    private Character _forcedPickupCharacter;
    public Character forcedPickupCharacter
    {
        get => _forcedPickupCharacter;
        set => _forcedPickupCharacter = value;
    }

    private Rigidbody2D _rigidbody;
    private int _contactCount = 0;
    private float _timer, _lastTime;
    private bool _grounded = false;
    private bool pickedUp = false;
    [System.NonSerialized]
    public float ignoreWaterPhysicsTimer = 0.0f;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody2D>();
        RenderingLayerMaskUpdater.SetupFor(gameObject, false, false);
    }   



    void Start()
    {
        ResetState();
    }
    

    private void Update()
    {
        ignoreWaterPhysicsTimer = Mathf.Max(ignoreWaterPhysicsTimer - Time.deltaTime, 0.0f);

        // Decrement timer
        float time = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
        if (_timer > 0)
        {
            // Only the time since the last frame is subtracted. _lastTime is refreshed every
            // frame, and ResetState sets it as well, so time that passes while the object is
            // disabled does not count.
            _timer -= time - _lastTime;
        }
        _lastTime = time;

        // Enable trigger
        bool hasBeenGrounded = !_pickupGroundedOnly || _grounded;
        // When _timeUntilPickup is 0 or less, the countdown is ignored.
        bool pastTimer = _timeUntilPickup > 0 ? _timer <= 0 : true;
        if (hasBeenGrounded && pastTimer)
        {
            if (_pickupTrigger != null && !_pickupTrigger.enabled)
            {
                _pickupTrigger.enabled = true;
                // On the first eligible frame the trigger is only enabled and the method returns,
                // so any automatic pickup waits one more frame.
                return;
            }
            if (_pickupTrigger == null || forcedPickupCharacter != null)
            {
                // The object stays alive during the slurp animation, and this flag stops PickUp
                // from running again on later frames.
                if (!pickedUp)
                {
                    if (forcedPickupCharacter == null)
                    {
                        // In coop mode the cat collects the item only when strictly closer; a tie
                        // goes to the player.
                        if (GameUtil.CoopMode && Vector2.Distance(transform.position, GameUtil.CatObject.transform.position) < Vector2.Distance(transform.position, GameUtil.PlayerObject.transform.position))
                        {
                            PickUp(GameUtil.CatCharacter);
                        }
                        else
                        {
                            PickUp(GameUtil.PlayerCharacter);
                        }
                    }
                    else
                    {
                        PickUp(forcedPickupCharacter);
                    }
                }
            }
        }
    }

    private void OnEnable()
    {
        ResetState();
    }

    /// <summary>
    /// Start and OnEnable both call this, so a reused pickup starts its countdown again.
    /// </summary>
    public void ResetState()
    {
        if (_pickupTrigger != null)
        {
            _pickupTrigger.enabled = false;
        }
        _grounded = false;
        _timer = _timeUntilPickup;
        _lastTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
    }

    private Vector2 _lastVelocity;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_pickupTrigger == null)
        {
            return;
        }
        if (collision.attachedRigidbody == null)
        {
            return;
        }
        // The Character is looked up on the collider's attached rigidbody, so a character's child
        // colliders also trigger pickup.
        Character character = collision.attachedRigidbody.GetComponent<Character>();
        if (character != null)
        {
            if (!pickedUp)
            {
                PickUp(character);
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!pickedUp)
        {
            // Bounces by reversing half of _lastVelocity.y, the velocity saved at the end of the
            // previous FixedUpdate, rather than the current velocity. An item falling at -10
            // leaves at +5.
            _rigidbody.velocity = new Vector2(_rigidbody.velocity.x, _lastVelocity.y * -0.5f);
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!pickedUp)
        {
            // Horizontal speed drops by 20% on every contact callback, which works as ground
            // friction.
            _rigidbody.velocity = new Vector2(_rigidbody.velocity.x * 0.8f, _rigidbody.velocity.y);
        }
    }

    /// <summary>
    /// Called when the object is destroyed.
    /// Automatically give item to player.
    /// </summary>
    private void OnDestroy()
    {
        // This fallback runs only in automatic pickup mode. It always gives the items to the
        // player, even when a forced character was set. After a successful slurp, pickedUp is
        // true, so the items are not granted twice.
        if (_pickupTrigger == null || forcedPickupCharacter != null)
        {
            if (!pickedUp)
            {
                GameUtil.PlayerCharacter._inventory.AddItem(_item, _quantity);
            }
        }
    }

    public void PickUp(Character character)
    {
        if (character._inventory == null)
        {
            return;
        }
        // If AddItem reports failure, the pickup stays in the world and can be tried again.
        if (character._inventory.AddItem(_item, _quantity))
        {
            pickedUp = true;
            StartCoroutine(SlurpItem(character));
        }
    }

    public void UpdateComponents()
    {
        if (_sprite != null && _item != null)
        {
            _sprite.sprite = _item.sprite;
            _spriteShadow.sprite = _item.sprite;
            // Uses the item's own background colour if it has one, otherwise the default. The
            // shadow, background and highlight renderers must be assigned whenever _sprite is.
            _spriteBackground.color = _item.itemBackgroundColor != null ? _item.itemBackgroundColor.color : defaultItemBackgroundColor.color;
            _spriteHighlight.color = defaultHighlightColor != null ? defaultHighlightColor.color : defaultItemBackgroundColor.color;
        }
        else if (_sprite != null && _item == null)
        {
            _sprite.sprite = null;
        }
    }

    private bool _wasInWaterLastFrame;

    private void FixedUpdate()
    {
        if (!pickedUp)
        {
            // Below a y of 0.8, velocity is damped by 15% and pushed upward by 2 each step. For
            // example, (4, -3) becomes (3.4, -0.55).
            if(transform.position.y - 0.8f < 0 && ignoreWaterPhysicsTimer <= 0.0f)
            {
                _rigidbody.velocity = new Vector2(_rigidbody.velocity.x * 0.85f, _rigidbody.velocity.y * 0.85f + 2.0f);
                _wasInWaterLastFrame = true;
            }
            else
            {
                // Adds 50 × deltaTime × gravityScale of downward speed each step, on top of
                // whatever the physics engine applies.
                _rigidbody.velocity += new Vector2(0, -50) * Time.deltaTime * _rigidbody.gravityScale;
            }
        }

        // Saved on every step so OnCollisionEnter2D can bounce from the velocity before contact.
        _lastVelocity = _rigidbody.velocity;
    }

    /// <summary>
    /// Each frame, sets the sprite's local y from _spriteRestingMovement, evaluated at the seconds
    /// since the coroutine started, for as long as the GameObject exists.
    /// </summary>
    private IEnumerator ItemBobCoroutine()
    {
        float startTime = Time.time;

        while (gameObject)
        {
            Vector3 localPosition = _sprite.transform.localPosition;
            localPosition.y = _spriteRestingMovement.Evaluate(Time.time - startTime);
            _sprite.transform.localPosition = localPosition;
            yield return null;
        }
    }

    private IEnumerator SlurpItem(Character character)
    {
        AudioManager.PlaySound("Chest", "Absorb_Item");
        MaterialPropertyBlock mb = new MaterialPropertyBlock();
        Transform gfx = _sprite.transform.parent;
        Vector3 initialScale = gfx.localScale;
        _rigidbody.velocity = Vector2.zero;
        // Making the body kinematic and turning off the ground collider hand the movement over to
        // the scripted flight below.
        _rigidbody.isKinematic = true;
        if (_groundCollider)
        {
            _groundCollider.enabled = false;
        }
        float t = 0.0f;
        Vector3 startPos = transform.position;
        float yVel = 1.0f;
        float hopPos = 0.0f;
        float wiggle = 0.0f;
        float shine = 1.0f;

        // A random delay of 0 to 0.25 seconds spreads out several pickups collected at once. The
        // shader values are written before the delay, so shine holds at 1 while it lasts.
        float delayTimer = UnityEngine.Random.Range(0, ColliderXFactor);

        FX_EverlightRadius fx_everlightRadius = GameUtil.PlayerObject.GetComponentInChildren<FX_EverlightRadius>();
        EverlightFXController everlightFX = GameUtil.PlayerObject.GetComponentInChildren<EverlightFXController>();
        if (fx_everlightRadius != null)
        {
            fx_everlightRadius.transform.position = transform.position;
            fx_everlightRadius.flashTowardsPosition(transform.position);
        }

        while (t < 1.0f)
        {
            _sprite.GetPropertyBlock(mb);
            mb.SetFloat("_ShineAmount", shine);
            mb.SetFloat("_ToEverlight", Mathf.Min(t * 2, 1.0f));
            _sprite.SetPropertyBlock(mb);

            _spriteBackground.GetPropertyBlock(mb);
            mb.SetFloat("_ShineAmount", shine);
            mb.SetFloat("_ToEverlight", Mathf.Min(t * 2, 1.0f));
            _spriteBackground.SetPropertyBlock(mb);

            while (delayTimer > 0.0f)
            {
                delayTimer -= Time.deltaTime;
                yield return null;
            }

            shine = Mathf.Max(shine - Time.deltaTime * 2, 0.0f);

            // At 2.5 per second, t reaches the 0.95 cutoff after about 0.38 seconds, not counting
            // the delay.
            t += Time.deltaTime * 2.5f;
            yVel -= Time.deltaTime * 5.0f;
            wiggle = Mathf.Max(wiggle - Time.deltaTime * 2.0f, 0.0f);
            hopPos += yVel;
            if (hopPos <= 0.0f)
            {
                hopPos = 0.0f;
                yVel *= -0.7f;
                // Each time hopPos falls back to 0, wiggle is set to 1, and it then decays by 2
                // per second. It scales the up-to-20% scale wobble below.
                wiggle = 1.0f;
            }

            CurveData curve = _item.slurpCurve ?? defaultSlurpCurve;

            // The lerp is unclamped, so curve values outside 0 to 1 overshoot the start or the
            // character. Scale uses 1 minus the same curve value, so it shrinks to nothing as the
            // curve reaches 1.
            transform.position = Vector3.LerpUnclamped(startPos, character.transform.position + new Vector3(0.0f, 0.0f), curve.curve.Evaluate(t));
            float wiggleX = 1.0f + Mathf.Sin(5156.62f + t / 2.0f * 57.29578f) * 0.2f * wiggle;
            // The X and Y sine terms use different phase offsets, so the sprite squashes instead
            // of scaling evenly.
            float wiggleY = 1.0f + Mathf.Sin(0.0f + t / 2.0f * 57.29578f) * 0.2f * wiggle;
            gfx.localScale = new Vector3(initialScale.x * (1.0f - curve.curve.Evaluate(t)) * wiggleX, initialScale.y * (1.0f - curve.curve.Evaluate(t)) * wiggleY, 1.0f);
            if (t > 0.95)
            {
                break;
            }
            yield return null;
        }

        // The sparkles play on the player object's controller even when the cat collected the
        // item.
        everlightFX.sparkles.Play();
        GameUtil.ActivityLog.SendItemCollectMessage(_item, _quantity);
        GameUtil.EventManager.FireEvent(GameEventType.ITEM_PICKED_UP, new CraftItemsGameEventParams(character, _item, _quantity));
        // By now pickedUp is true, so the OnDestroy fallback adds nothing more.
        Destroy(gameObject);
    }

    public void SetSpritesZPos(float zPos)
    {
        _sprite.transform.position = new Vector3(_sprite.transform.position.x, _sprite.transform.position.y, zPos);
        _spriteBackground.transform.position = new Vector3(_spriteBackground.transform.position.x, _spriteBackground.transform.position.y, zPos);
        _spriteHighlight.transform.position = new Vector3(_spriteHighlight.transform.position.x, _spriteHighlight.transform.position.y, zPos);
        _spriteShadow.transform.position = new Vector3(_spriteShadow.transform.position.x, _spriteShadow.transform.position.y, zPos);
        // Repeats the rendering-layer setup from Awake after moving the sprites.
        RenderingLayerMaskUpdater.SetupFor(gameObject, false, false);
    }
}
