/*
 * Moves a character through a Rigidbody2D and its body collider. Velocity requests and impulses
 * are scaled by the registered PhysicsModifier components and can be rate-limited; external and
 * moving-platform forces are then added at most once per physics step. FixedUpdate applies gravity
 * while airborne, moves z to match the highest-priority layer zone, clears the once-per-step flag
 * and stores the velocity from before the physics step. When a Character sits on the same object,
 * a coroutine running after each step compares that stored velocity with the solved one, can snap
 * the body to ground, and updates grounded state; otherwise FixedUpdate updates grounded state
 * itself. Every query shares one scratch filter and two hit buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsManager : MonoBehaviour
{
    public delegate void ReachedGroundHandler();

    public Rigidbody2D _rigidBody;
    public Collider2D _bodyCollider;
    /// <summary>
    /// OnValidate rebuilds this filter and the three wall and ceiling filters from fixed normal
    /// angles, so values typed in the inspector are replaced.
    /// </summary>
    public ContactFilter2D _groundContactFilter;
    public ContactFilter2D _leftWallContactFilter;
    public ContactFilter2D _rightWallContactFilter;
    public ContactFilter2D _ceilingContactFilter;
    [NonSerialized]
    public ContactFilter2D _tempLayerContactFilter;
    [SerializeField]
    private List<CharacterLayerZone> _zLayerOverrides = new List<CharacterLayerZone>();
    private bool _isFlying;
    public bool _snapToGround;
    private Vector2 _externalForce;
    private Vector2 _movingPlatformForce;
    private Vector2 _lastExternalForce;
    private bool _isSliding;
    private Vector2 _targetVelocity;
    private bool _isGrounded;
    /// <summary>
    /// Cleared at the end of FixedUpdate; ApplyExternalForce sets it so external and platform
    /// forces are added only once per step.
    /// </summary>
    private bool _hasAppliedExternalForce;
    private bool _afterPhysicsUpdate;
    /// <summary>
    /// Velocity after gravity in FixedUpdate, taken before the physics step; AfterPhysicsUpdate
    /// compares the solved velocity with it.
    /// </summary>
    private Vector2 _prePhysicsVelocity;
    [NonSerialized]
    public Collider2D[] _tempOverlapResults = new Collider2D[50];
    [NonSerialized]
    public RaycastHit2D[] _tempRaycastHits = new RaycastHit2D[0x14];
    /// <summary>
    /// Holds no duplicates, since AddModifier skips modifiers already present.
    /// </summary>
    private List<PhysicsModifier> _modifiers = new List<PhysicsModifier>();
    /// <summary>
    /// One cached instance is yielded each loop instead of allocating a new one per step.
    /// </summary>
    private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
    private Vector2 _delayedTranslation;

    #region Events
    public event ReachedGroundHandler ReachedGround;
    #endregion

    public Vector2 velocity
    {
        get
        {
            return this._rigidBody.velocity;
        }
    }
    public Vector2 position
    {
        get
        {
            return this._rigidBody.position;
        }
    }
    public Vector2 prePhysicsVelocity
    {
        get
        {
            return this._prePhysicsVelocity;
        }
    }
    public Vector2 externalForce
    {
        get
        {
            return this._externalForce;
        }
        set
        {
            this._externalForce = value;
        }
    }
    public Vector2 movingPlatformForce
    {
        get
        {
            return this._movingPlatformForce;
        }
        set
        {
            this._movingPlatformForce = value;
        }
    }
    public Vector2 lastExternalForce
    {
        get
        {
            return this._lastExternalForce;
        }
    }

    private void OnValidate()
    {
        float angle = 30f;
        // ContactFilter2D is a struct, so each assignment below stores its own copy while
        // tempFilter keeps being edited; the wall and ceiling filters inherit the LEVEL_BOUND-only
        // mask.
        ContactFilter2D tempFilter = new ContactFilter2D();
        tempFilter.layerMask = (LayerMask)((1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
        tempFilter.useLayerMask = true;
        tempFilter.useNormalAngle = true;
        // Normals from 20 to 160 degrees point mostly upward, so only floor-like surfaces count as
        // ground.
        tempFilter.SetNormalAngle(20f, 160f);
        if(!this._groundContactFilter.Equals((object)tempFilter))
        {
            this._groundContactFilter = tempFilter;
        }
        tempFilter.layerMask = (LayerMask)(1 << (int)LayerType.LEVEL_BOUND);
        tempFilter.useLayerMask = true;
        tempFilter.useNormalAngle = true;
        tempFilter.SetNormalAngle(180f - angle, 180f + angle);
        if(!this._leftWallContactFilter.Equals((object)tempFilter))
        {
            this._leftWallContactFilter = tempFilter;
        }
        tempFilter.useLayerMask = true;
        tempFilter.useNormalAngle = true;
        tempFilter.SetNormalAngle(270f - angle, 270f + angle);
        if(!this._ceilingContactFilter.Equals((object)tempFilter))
        {
            this._ceilingContactFilter = tempFilter;
        }
        tempFilter.useLayerMask = true;
        tempFilter.useNormalAngle = true;
        // With the outside range, 30 to 330 becomes normals within 30 degrees of 0, pointing
        // toward +x.
        tempFilter.useOutsideNormalAngle = true;
        tempFilter.SetNormalAngle(angle, 360f - angle);
        if(!this._rightWallContactFilter.Equals((object)tempFilter))
        {
            this._rightWallContactFilter = tempFilter;
        }
    }

    private void Awake()
    {
        this._tempLayerContactFilter.useLayerMask = true;
        this._tempLayerContactFilter.useTriggers = true;
        // Replaces any inspector value with the Rigidbody2D found on this object or a parent.
        this._rigidBody = this.GetComponentInParent<Rigidbody2D>();
        this._rigidBody.interpolation = RigidbodyInterpolation2D.Interpolate;
        GameUtil.AddPhysicsManager(this);
    }

    private void OnDestroy()
    {
        GameUtil.RemovePhysicsManager(this);
    }

    private void OnEnable()
    {
        // The flag also stops FixedUpdate from checking grounded state, so each step runs that
        // check on only one of the two paths.
        this._afterPhysicsUpdate = this.GetComponent<Character>() != null;
        if(!this._afterPhysicsUpdate)
        {
            return;
        }
        // Started by name so the StopCoroutine call by name in OnDisable can find it.
        this.StartCoroutine("AfterPhysicsUpdate");
    }

    private void OnDisable()
    {
        if(!this._afterPhysicsUpdate)
        {
            return;
        }
        this.StopCoroutine("AfterPhysicsUpdate");
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        // Only the first contact is checked: a mostly horizontal normal (|x| > 0.9) from a solid
        // collider while grounded stops the body dead.
        if(Mathf.Abs(coll.contacts[0].normal.x) <= 0.9f || (!this.isGrounded || coll.collider.isTrigger))
        {
            return;
        }
        this._rigidBody.velocity = Vector2.zero;
    }

    /// <summary>
    /// Edge-triggered: ReachedGround fires only on the change from airborne to grounded, and fires
    /// before _isGrounded is set, so handlers still see isGrounded as false. forceGrounded skips
    /// the contact test.
    /// </summary>
    public void CheckGroundedEvent(bool forceGrounded = false)
    {
        bool touchingGround = forceGrounded || this._bodyCollider.IsTouching(this._groundContactFilter);
        if(touchingGround && !this._isGrounded)
        {
            if(this.ReachedGround != null)
            {
                this.ReachedGround();
            }
            this._isGrounded = true;
        }
        else
        {
            // Returns unless this is the change from grounded to airborne.
            if(!(!touchingGround & this._isGrounded))
            {
                return;
            }
            this._isGrounded = false;
        }
    }

    private IEnumerator AfterPhysicsUpdate()
    {
        while(true)
        {
            // Resumes after the physics step, so the rigidbody velocity read below is the velocity
            // the solver produced.
            yield return this._waitForFixedUpdate;
            this._lastExternalForce = this._externalForce + this._movingPlatformForce;
            // x takes whichever of the two values is smaller in magnitude, and y the larger value.
            // Example: stored (3, -2) and solved (5, -4) give (3, -2), so the solver can neither
            // speed the body up sideways nor pull it further down.
            Vector2 newVelocity = new Vector2(Mathf.Abs(this._prePhysicsVelocity.x) < Mathf.Abs(this._rigidBody.velocity.x) ? this._prePhysicsVelocity.x : this._rigidBody.velocity.x, Mathf.Max(this._rigidBody.velocity.y, this._prePhysicsVelocity.y));
            // When the body was rising and the step stopped it or cut y by more than 2, upward
            // motion is removed. Example: stored y 4 and solved y 1.5 differ by -2.5, so y becomes
            // 0 instead of the maximum, 4.
            if(((double)this._rigidBody.velocity.y <= 0.0 || (double)this._rigidBody.velocity.y - (double)this._prePhysicsVelocity.y < -2.0) && (double)this._prePhysicsVelocity.y > 0.0)
            {
                newVelocity.y = 0f;
            }
            this._rigidBody.velocity = newVelocity;
            if(this._snapToGround)
            {
                // Casts the collider 0.5 units down; hits from colliders set to ignore this body
                // are not counted.
                int hitCount = this._bodyCollider.Cast(Vector2.down, this._groundContactFilter, this._tempRaycastHits, 0.5f);
                bool hitGround = false;
                for(int index = 0; index < hitCount; ++index)
                {
                    if(!Physics2D.GetIgnoreCollision(this._bodyCollider, this._tempRaycastHits[index].collider))
                    {
                        hitGround = true;
                        break;
                    }
                }
                if(hitGround)
                {
                    // Adds enough downward speed to travel the first hit's distance plus 0.1 in
                    // one frame. Example: distance 0.2 with deltaTime 0.02 subtracts 15 from y.
                    this._rigidBody.velocity -= new Vector2(0.0f, (0.1f + this._tempRaycastHits[0].distance) / Time.deltaTime);
                    this.CheckGroundedEvent(true);
                }
                else
                {
                    this.CheckGroundedEvent(false);
                }
            }
            else
            {
                this.CheckGroundedEvent(false);
            }
        }
    }

    private void FixedUpdate()
    {
        if(this._bodyCollider == null)
        {
            // Without a body collider, the only work left is keeping y velocity at zero while Y
            // position is frozen.
            if((this._rigidBody.constraints & RigidbodyConstraints2D.FreezePositionY) != RigidbodyConstraints2D.None)
            {
                this._rigidBody.velocity = new Vector2(this._rigidBody.velocity.x, 0.0f);
            }
        }
        else
        {
            float targetZ = this._zLayerOverrides.Count > 0 ? this._zLayerOverrides[0]._zoneZLayer : 0.0f;
            if(targetZ != this._rigidBody.transform.position.z)
            {
                // Keeps x and y, and flags any RenderingLayerMaskUpdater so it picks up the new
                // depth.
                this._rigidBody.transform.position = new Vector3(this._rigidBody.transform.position.x, this._rigidBody.transform.position.y, targetZ);
                RenderingLayerMaskUpdater maskUpdater = this.GetComponent<RenderingLayerMaskUpdater>();
                if((bool)maskUpdater)
                {
                    maskUpdater.isDirty = true;
                }
            }
            if(this._rigidBody.gravityScale != 0.0f && !this.isFlying && !this.isGrounded)
            {
                // Gravity is added here by hand (WORLD_GRAVITY times gravityScale), and only while
                // not flying and not grounded.
                this._rigidBody.velocity = new Vector2(this._rigidBody.velocity.x, this._rigidBody.velocity.y - Time.fixedDeltaTime * GameConst.WORLD_GRAVITY * this._rigidBody.gravityScale);
            }
            this._hasAppliedExternalForce = false;
            this._prePhysicsVelocity = this._rigidBody.velocity;
            if(this._afterPhysicsUpdate)
            {
                return;
            }
            this.CheckGroundedEvent(false);
        }
    }

    /// <summary>
    /// Stores the requested velocity as the target, then multiplies it by every modifier's
    /// _speedModifier: both axes while flying, only x otherwise. Example: grounded, modifiers 0.5
    /// and 0.8, request (10, 5) gives (4, 5). Then it is rate-limited and external forces are
    /// added.
    /// </summary>
    public void ChangeVelocityInternal(Vector2 newVelocity)
    {
        this._targetVelocity = newVelocity;
        foreach(PhysicsModifier modifier in this._modifiers)
        {
            if(this.isFlying)
            {
                newVelocity *= modifier._speedModifier;
            }
            else
            {
                newVelocity.x *= modifier._speedModifier;
            }
        }
        newVelocity = this.RestrictVelocityChange(newVelocity);
        this._rigidBody.velocity = newVelocity;
        this.ApplyExternalForce();
    }

    /// <summary>
    /// Same as ChangeVelocityInternal but skips the speed modifiers; the rate limit still applies.
    /// </summary>
    public void ChangeVelocityExternal(Vector2 newVelocity)
    {
        this._targetVelocity = newVelocity;
        newVelocity = this.RestrictVelocityChange(newVelocity);
        this._rigidBody.velocity = newVelocity;
        this.ApplyExternalForce();
    }

    /// <summary>
    /// Within one step only the first velocity change gets these forces; a later change in the same
    /// step replaces the velocity without them.
    /// </summary>
    private void ApplyExternalForce()
    {
        if(this._hasAppliedExternalForce)
        {
            return;
        }
        this._rigidBody.velocity += this._externalForce;
        this._rigidBody.velocity += this._movingPlatformForce;
        this._hasAppliedExternalForce = true;
    }

    /// <summary>
    /// The cap is the smallest positive _maxSpeedChange among the modifiers, times deltaTime, and
    /// limits the length of the change from the current velocity. Example: cap 10 at deltaTime 0.02
    /// gives 0.2, so a request of (1, 0) from rest becomes (0.2, 0) and isGroundSliding turns true.
    /// With no positive cap the velocity is returned unchanged.
    /// </summary>
    private Vector2 RestrictVelocityChange(Vector2 velocity)
    {
        this._isSliding = false;
        float maxSpeedChange = float.MaxValue;
        foreach(PhysicsModifier modifier in this._modifiers)
        {
            if(modifier._maxSpeedChange > 0.0f)
            {
                maxSpeedChange = Mathf.Min(modifier._maxSpeedChange, maxSpeedChange);
            }
        }
        if(maxSpeedChange != float.MaxValue)
        {
            maxSpeedChange *= Time.deltaTime;
            Vector2 velocityChange = velocity - this._rigidBody.velocity;
            if((double)velocityChange.sqrMagnitude > (double)maxSpeedChange * (double)maxSpeedChange)
            {
                velocity = this._rigidBody.velocity + velocityChange.normalized * maxSpeedChange;
                this._isSliding = true;
            }
        }
        return velocity;
    }

    /// <summary>
    /// Scales by each modifier's _internalImpulseModifier (both axes flying, x only otherwise),
    /// then limits the length to the original length times the product of all modifiers. Example:
    /// grounded, two modifiers of 0.5, impulse (3, 4): it becomes (0.75, 4) and is clamped to
    /// length 5 × 0.25 = 1.25. No rate limit applies.
    /// </summary>
    public void ApplyInternalImpulse(Vector2 impulse, bool ignoreExternalForce = false)
    {
        this._targetVelocity = impulse;
        float magnitude = impulse.magnitude;
        float impulseModifier = 1f;
        foreach(PhysicsModifier modifier in this._modifiers)
        {
            if(this.isFlying)
            {
                impulse *= modifier._internalImpulseModifier;
            }
            else
            {
                impulse.x *= modifier._internalImpulseModifier;
            }
            impulseModifier *= modifier._internalImpulseModifier;
        }
        float max = magnitude * impulseModifier;
        this._rigidBody.velocity = Vector2.ClampMagnitude(impulse, max);
        // Skipping leaves the once-per-step flag clear, so a later velocity change in this step
        // still adds the forces.
        if(ignoreExternalForce)
        {
            return;
        }
        this.ApplyExternalForce();
    }

    /// <summary>
    /// Clears the target velocity and scales both axes by every _externalImpulseModifier, with no
    /// clamp and no rate limit.
    /// </summary>
    public void ApplyExternalImpulse(Vector2 impulse)
    {
        this._targetVelocity = Vector2.zero;
        foreach(PhysicsModifier modifier in this._modifiers)
        {
            impulse *= modifier._externalImpulseModifier;
        }
        this._rigidBody.velocity = impulse;
        this.ApplyExternalForce();
    }

    public void AddModifier(PhysicsModifier modifier)
    {
        if(this._modifiers.Contains(modifier))
        {
            return;
        }
        this._modifiers.Add(modifier);
        if(!(this._rigidBody != null))
        {
            return;
        }
        // Scales the current velocity by the new modifier once when it is added; RemoveModifier
        // does not reverse this.
        this._rigidBody.velocity *= modifier._externalImpulseModifier;
    }

    public void RemoveModifier(PhysicsModifier modifier)
    {
        this._modifiers.Remove(modifier);
    }

    /// <summary>
    /// When physics ignores collisions between the layer and the body, no contacts exist, so this
    /// falls back to a geometric overlap test; otherwise it reads the existing contacts.
    /// </summary>
    private int SmartBodyColliderOverlap(LayerType layerType, ContactFilter2D filter, Collider2D[] results)
    {
        int colliderCount = 0;
        if(Physics2D.GetIgnoreLayerCollision((int) layerType, this._bodyCollider.gameObject.layer))
        {
            colliderCount = this._bodyCollider.OverlapCollider(filter, results);
        }
        else
        {
            colliderCount = this._bodyCollider.GetContacts(filter, results);
        }
        return colliderCount;
    }

    public bool IsTouching(LayerType layerType, bool includeTriggers = true)
    {
        this._tempLayerContactFilter.useTriggers = includeTriggers;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)(1 << (int)layerType));
        return this._bodyCollider.IsTouching(this._tempLayerContactFilter);
    }

    public Collider2D GetCurrentlyTouchingCollider(LayerType layerType, bool includeTriggers = true)
    {
        // Quick layer test before filling the shared buffer; the first result is returned.
        if(!this._bodyCollider.IsTouchingLayers(1 << (int)layerType))
        {
            return null;
        }
        this._tempLayerContactFilter.useTriggers = includeTriggers;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)(1 << (int)layerType));
        if(this.SmartBodyColliderOverlap(layerType, this._tempLayerContactFilter, this._tempOverlapResults) <= 0)
        {
            return null;
        }
        return this._tempOverlapResults[0];
    }

    public T GetCurrentlyTouchingComponent<T>(LayerType layerType, bool includeTriggers = true) where T : Component
    {
        if(!this._bodyCollider.IsTouchingLayers(1 << (int)layerType))
        {
            return default(T);
        }
        this._tempLayerContactFilter.useTriggers = includeTriggers;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)(1 << (int)layerType));
        int overlap = this.SmartBodyColliderOverlap(layerType, this._tempLayerContactFilter, this._tempOverlapResults);
        for(int index = 0; index < overlap; ++index)
        {
            // Returns the first overlapping collider that has a T; null when none do.
            T component = this._tempOverlapResults[index].GetComponent<T>();
            if(component != null)
            {
                return component;
            }
        }
        return default(T);
    }

    public int GetCurrentlyTouchingColliders(LayerType layerType, bool includeTriggers, Collider2D[] results)
    {
        this._tempLayerContactFilter.useTriggers = includeTriggers;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)(1 << (int)layerType));
        return this.SmartBodyColliderOverlap(layerType, this._tempLayerContactFilter, results);
    }

    public int GetCurrentlyTouchingColliders(int layerMask, bool includeTriggers, Collider2D[] results)
    {
        this._tempLayerContactFilter.useTriggers = includeTriggers;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)layerMask);
        // Unlike the layer overload, this always uses a geometric overlap.
        return this._bodyCollider.OverlapCollider(this._tempLayerContactFilter, results);
    }

    public RaycastHit2D GetContactPoint(float maxDistance, float allowedGroundOverlap, int layerMask, bool useTriggers = true, bool includeIgnoredColliders = false, float widthOverride = -1f, Collider2D requiredContact = null)
    {
        // A required contact sets whether triggers count from its own trigger flag.
        this._tempLayerContactFilter.useTriggers = requiredContact == null ? useTriggers : requiredContact.isTrigger;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)layerMask);
        // With a near-zero distance, a body with no contacts returns an empty hit (null collider)
        // without casting.
        if(maxDistance < 0.01f && this._bodyCollider.GetContacts(this._tempLayerContactFilter, this._tempOverlapResults) == 0)
        {
            return new RaycastHit2D();
        }
        int hitCount = this._bodyCollider.Cast(Vector2.down, this._tempLayerContactFilter, this._tempRaycastHits, maxDistance);
        for(int index1 = 0; index1 < hitCount; ++index1)
        {
            if(!(requiredContact != null && this._tempRaycastHits[index1].collider != requiredContact))
            {
                if(includeIgnoredColliders || !Physics2D.GetIgnoreCollision(this._tempRaycastHits[index1].collider, this._bodyCollider))
                {
                    // Accepts a hit only if its point lies at most allowedGroundOverlap above the
                    // collider's bottom. Example: bottom 1.0, point 1.2, overlap 0.25: 1.0 - 1.2 =
                    // -0.2 ≥ -0.25, so it is accepted.
                    if((double)this._bodyCollider.bounds.min.y - (double)this._tempRaycastHits[index1].point.y >= -(double)allowedGroundOverlap)
                    {
                        // Copied out first, because the box cast below writes into the same
                        // buffer.
                        RaycastHit2D groundHit = this._tempRaycastHits[index1];
                        float castWidth = widthOverride > -1f ? widthOverride : this._bodyCollider.bounds.size.x;
                        // A thin box cast from above the collider top down past its bottom looks
                        // for an upward-facing surface on the same collider; the first cast hit is
                        // returned if none is found.
                        int boxHitCount = Physics2D.BoxCastNonAlloc((Vector2) this._bodyCollider.bounds.center + Vector2.up * (this._bodyCollider.bounds.extents.y + allowedGroundOverlap), new Vector2(castWidth, 0.1f), 0.0f, Vector2.down, this._tempRaycastHits, this._bodyCollider.bounds.size.y + maxDistance + allowedGroundOverlap + 1f, layerMask);
                        for(int index2 = 0; index2 < boxHitCount; ++index2)
                        {
                            if(this._tempRaycastHits[index2].collider == groundHit.collider && this._tempRaycastHits[index2].normal.y > 0.0f)
                            {
                                return this._tempRaycastHits[index2];
                            }
                        }
                        return groundHit;
                    }
                }
            }
        }
        return new RaycastHit2D();
    }

    public RaycastHit2D GetPassthroughContactPoint(float maxDistance, float allowedGroundOverlap, bool includeIgnoredColliders = false, float widthOverride = -1f, Collider2D requiredGround = null)
    {
        // One-way platforms only, with triggers excluded.
        return this.GetContactPoint(maxDistance, allowedGroundOverlap, 1 << (int)LayerType.PASSTHROUGH, false, includeIgnoredColliders, widthOverride, requiredGround);
    }

    public RaycastHit2D GetGroundContactPoint(float maxDistance, float allowedGroundOverlap, bool includeIgnoredColliders = false, float widthOverride = -1f, Collider2D requiredGround = null)
    {
        return this.GetContactPoint(maxDistance, allowedGroundOverlap, GameUtil.GetLayerMaskFromLayer((int)LayerType.COLLIDE_ENVIRONMENT), false, includeIgnoredColliders, widthOverride, requiredGround);
    }

    public RaycastHit2D GetGroundContactPoint(float maxDistance, float allowedGroundOverlap, Collider2D requiredGround)
    {
        return this.GetGroundContactPoint(maxDistance, allowedGroundOverlap, false, -1f, requiredGround);
    }

    /// <summary>
    /// Returns minus the distance to the first ground hit within 0.5 units, or 0 when nothing is
    /// hit.
    /// </summary>
    public float GetGroundOffset()
    {
        if(this._bodyCollider.Cast(Vector2.down, this._groundContactFilter, this._tempRaycastHits, 0.5f) > 0)
        {
            return -this._tempRaycastHits[0].distance;
        }
        return 0.0f;
    }

    public bool IsOnGroundSlope(float minAngle, float maxAngle)
    {
        this._tempLayerContactFilter.useTriggers = false;
        this._tempLayerContactFilter.SetLayerMask((LayerMask)GameUtil.GetLayerMaskFromLayer((int)LayerType.COLLIDE_ENVIRONMENT));
        this._tempLayerContactFilter.useNormalAngle = true;
        this._tempLayerContactFilter.SetNormalAngle(minAngle, maxAngle);
        bool onSlope = this._bodyCollider.GetContacts(this._tempLayerContactFilter, this._tempOverlapResults) != 0;
        if(!onSlope)
        {
            // Retries with the same range turned 90 degrees.
            this._tempLayerContactFilter.SetNormalAngle(minAngle + 90f, maxAngle + 90f);
            onSlope = this._bodyCollider.GetContacts(this._tempLayerContactFilter, this._tempOverlapResults) != 0;
        }
        // Reset so later users of the shared filter are not limited by these angles.
        this._tempLayerContactFilter.useNormalAngle = false;
        return onSlope;
    }

    public Vector2 GetGroundNormal(Collider2D requiredCollider = null, bool includeIgnoredColliders = false, float maxDistance = 10f, float widthOverride = -1f)
    {
        // Zero vector when no ground lies within maxDistance, allowing 1 unit of overlap.
        RaycastHit2D contactPoint = this.GetGroundContactPoint(maxDistance, 1f, includeIgnoredColliders, widthOverride, requiredCollider);
        if(contactPoint.collider == null)
        {
            return Vector2.zero;
        }
        return contactPoint.normal;
    }

    public float totalSpeedModifier
    {
        get
        {
            // Product of every _speedModifier; 1 when there are none.
            float speedModifier = 1f;
            foreach(PhysicsModifier modifier in this._modifiers)
            {
                speedModifier *= modifier._speedModifier;
            }
            return speedModifier;
        }
    }
    public bool isGroundSliding
    {
        get
        {
            return this._isSliding;
        }
    }
    public Vector2 targetVelocity
    {
        get
        {
            return this._targetVelocity;
        }
    }
    public bool isStandingOnPassthrough
    {
        get
        {
            // Edits a copy of the struct, so _groundContactFilter itself keeps both layers.
            ContactFilter2D groundContactFilter = this._groundContactFilter;
            groundContactFilter.useLayerMask = true;
            groundContactFilter.layerMask = (LayerMask)(1 << (int)LayerType.PASSTHROUGH);
            return this._bodyCollider.IsTouching(groundContactFilter);
        }
    }
    public bool isGrounded
    {
        get
        {
            return this._isGrounded;
        }
    }
    public bool isTouchingWall
    {
        get
        {
            return this.isTouchingLeftWall || this.isTouchingRightWall;
        }
    }
    public bool isTouchingLeftWall
    {
        get
        {
            return this._bodyCollider.IsTouching(this._leftWallContactFilter);
        }
    }
    public bool isTouchingRightWall
    {
        get
        {
            return this._bodyCollider.IsTouching(this._rightWallContactFilter);
        }
    }
    public bool isCloseToCeiling
    {
        get
        {
            return this._bodyCollider.IsTouching(this._ceilingContactFilter);
        }
    }
    public Vector2 feetPosition
    {
        get
        {
            // Bottom centre of the collider bounds.
            return new Vector2(this._bodyCollider.bounds.center.x, this._bodyCollider.bounds.min.y);
        }
        set
        {
            // Moves the transform by the feet's offset while keeping z. Example: transform (0, 0)
            // with feet at (0, -1), set to (5, 3), puts the transform at (5, 4).
            Vector2 newPosition = value + ((Vector2) this._rigidBody.transform.position - this.feetPosition);
            this._rigidBody.transform.position = new Vector3(newPosition.x, newPosition.y, this._rigidBody.transform.position.z);
        }
    }
    public Vector2 currentVelocity
    {
        get
        {
            return this._rigidBody.velocity;
        }
    }
    public float activeGravity
    {
        get
        {
            return GameConst.WORLD_GRAVITY * this._rigidBody.gravityScale;
        }
    }
    public bool isFlying
    {
        get
        {
            return this._isFlying;
        }
        set
        {
            this._isFlying = value;
        }
    }

    public void AddZLayerOverride(CharacterLayerZone zLayerOverride)
    {
        // Duplicates are allowed; the list is re-sorted by descending priority after every change.
        this._zLayerOverrides.Add(zLayerOverride);
        this._zLayerOverrides.Sort((a, b) => b.GetZonePriority().CompareTo(a.GetZonePriority()));
    }

    public void RemoveZLayerOverride(CharacterLayerZone zLayerOverride)
    {
        this._zLayerOverrides.Remove(zLayerOverride);
        this._zLayerOverrides.Sort((a, b) => b.GetZonePriority().CompareTo(a.GetZonePriority()));
    }

    public void ClearZLayerOverride()
    {
        this._zLayerOverrides.Clear();
    }

    public bool HasZLayerOverrides()
    {
        return this._zLayerOverrides.Count > 0;
    }
}
