/*
 * Spawns objects at random points inside the box and circle 2D colliders found under a holder
 * transform, on a timer with optional random jitter. Update accumulates time and calls SpawnObject
 * from the base class. The CreateObject override picks a point with the static
 * FindRandomPointInColliders, which chooses a collider weighted by area and hands it to
 * FindRandomPointInCollider. A raycast from a start position can then block the point or, by
 * chance, pull it back off the hit surface, and an overlap circle can cancel it. Returning null
 * means nothing was spawned this time.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollidersSpawner : ObjectSpawner
{
    /// <summary>
    /// UNDEFINED turns off the blocking raycast; any other value is shifted into a single-layer
    /// mask, so its integer value must be a physics layer index.
    /// </summary>
    public LayerType _stopAtLayer = LayerType.UNDEFINED;
    /// <summary>
    /// UNDEFINED skips the overlap-circle cancel check; otherwise it becomes a single-layer mask,
    /// like the stop layer.
    /// </summary>
    public LayerType _cancelOnLayer = LayerType.UNDEFINED;
    public Transform _colliderHolder;
    public float _spawnTime;
    public float _additionalRandomTime;
    public Transform _raycastStartOverride;
    /// <summary>
    /// Chance, from 0 to 1, that a spawn blocked by the stop layer is moved next to the hit instead
    /// of dropped; 0 or less always drops it, 1 or more always moves it.
    /// </summary>
    public float _guaranteedSpawnRatio;
    public float _cancelRadiusCheck;
    public bool _usedDisabledColliders;
    
    float _spawnTimer;

    protected override void OnEnable()
    {
        // Starting below zero delays the first spawn after each enable by up to
        // _additionalRandomTime seconds.
        _spawnTimer = -Random.Range(0, _additionalRandomTime);
        base.OnEnable();
    }

    void Update()
    {
        _spawnTimer += Time.deltaTime;
        if(_spawnTimer >= _spawnTime)
        {
            // Subtracting keeps leftover time, and the random extra pushes the next spawn later.
            // Example: _spawnTime 2 and an extra roll of 0.5 turn a timer of 2.1 into -0.4, so the
            // next spawn comes 2.4 s later. At most one spawn happens per frame.
            _spawnTimer -= _spawnTime + Random.Range(0, _additionalRandomTime);
            SpawnObject();
        }
    }

    protected override GameObject CreateObject()
    {
        // Vector3.zero is the no-point result, so a point lying exactly at the world origin takes
        // the same path and spawns nothing.
        Vector3 position = FindRandomPointInColliders(_colliderHolder, _usedDisabledColliders);
        bool canSpawn = true;
        if(position != Vector3.zero)
        {
            // If raycast start override is null, used object transform
            Vector3 startPosition = _raycastStartOverride != null ? _raycastStartOverride.position : transform.position;

            Vector3 direction = position - startPosition;
            RaycastHit2D hit = new RaycastHit2D();
            // The ray runs from the start toward the point with a length equal to their distance,
            // so only stop-layer colliders between the two count.
            if (_stopAtLayer != LayerType.UNDEFINED)
            {
                int stopAtLayerMask = 1 << (int)_stopAtLayer;
                hit = Physics2D.Raycast(startPosition, direction.normalized, direction.magnitude, stopAtLayerMask);
                if (hit.collider != null)
                {
                    if(_guaranteedSpawnRatio > 0 && Random.value <= _guaranteedSpawnRatio)
                        position = hit.point + hit.normal * ((Vector2)startPosition - hit.point).magnitude * Random.value;
                    else
                        canSpawn = false;
                }
            }

            // Runs only if the raycast did not refuse the spawn, and it tests the final position,
            // including one moved by the raycast.
            if(canSpawn && _cancelOnLayer != LayerType.UNDEFINED)
            {
                int cancelAtLayerMask = 1 << (int)_cancelOnLayer;
                if(Physics2D.OverlapCircle(position, _cancelRadiusCheck, cancelAtLayerMask) != null)
                    canSpawn = false;
            }

            if (canSpawn)
            {
                return InstantiateObject(position);
            }
        }
        return null;
    }

    /// <summary>
    /// Each box counts size.x times size.y and each circle pi r squared, in collider-local units
    /// without transform scale. Other collider types are ignored. Example: a box of area 2 and a
    /// circle of area 6 give a total of 8; a roll of 0.5 makes the weight 4, which skips the box
    /// (the weight drops to 2) and picks the circle. Returns Vector3.zero when no box or circle is
    /// found.
    /// </summary>
    public static Vector3 FindRandomPointInColliders(Transform collidersHolder, bool useDisabledColliders)
    {
        // The flag is passed as includeInactive, so true also collects colliders on inactive
        // GameObjects.
        Collider2D[] colliders = collidersHolder.GetComponentsInChildren<Collider2D>(useDisabledColliders);
        
        List<KeyValuePair<float, Collider2D>> collidersPair = new List<KeyValuePair<float, Collider2D>>();
        float totalArea = 0;

        foreach (Collider2D collider in colliders)
        {
            BoxCollider2D boxCollider = collider as BoxCollider2D;
            if(boxCollider != null)
            {
                float area = boxCollider.size.x * boxCollider.size.y;
                collidersPair.Add(new KeyValuePair<float, Collider2D>(area, collider));
                totalArea += area;
            }
            CircleCollider2D circleCollider = collider as CircleCollider2D;
            if (circleCollider != null)
            {
                float area = circleCollider.radius * circleCollider.radius * Mathf.PI;
                collidersPair.Add(new KeyValuePair<float, Collider2D>(area, collider));
                totalArea += area;
            }
        }

        if(totalArea > 0)
        {
            float spawnWeight = Random.value * totalArea;
            foreach(KeyValuePair<float, Collider2D> pair in collidersPair)
            {
                if (pair.Key >= spawnWeight)
                    return FindRandomPointInCollider(pair.Value);
                else
                    spawnWeight -= pair.Key;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// For a box, x and y are each drawn uniformly across the full size around zero, shifted by the
    /// offset, then TransformPoint applies the collider transform's position, rotation and scale.
    /// For a circle, a uniform point in the disc is used instead. Any other collider type returns
    /// Vector3.zero.
    /// </summary>
    public static Vector3 FindRandomPointInCollider(Collider2D collider)
    {
        Vector3 position = Vector3.zero;
        BoxCollider2D boxCollider = collider as BoxCollider2D;

        if(boxCollider != null)
        {
            position = new Vector3(
                Mathf.Lerp(boxCollider.size.x * 0.5f, -boxCollider.size.x * 0.5f, Random.value),
                Mathf.Lerp(boxCollider.size.y * 0.5f, -boxCollider.size.y * 0.5f, Random.value),
                0);

            position += (Vector3)boxCollider.offset;
            position = collider.transform.TransformPoint(position);
        }
        CircleCollider2D circleCollider = collider as CircleCollider2D;
        if (circleCollider != null)
        {
            position = Random.insideUnitCircle * circleCollider.radius + circleCollider.offset;
            position = collider.transform.TransformPoint(position);
        }

        return position;
    }
}
