/*
 * Snaps an object down onto the ground by raycasting, so that its collider's bottom rests on the
 * hit plus a fixed and a random offset, and optionally tilts it to the slope. If no valid ground
 * is found, a configured object is destroyed or deactivated. This runs in Start and on every later
 * enable.
 */
using UnityEngine;
using UnityEngine.Playables;
using TMPro;
using Rewired;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityActor;

using Rand = UnityEngine.Random;

public class MoveToGroundOnEnable : MonoBehaviour
{
    public Rigidbody2D _rigidbody;
    public Collider2D _collider;
    public float _destroyRange = -1;
    public Vector2 _baseOffset = new Vector2(0f, 0f);
    public Vector2 _randomOffset = new Vector2(0f, 0f);
    public GameObject _destroyIfOutsideRange;
    public bool _onlyDisable;

    public bool _rotateToMatchSlope;

    public LayerType _raycastMask = LayerType.COLLIDE_ENVIRONMENT;

    public LayerMask _requireTouchingMask;

    bool _isInitialized;

    public RaycastHit2D GetGroundHit(Vector2 startPoint, float range)
    {
        // A non-positive range, such as the default -1, casts an unlimited distance.
        RaycastHit2D hit = Physics2D.Raycast(startPoint, Vector2.down, range > 0 ? range : float.MaxValue, GameUtil.GetLayerMaskFromLayer((int)_raycastMask)); ;

        // When a require-touching mask is set, a hit point that overlaps nothing on that mask
        // becomes an empty hit, which MoveToGround treats as no ground.
        if (_requireTouchingMask.value != 0 && Physics2D.OverlapPoint(hit.point, _requireTouchingMask) == null)
        {
            hit = new RaycastHit2D();
        }

        return hit;
    }

    private void MoveToGround()
    {
        Vector2 position = _rigidbody != null ? _rigidbody.position : (Vector2)transform.position;
        RaycastHit2D hit = GetGroundHit(position, _destroyRange);
        // The distance from the pivot to the collider's bottom: a pivot at y=5 with a bounds
        // minimum of 4.5 gives 0.5, so the bottom lands on the hit.
        float yOffset = _collider != null ? position.y - _collider.bounds.min.y : 0;
        // A single uniform 0..1 factor scales the whole random offset vector, not each axis
        // separately.
        Vector2 offset = _baseOffset + Vector2.Lerp(Vector2.zero, _randomOffset, Rand.value);
        bool areWeOnGroundOrCloseToIt = false;

        if (hit.collider != null)
        {
            Vector2 pos = hit.point + yOffset * Vector2.up + offset;
            if (_rigidbody != null)
            {
                _rigidbody.position = pos;
            }
            else
            {
                transform.position = pos;
            }

            if (_rotateToMatchSlope)
            {
                transform.rotation = Quaternion.FromToRotation(Vector2.up, hit.normal);
            }
            areWeOnGroundOrCloseToIt = true;
        }
        // if our new position is outside of destroy range We auto destruct (up in the sky or way to far inside the ground)
        if (!areWeOnGroundOrCloseToIt && _destroyIfOutsideRange != null)
        {
            if (_onlyDisable)
            {
                _destroyIfOutsideRange.SetActive(false);
            }
            else
            {
                Destroy(_destroyIfOutsideRange);
            }
        }
    }

    private void Start()
    {
        MoveToGround();
        // Unity calls OnEnable before Start on first activation, so this flag keeps that first
        // call from snapping before Start does.
        _isInitialized = true;
    }

    private void OnEnable()
    {
        if (_isInitialized)
        {
            MoveToGround();
        }
    }
}
