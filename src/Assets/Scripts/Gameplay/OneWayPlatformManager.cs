/*
 * Lets a body pass through platforms by making the physics engine ignore collisions between its
 * body collider and platform colliders. EnablePassthrough adds either the contacting colliders
 * that pass the filter or, in ignore-all mode, every passthrough (and optionally level-bound)
 * collider within a 50-unit radius. FixedUpdate restores ignored colliders the body no longer
 * overlaps, unless they are force-ignored. The active set records what is currently ignored, so
 * each collider is switched only once. Awake must find a PhysicsManager in a parent before the
 * other methods run.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;

public class OneWayPlatformManager : MonoBehaviour
{
    public ContactFilter2D _contactFilter;
    public bool _ignoreAllPassthrough;

    public Collider2D _ignoreAllPassthroughException;
    public bool _ignoreAllLevelBound;

    public float _popupThreshold = 0.01f;

    ContactPoint2D[] _contactPoints = new ContactPoint2D[50];
    /// <summary>
    /// Static, so all instances share this buffer; each method fills it and reads it back within
    /// the same call. Results beyond its 150 slots are dropped.
    /// </summary>
    static Collider2D[] _overlapingColliders = new Collider2D[50 * 3];

    HashSet<Collider2D> _activeCollisionIgnore = new HashSet<Collider2D>();
    /// <summary>
    /// Colliders in this set survive FixedUpdate's restore pass until StopForceIgnoreCollider
    /// removes them. After that, the next FixedUpdate restores them if the body no longer overlaps
    /// them.
    /// </summary>
    HashSet<Collider2D> _forceIgnored = new HashSet<Collider2D>();

    protected PhysicsManager _physicsManager;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, which defaults the
    /// filter to the passthrough layer.
    /// </summary>
    private void Reset()
    {
        _contactFilter.useLayerMask = true;
        _contactFilter.SetLayerMask(1 << (int)LayerType.PASSTHROUGH);
    }

    protected virtual void Awake()
    {
        _physicsManager = GetComponentInParent<PhysicsManager>();
    }

    public void ForceIgnoreCollider(Collider2D collider)
    {
        _forceIgnored.Add(collider);
        _activeCollisionIgnore.Add(collider);
        Physics2D.IgnoreCollision(collider, _physicsManager._bodyCollider, true);
    }

    public void StopForceIgnoreCollider(Collider2D collider)
    {
        _forceIgnored.Remove(collider);
    }

    public void EnablePassthrough()
    {
        if (!_ignoreAllPassthrough)
        {
            int contacts = _physicsManager._bodyCollider.GetContacts(_contactFilter, _contactPoints);
            for (int i = 0; i < contacts; i++)
            {
                {
                    if (!_activeCollisionIgnore.Contains(_contactPoints[i].collider))
                    {
                        Physics2D.IgnoreCollision(_contactPoints[i].collider, _physicsManager._bodyCollider, true);
                        _activeCollisionIgnore.Add(_contactPoints[i].collider);
                    }
                }
            }
        }
        else
        {
            // find platforms from scratch.
            int platformLayerMask = 1 << (int)LayerType.PASSTHROUGH;

            if (_ignoreAllLevelBound)
            {
                platformLayerMask |= 1 << (int)LayerType.LEVEL_BOUND;
            }

            // The 50 is a world-space radius around the PhysicsManager position.
            int overlapCount = Physics2D.OverlapCircleNonAlloc(_physicsManager.position, 50, _overlapingColliders, platformLayerMask);


            for (int i = 0; i < overlapCount; i++)
            {
                if (_activeCollisionIgnore.Contains(_overlapingColliders[i]))
                {
                    continue;
                }

                if (_overlapingColliders[i] == _ignoreAllPassthroughException)
                {
                    continue;
                }

                Physics2D.IgnoreCollision(_overlapingColliders[i], _physicsManager._bodyCollider, true);
                _activeCollisionIgnore.Add(_overlapingColliders[i]);
            }
        }
    }

    public bool IsColliderIgnored(Collider2D collider)
    {
        return _activeCollisionIgnore.Contains(collider);
    }

    public void DisablePassthrough(Collider2D collider)
    {
        // Casting to object skips Unity's destroyed-object null check, so only an actual null
        // reference returns early.
        if ((object)collider == null)
        {
            return;
        }

        Physics2D.IgnoreCollision(collider, _physicsManager._bodyCollider, false);
        _activeCollisionIgnore.Remove(collider);
    }

    protected virtual void FixedUpdate()
    {
        // In ignore-all mode nothing is restored here; each step only adds newly nearby platforms
        // to the ignored set.
        if(_ignoreAllPassthrough)
        {
            // we just reignore all we need
            EnablePassthrough(); 
            return;
        }

        ContactFilter2D filter = new ContactFilter2D();
        filter.useLayerMask = true;
        filter.layerMask = (1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH);

        // The overlap always uses the level-bound and passthrough layers, independent of the
        // contact filter.
        int overlapCount = _physicsManager._bodyCollider.OverlapCollider(filter, _overlapingColliders);

        // check ignored platforms to reactivate
        List<Collider2D> toRemove = new List<Collider2D>();
        foreach (Collider2D c in _activeCollisionIgnore)
        {
            // destroyed collider most likely
            if (c == null)
            {
                continue;
            }

            bool found = false;
            for (int i = 0; i < overlapCount && !found; i++)
            {
                if (_overlapingColliders[i] == c)
                {
                    found = true;
                }
            }

            if (!found && !_forceIgnored.Contains(c))
            {
                Physics2D.IgnoreCollision(c, _physicsManager._bodyCollider, false);
                // Removal waits until after the loop because the set cannot be modified while it
                // is being enumerated.
                toRemove.Add(c);
            }
        }

        _activeCollisionIgnore.Remove(null);
        for (int i = 0; i < toRemove.Count; i++)
        {
            _activeCollisionIgnore.Remove(toRemove[i]);
        }
    }

}
