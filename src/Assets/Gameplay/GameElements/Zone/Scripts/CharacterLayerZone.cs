/*
 * Moves rigidbodies onto another Z layer while they are inside a zone and swaps which colliders
 * they ignore. Trigger components call EnterZone and ExitZone, and each body is recorded in
 * _affectedRigidbodies, so repeated enters or exits for the same body take effect once. On entry a
 * body either registers this zone as an override with its PhysicsManager or has its Z layer set
 * directly. It may get an offset coroutine, stops colliding with the in-zone colliders and
 * collides again with the outside-zone ones; exit undoes each step. PhysicsManagers announced at
 * any time get the outside state, and disabling the zone exits every tracked body.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using UnityEngine.Events;

public class CharacterLayerZone : MonoBehaviour
{
    /// <summary>
    /// Z layer applied on entry; its absolute value is also the default priority (25 for -25).
    /// </summary>
    public float _zoneZLayer = -25f;
    public List<Rigidbody2D> _affectedRigidbodies = new List<Rigidbody2D>();

    public Vector2 _enterOffset;
    public Vector2 _enterOffsetTime;
    public Vector2 _exitOffset;
    public Vector2 _exitOffsetTime;

    /// <summary>
    /// An empty list lets any tag through; otherwise the body needs at least one matching tag,
    /// checked in both EnterZone and ExitZone.
    /// </summary>
    public List<string> _tagList;

    [Tooltip("Otherwise is Mathf.Abs(_zoneZLayer)")]
    public bool _overrideZonePriority;
    public float _zonePriority;

    [FormerlySerializedAs("_ignoreChildCollidersWhileInWater")]
    public GameObject[] _ignoreChildCollidersWhileInZone;
    public GameObject[] _ignoreChildCollidersWhileOutsideZone;
    public bool _neverIgnorePassthrough;
    /// <summary>
    /// Flattened collider lists built in Awake from the GameObject arrays above, including
    /// colliders on inactive children.
    /// </summary>
    protected List<Collider2D> _ignoreCollidersWhileInZone = new List<Collider2D>();
    protected List<Collider2D> _ignoreCollidersWhileOutsideZone = new List<Collider2D>();
    /// <summary>
    /// Scratch buffer of 20 handed to every GameUtil.IgnoreAllRigibodyColliders call so they share
    /// one array.
    /// </summary>
    protected Collider2D[] _colliderPool = new Collider2D[20];


    [FormerlySerializedAs("_somethingInWater")]
    public UnityEvent _somethingInZone;
    [FormerlySerializedAs("_nothingInWater")]
    public UnityEvent _nothingInZone;

    /// <summary>
    /// Builds the collider lists first because the PhysicsManager pass below reads them, then
    /// catches up on managers that already exist and subscribes for new ones.
    /// </summary>
    private void Awake() {
        UpdateIgnoreColliderList();

        foreach (PhysicsManager pm in GameUtil.GetPhysicsManagers()) {
            OnNewPhysicsManager(pm);
        }
        GameUtil.OnNewPhysicsManager += OnNewPhysicsManager;
    }

    private void OnDestroy() {
        GameUtil.OnNewPhysicsManager -= OnNewPhysicsManager;
    }

    /// <summary>
    /// Gives a body that is not tracked the outside state: in-zone colliders are no longer ignored
    /// and outside-zone colliders are ignored.
    /// </summary>
    void OnNewPhysicsManager(PhysicsManager pm) {
        Rigidbody2D rb = pm.GetComponent<Rigidbody2D>();

        if (!_affectedRigidbodies.Contains(rb)) {
            for (int i = 0; i < _ignoreCollidersWhileInZone.Count; i++) {
                GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileInZone[i], _colliderPool, false);

            }
            for (int i = 0; i < _ignoreCollidersWhileOutsideZone.Count; i++) {
                GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileOutsideZone[i], _colliderPool, true);

            }
        }
    }

    private void OnDisable() {
        // Iterates a copy because ExitZone removes each body from _affectedRigidbodies;
        // useOnlyZOffset is true, so no exit offset starts, and an exception from one body does
        // not stop the rest.
        foreach (Rigidbody2D rb in new List<Rigidbody2D>(_affectedRigidbodies)) {
            try {//could have been destroyed outside
                ExitZone(rb, true);
            } catch {

            }
        }
        _affectedRigidbodies.Clear();
    }

    public bool IsValid() {
        if (IsDestroyed()) {
            return false;
        }
        return true;
    }

    public bool IsDestroyed() {
        // Unity's overloaded == reports a destroyed object as null while the C# reference is still
        // set, so this is true after destruction but not for a reference that was never assigned.
        return this.gameObject == null && !ReferenceEquals(this.gameObject, null);
    }

    public void EnterZone(Rigidbody2D rb, bool useOnlyZOffset) {
        // Bodies carrying a MovingPlatformInternal component are never moved into the zone.
        if (rb.gameObject.GetComponent<MovingPlatform.MovingPlatformInternal>()) {
            return;
        }
        if (_tagList.Count > 0) {
            bool pass = false;
            foreach (string tag in _tagList) {
                if (rb.CompareTag(tag)) {
                    pass = true;
                    break;
                }
            }
            if (pass == false) {
                return;
            }
        }

        // Fires only on the change from empty to occupied, so a second body entering does not
        // invoke it again.
        if (_affectedRigidbodies.Count == 0 && _somethingInZone != null) {
            _somethingInZone.Invoke();
        }

        if (!_affectedRigidbodies.Contains(rb)) {
            PhysicsManager manager = rb.GetComponent<PhysicsManager>();
            // With a PhysicsManager the zone is handed over as an override instead of setting the
            // layer here; otherwise the layer is changed directly.
            if (manager) {
                manager.AddZLayerOverride(this);
            } else {
                GameUtil.ChangeZLayer(rb, _zoneZLayer);
            }

            if (!useOnlyZOffset) {
                StartCoroutine(GameUtil.ApplyOffset(rb, new Vector2(_enterOffset.x, _enterOffset.y), _enterOffsetTime, true));
            }

            _affectedRigidbodies.Add(rb);

            for (int i = 0; i < _ignoreCollidersWhileInZone.Count; i++) {
                GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileInZone[i], _colliderPool, true);
            }

            for (int i = 0; i < _ignoreCollidersWhileOutsideZone.Count; i++) {
                GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileOutsideZone[i], _colliderPool, false);
            }

            // Subclass hook, reached only when the body was newly added.
            EnterZoneInternal(rb);
        }
    }

    /// <summary>
    /// Example: _zoneZLayer of -25 with no override gives a priority of 25.
    /// </summary>
    public float GetZonePriority() {
        if (!_overrideZonePriority) {
            return Mathf.Abs(_zoneZLayer);
        }

        return _zonePriority;
    }

    protected virtual void EnterZoneInternal(Rigidbody2D rb) {
    }

    public void ExitZone(Rigidbody2D rb, bool useOnlyZOffset) {
        if (_tagList.Count > 0) {
            bool pass = false;
            foreach (string tag in _tagList) {
                if (rb.CompareTag(tag)) {
                    pass = true;
                    break;
                }
            }
            if (pass == false) {
                return;
            }
        }

        // Untracked bodies skip all the undo steps, but the empty-zone event below still fires if
        // the list is empty.
        if (_affectedRigidbodies.Contains(rb)) {
            _affectedRigidbodies.Remove(rb);
            // A destroyed body is still removed from the list but gets none of the restore steps
            // and no ExitZoneInternal.
            if (rb != null) {
                PhysicsManager manager = rb.GetComponent<PhysicsManager>();
                if (manager) {
                    manager.RemoveZLayerOverride(this);
                } else {
                    // Without a PhysicsManager the layer is set to 0, not to the value it had
                    // before entering.
                    GameUtil.ChangeZLayer(rb, 0f);
                }

                // Unity cannot start a coroutine on an inactive GameObject, so the exit offset is
                // skipped while the zone is inactive.
                if (!useOnlyZOffset && gameObject.activeInHierarchy) {
                    StartCoroutine(GameUtil.ApplyOffset(rb, new Vector2(_exitOffset.x, _exitOffset.y), _exitOffsetTime, true));

                }

                for (int i = 0; i < _ignoreCollidersWhileInZone.Count; i++) {
                    GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileInZone[i], _colliderPool, false);

                }

                for (int i = 0; i < _ignoreCollidersWhileOutsideZone.Count; i++) {
                    GameUtil.IgnoreAllRigibodyColliders(rb, _ignoreCollidersWhileOutsideZone[i], _colliderPool, true);
                }
                ExitZoneInternal(rb);
            }
        }

        // Fires whenever the zone is empty after this call, including after the exit of a body
        // that was never tracked.
        if (_affectedRigidbodies.Count == 0 && _nothingInZone != null) {
            _nothingInZone.Invoke();
        }
    }

    protected virtual void ExitZoneInternal(Rigidbody2D rb) {
    }

    private void UpdateIgnoreColliderList() {
        _ignoreCollidersWhileInZone.Clear();
        for (int i = 0; i < _ignoreChildCollidersWhileInZone.Length; i++) {
            if (_ignoreChildCollidersWhileInZone[i] != null) {
                _ignoreCollidersWhileInZone.AddRange(_ignoreChildCollidersWhileInZone[i].GetComponentsInChildren<Collider2D>(true));
            }
        }

        _ignoreCollidersWhileOutsideZone.Clear();
        for (int i = 0; i < _ignoreChildCollidersWhileOutsideZone.Length; i++) {
            if (_ignoreChildCollidersWhileOutsideZone[i] != null) {
                _ignoreCollidersWhileOutsideZone.AddRange(_ignoreChildCollidersWhileOutsideZone[i].GetComponentsInChildren<Collider2D>(true));
            }
        }

        if (_neverIgnorePassthrough) {
            // Keeps passthrough-layer colliders out of the in-zone ignore list only; the
            // outside-zone list is not filtered.
            _ignoreCollidersWhileInZone.RemoveAll(p => p.gameObject.layer == (int)LayerType.PASSTHROUGH);
        }
    }
}
