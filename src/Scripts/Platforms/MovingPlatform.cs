/*
 * Splits a platform into this animated object and a generated kinematic internal object that
 * carries the collider and children. In Start, a collider on this object is copied into a stripped
 * clone, and the original collider and any rigidbody are removed. Children move to the internal
 * object, and the settings are passed through Init. Each Update, MoveTo moves the internal
 * rigidbody to this transform and updates the bodies it carries. Carried bodies are those that
 * landed on top or were linked by AddLinkedObject. Enable, disable and leaving the level toggle
 * the internal object's active state.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;

public class MovingPlatform : MonoBehaviour
{
    public Vector2 _exitVelocityModifier = Vector2.one;

    /// <summary>
    /// This is the distance in world units beyond which MoveTo snaps the platform instead of
    /// calling MovePosition. It is compared squared.
    /// </summary>
    public float _teleportTreshold = 20;

    /// <summary>
    /// Reference to collider on the object, auto populated when the component is instantiate 
    /// and again while using the button in the inspector
    /// </summary>
    public Collider2D _collider;

    public Transform _movingPlatformInternalParent;

    /// <summary>
    /// If nothing on the platform moves independently from the platform, we can use cinematic
    /// mode to get better movement interaction
    /// </summary>
    [Tooltip("Only set this to true if nothing on the platform will move independently from the platform, might provide better motion in those cases")]
    public bool _isCinematic;

    /// <summary>
    /// This game objects collider gets recycled into an internal MovingPlatform prefab,
    /// with this component and a rigidbody.
    /// 
    /// Keep a reference to it to facilitate integration with the code that organizes objects currently
    /// on the scene.
    /// </summary>
    private MovingPlatformInternal _movingPlatformInternal;

    /// <summary>
    /// This is set at the end of Start. An OnEnable that runs before Start therefore does not touch
    /// an internal object that does not exist yet.
    /// </summary>
    private bool _isInitialized;

    private void Reset()
    {
        _collider = GetComponentInChildren<Collider2D>();
    }

    private void Start()
    {
        Collider2D collider = GetComponent<Collider2D>();

        if (collider != null)
        {
            // The clone is a child that keeps its world position. The clone's copy of this
            // component is among the components destroyed below.
            GameObject go = Instantiate(gameObject, transform, true);

            // The original collider is removed so that only the clone's copy collides.
            DestroyImmediate( collider );

            // Destroy all components
            foreach (Component comp in go.GetComponents(typeof(Component)))
            {
                // We don't erase the following components
                if ((comp is Transform) ||
                    (comp is Collider2D) ||
                    (comp is PlatformEffector2D))
                    continue;

                DestroyImmediate(comp);
            }

            // Destroy all children
            while (go.transform.childCount > 0)
            {
                DestroyImmediate(go.transform.GetChild(0).gameObject);
            }

            _movingPlatformInternal = go.AddComponent<MovingPlatformInternal>();
            // _collider is repointed to the clone's collider, replacing any collider assigned in
            // the inspector.
            _collider = _movingPlatformInternal.GetComponent<Collider2D>();
        }
        else
        {
            // Without a collider here, an empty internal object is created. The collider held in
            // _collider is reparented to it further down.
            _movingPlatformInternal = GameUtil.CreateGameObject<MovingPlatformInternal>(transform, "go");
        }

        _movingPlatformInternal.name = gameObject.name + "_movingPlatformInternal";

        // A null parent puts the internal object at the scene root. The SortingGroup copy below
        // exists for that case.
        _movingPlatformInternal.transform.parent = _movingPlatformInternalParent;

        Rigidbody2D internalRigidBody = _movingPlatformInternal.gameObject.AddComponent<Rigidbody2D>();
        // Without interpolation, the direct transform moves used in cinematic mode are not
        // smoothed over frames.
        internalRigidBody.interpolation = _isCinematic ? RigidbodyInterpolation2D.None : RigidbodyInterpolation2D.Interpolate;
        internalRigidBody.isKinematic = true;
        
        Rigidbody2D rigidbody = GetComponent<Rigidbody2D>();
        if(rigidbody)
        {
            // This object's own rigidbody is removed, because the internal object's kinematic
            // rigidbody now does the moving.
            DestroyImmediate(rigidbody);
        }

        if (_movingPlatformInternalParent == null)
        {
            SortingGroup sortingGroup = GetComponentInParent<SortingGroup>();
            if (sortingGroup)
            {
                SortingGroup internalSortingGroup = _movingPlatformInternal.gameObject.AddComponent<SortingGroup>();
                internalSortingGroup.sortingLayerID = sortingGroup.sortingLayerID;
                internalSortingGroup.sortingOrder = sortingGroup.sortingOrder;
            }
        }

        // Each reparent lowers childCount, so this loop moves every child one at a time until none
        // remain.
        while (transform.childCount > 0)
        {
            transform.GetChild(0).parent = _movingPlatformInternal.transform;
        }
        // This covers a collider that sits outside the children just moved.
        if (!_collider.transform.IsChildOf(_movingPlatformInternal.transform))
        {
            _collider.transform.parent = _movingPlatformInternal.transform;
        }
        _movingPlatformInternal.Init(this);

        _isInitialized = true;
    }

    private void OnEnable()
    {
        if (_isInitialized)
        {
            _movingPlatformInternal.gameObject.SetActive(true);
        }

        // The subscription here is balanced by the unsubscription in OnDisable.
        LevelTransitioner.GetInstance().LeavingLevel += OnLeavingLevel;
    }

    public void ToggleCollider(bool on)
    {
        if (_collider != null)
        {
            _collider.enabled = on;
        }
    }
    
    private void OnDisable()
    {
        if (_isInitialized && _movingPlatformInternal != null)
        {
            _movingPlatformInternal.gameObject.SetActive(false);
        }

        LevelTransitioner.GetInstance().LeavingLevel -= OnLeavingLevel;
    }

    private void OnLeavingLevel()
    {
        if (_isInitialized)
        {
            _movingPlatformInternal.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // This runs every frame and drives all motion and carrying through the internal object.
        _movingPlatformInternal.MoveTo(transform.position);
    }

    public void AddLinkedObject(Character character)
    {
        AddLinkedObject(character.GetComponent<Rigidbody2D>());
    }

    public void RemoveLinkedObject(Character character)
    {
        RemoveLinkedObject(character.GetComponent<Rigidbody2D>());
    }

    public void AddLinkedObject(Rigidbody2D rb)
    {
        _movingPlatformInternal.AddLinkedObject(rb);
    }

    public void RemoveLinkedObject(Rigidbody2D rb)
    {
        _movingPlatformInternal.RemoveLinkedObject(rb);
    }

    public class MovingPlatformInternal : MonoBehaviour
    {
        /// <summary>
        /// Holds the internal object's state, which is filled by Init from the owning
        /// MovingPlatform.
        /// </summary>
        public Vector2 _exitVelocityModifier = Vector2.one;

        /// <summary>
        /// Jump collider doesn't update instantly, need a buffer to have a consistent exit velocity on jump
        /// </summary>
        private float _jumpBuffer = 0.1f;

        public Rigidbody2D _rigidBody;
        public Collider2D _collider;
        public bool _isCinematic;
        public float _teleportTreshold;

        /// <summary>
        /// Maps each carried body to its interpolation mode from when it was added, so cinematic
        /// shifts can restore it.
        /// </summary>
        private Dictionary<Rigidbody2D, RigidbodyInterpolation2D> _affectObjects = new Dictionary<Rigidbody2D, RigidbodyInterpolation2D>();
        /// <summary>
        /// Entries survive a body's removal, which enforces the 0.2 second re-landing cooldown in
        /// OnCollisionEnter2D. They are cleared only in OnDisable.
        /// </summary>
        private Dictionary<Rigidbody2D, float> _lastTouchTime = new Dictionary<Rigidbody2D, float>();
        /// <summary>
        /// At most 10 contacts per collision are examined.
        /// </summary>
        private ContactPoint2D[] _contacts = new ContactPoint2D[10];
        private ContactFilter2D _contactFilter;
        private bool _isMoving;

        /// <summary>
        /// Bodies in this set are not dropped for losing contact. They leave only after
        /// RemoveLinkedObject, once they are out of contact.
        /// </summary>
        private HashSet<Rigidbody2D> _manualLinkedObjects = new HashSet<Rigidbody2D>();

        public void Init(MovingPlatform movingPlatform)
        {
            _rigidBody = GetComponent<Rigidbody2D>();
            _collider = movingPlatform._collider;
            _exitVelocityModifier = movingPlatform._exitVelocityModifier;

            // Excluding triggers means only solid contact counts as touching the platform.
            _contactFilter.useTriggers = false;

            _isCinematic = movingPlatform._isCinematic;
            _teleportTreshold = movingPlatform._teleportTreshold;
        }

        private void OnDisable()
        {
            // The moving-platform force on every carried body is zeroed, so none keeps drifting
            // once the platform is inactive.
            foreach (var affectObject in _affectObjects.Keys)
            {
                PhysicsManager physicsManager = affectObject != null ? affectObject.GetComponent<PhysicsManager>() : null;
                if (physicsManager != null) physicsManager.movingPlatformForce = Vector2.zero;
            }
            
            _affectObjects.Clear();
            _lastTouchTime.Clear();
        }

        private void AddAffectedRigidbody(Rigidbody2D rb)
        {
            if (!_affectObjects.ContainsKey(rb))
            {
                // The interpolation mode is recorded only on the first add, so a later re-add
                // while already carried does not overwrite it.
                _affectObjects.Add(rb, rb.interpolation);
                if (!_lastTouchTime.ContainsKey(rb))
                {
                    _lastTouchTime.Add(rb, Time.time);
                }
                else
                {
                    _lastTouchTime[rb] = Time.time;
                }
            }
        }

        private void RemoveAffectedRigidbody(Rigidbody2D rb)
        {
            if (_affectObjects.ContainsKey(rb) && rb != null)
            {
                if (rb.GetComponent<PhysicsManager>() != null)
                {
                    rb.GetComponent<PhysicsManager>().movingPlatformForce = Vector2.zero;
                }
                _affectObjects.Remove(rb);
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.rigidbody != null && !_affectObjects.ContainsKey(collision.rigidbody))
            {
                // A body that touched less than 0.2 seconds ago is not re-added on a new
                // collision.
                if (_lastTouchTime.ContainsKey(collision.rigidbody) && (Time.time - _lastTouchTime[collision.rigidbody]) < 0.2f)
                {
                    return;
                }

                int contactCount = collision.GetContacts(_contacts);

                for (int i = 0; i < contactCount; ++i)
                {
                    // A dot product above 0.9 means the normal is within about 26 degrees of
                    // Vector2.down, so side contacts with horizontal normals do not register.
                    if ((Vector2.Dot(_contacts[i].normal, Vector2.down)) > 0.9f)
                    {
                        AddAffectedRigidbody(collision.rigidbody);
                        return;
                    }
                }
            }
        }

        private void UpdateLinkedObjects(Vector2 velocity, Vector2 displacement)
        {
            if (_rigidBody == null)
            {
                return;
            }

            _isMoving = velocity.sqrMagnitude > 0f;

            // Removals are collected here because the dictionary cannot be changed while it is
            // being enumerated.
            var removeKeyList = new List<Rigidbody2D>();

            foreach (var affectObject in _affectObjects)
            {
                if(affectObject.Key == null)
                {
                    // Destroyed bodies are queued. RemoveAffectedRigidbody skips them, so the
                    // direct Remove in the loop below deletes their keys.
                    removeKeyList.Add(affectObject.Key);
                    continue;
                }

                // In cinematic mode, a body moving under 2 units per second horizontally is
                // shifted by the platform's displacement with interpolation off, and its platform
                // force is zeroed. Otherwise the platform velocity is handed to its
                // PhysicsManager.
                if (_isCinematic && Mathf.Abs(affectObject.Key.velocity.x) < 2)
                {
                    if (displacement != Vector2.zero)
                    {
                        affectObject.Key.interpolation = RigidbodyInterpolation2D.None;
                        affectObject.Key.transform.position += (Vector3)displacement;
                        affectObject.Key.interpolation = affectObject.Value;
                    }
                    if (affectObject.Key.GetComponent<PhysicsManager>() != null)
                    {
                        affectObject.Key.GetComponent<PhysicsManager>().movingPlatformForce = Vector2.zero;
                    }
                }
                else
                {
                    if (affectObject.Key.GetComponent<PhysicsManager>() != null)
                    {
                        affectObject.Key.GetComponent<PhysicsManager>().movingPlatformForce = velocity;
                    }
                }

                if (affectObject.Key.IsTouching(_collider, _contactFilter))
                {
                    _lastTouchTime[affectObject.Key] = Time.time;
                }
                else if ((Time.time - _lastTouchTime[affectObject.Key]) > _jumpBuffer && !_manualLinkedObjects.Contains(affectObject.Key))
                {
                    // Multiplication is per component. For example, a platform velocity of (4,2)
                    // with a modifier of (1,0) adds (4,0) to the leaving body.
                    affectObject.Key.velocity += velocity * _exitVelocityModifier;
                    removeKeyList.Add(affectObject.Key);
                }
            }

            for (int i = 0; i < removeKeyList.Count; ++i)
            {
                RemoveAffectedRigidbody(removeKeyList[i]);
                // This second Remove is what deletes null keys, which RemoveAffectedRigidbody
                // ignores.
                _affectObjects.Remove(removeKeyList[i]);
            }
        }

        public void AddLinkedObject(Rigidbody2D rb)
        {
            if (!_manualLinkedObjects.Contains(rb))
            {
                _manualLinkedObjects.Add(rb);
                AddAffectedRigidbody(rb);
            }
        }

        public void RemoveLinkedObject(Rigidbody2D rb)
        {
            // The body is not dropped immediately. It leaves on a later update once it has been
            // out of contact longer than the buffer.
            _manualLinkedObjects.Remove(rb);
        }

        public void MoveTo(Vector2 newPosition)
        {
            Vector2 distance = newPosition - (Vector2)_rigidBody.transform.position;

            // Cinematic platforms always set the transform directly. Others do so only for a jump
            // beyond the threshold, for example more than 20 units (squared, 400).
            if ((_isCinematic && distance != Vector2.zero) || distance.sqrMagnitude > _teleportTreshold * _teleportTreshold)
            {
                _rigidBody.transform.position = new Vector3(newPosition.x, newPosition.y, _rigidBody.transform.position.z);
            }
            else
            {
                _rigidBody.MovePosition(newPosition);
            }

            // Velocity is the remaining offset divided by the physics step. For example, 0.1 units
            // over 0.02 seconds gives 5 units per second.
            UpdateLinkedObjects((newPosition - _rigidBody.position) / Time.fixedDeltaTime, distance);
        }
    }
}
