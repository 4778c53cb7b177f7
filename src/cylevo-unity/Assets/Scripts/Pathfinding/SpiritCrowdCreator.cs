/*
 * On enable, creates child target objects on navigation surfaces around a reference point. The
 * point is the given spirit manager's position, or this transform's if none is set. It makes one
 * target per current spirit type, excluding the manager's own type, or a fixed count instead.
 * Candidates come from rays cast straight down at x offsets that alternate right and left. Each
 * accepted hit becomes a child GameObject carrying a WorldAgendaTarget for _agendaTarget, and
 * _isDone fires when the search ends. OnDisable destroys them, so every enable rebuilds the crowd
 * from scratch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SpiritCrowdCreator : MonoBehaviour
{
    [Range(0.01f, 10f)] public float _offsetAroundTarget = 2f;
    [Range(0.01f, 10f)] public float _offsetBetweenSpirits = 1f;
    [Tooltip("If defined, will crowd around a given spirit, else around this transform")]
    public SpiritManager _spiritManager;
    public AgendaTarget _agendaTarget;
    public BalanceDataProperty _gridCellSize;
    public bool fixedCount = false;
    public int count = 0;
    public bool avoidCollisionLayers = false;
    public Vector2 boxCastDimensions;
    public LayerMask layersToAvoid;
    public int _maximumIterations = 100;
    public float _maximumDistance = 50f;
    public List<Collider2D> _avoidColliders = new List<Collider2D>();
    public UnityEvent _isDone;

    ContactFilter2D _filter;
    List<WorldAgendaTarget> _spiritTargets = new List<WorldAgendaTarget>();
    RaycastHit2D[] _hits = new RaycastHit2D[10];
    Collider2D[] _overlappingColliders = new Collider2D[10];

    void Awake()
    {
        _filter = new ContactFilter2D();
        // Raycasts only see colliders on the NAVIGATION layer, and triggers are ignored.
        _filter.layerMask = 1 << (int)LayerType.NAVIGATION;
        _filter.useLayerMask = true;
        _filter.useTriggers = false;
        _filter.useDepth = false;
    }

    private void OnEnable()
    {
        List<SpiritType> currentSpirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
        if (_spiritManager != null)
        {
            // List.Remove drops only the first entry equal to the manager's type.
            currentSpirits.Remove(_spiritManager._type);
        }
        Vector2 refCenter = _spiritManager != null ? _spiritManager.transform.position : transform.position;
        int safeCount = 0;
        int nonHitCount = 0;
        // The first phase accepts only hits close to refCenter's height. The second phase takes
        // the nearest acceptable hit at any height.
        bool onlyDown = true;

        int targetSpirits = fixedCount ? count : currentSpirits.Count;
        while (_spiritTargets.Count < targetSpirits && safeCount < _maximumIterations)
        {
            // Example with _offsetAroundTarget 2, _offsetBetweenSpirits 1 and refCenter.x 0:
            // safeCount 0, 1, 2, 3, 4 gives x = 2, -2, 3, -3, 4.
            float xPos = refCenter.x + Mathf.Pow(-1, safeCount) * (_offsetAroundTarget + Mathf.FloorToInt(safeCount / 2f) * _offsetBetweenSpirits);

            // Stops once xPos lies more than _maximumDistance to the right of refCenter; _isDone
            // still fires after the break.
            if (xPos - refCenter.x > _maximumDistance)
            {
                // Could not find enough spots to safely spawn - we are done
                break;
            }
            // Casts from y 500 down for 500 units, so only surfaces with y between 0 and 500 are
            // found. At most 10 hits are stored in _hits.
            int results = Physics2D.Raycast(new Vector2(xPos, 500f), Vector2.down, _filter, _hits, 500f);
            // Incremented before any rejection, so every pass moves on to the next offset whether
            // or not a target is made.
            safeCount++;
            // If no valid target, set target on next iteration high up
            if (results == 0)
            {
                nonHitCount++;
                // Two consecutive misses in the first phase switch to the second phase. The
                // offsets then restart from the first slot. This reset happens only once because
                // onlyDown never turns true again.
                if (onlyDown && nonHitCount >= 2)
                {
                    onlyDown = false;
                    safeCount = 0;
                }
                continue;
            }
            nonHitCount = 0;
            RaycastHit2D target = new RaycastHit2D();
            if (onlyDown)
            {
                bool hasFoundTarget = false;
                for (int i = 0; i < results; i++)
                {
                    if (_avoidColliders.Contains(_hits[i].collider))
                    {
                        continue;
                    }
                    if (avoidCollisionLayers && IsOverlappingLayers(_hits[i].point))
                    {
                        continue;
                    }
                    // With a _gridCellSize of 1, a hit must lie within 2 units above or below
                    // refCenter.y.
                    if (Mathf.Abs(refCenter.y - _hits[i].point.y) > 2 * _gridCellSize)
                    {
                        continue;
                    }
                    if (IsAlreadyInTargets(_hits[i].point))
                    {
                        continue;
                    }
                    target = _hits[i];
                    hasFoundTarget = true;
                    break;
                }
                if (!hasFoundTarget)
                {
                    continue;
                }
            }
            else
            {
                // We want to find the one that is closest not already in the one in the list
                bool foundTarget = false;
                for (int i = 0; i < results; i++)
                {
                    if (_avoidColliders.Contains(_hits[i].collider))
                    {
                        continue;
                    }
                    if (avoidCollisionLayers && IsOverlappingLayers(_hits[i].point))
                    {
                        continue;
                    }
                    if (IsAlreadyInTargets(_hits[i].point))
                    {
                        continue;
                    }
                    // Keeps the accepted hit with the smallest straight-line distance to
                    // refCenter, rather than the first one accepted.
                    if (!foundTarget || Vector2.Distance(refCenter, _hits[i].point) < Vector2.Distance(refCenter, target.point))
                    {
                        foundTarget = true;
                        target = _hits[i];
                    }
                }
                if (!foundTarget)
                {
                    continue;
                }
            }
            // The suffix is the current list size, so names run CrowdTarget_0, CrowdTarget_1 and
            // so on.
            GameObject createdTargetObject = new GameObject("CrowdTarget_" + _spiritTargets.Count);
            createdTargetObject.transform.parent = transform;
            createdTargetObject.transform.position = target.point;
            WorldAgendaTarget targetComponent = createdTargetObject.AddComponent<WorldAgendaTarget>();
            targetComponent.agendaTarget = _agendaTarget;

            _spiritTargets.Add(targetComponent);
        }
        // Invoked whether or not targetSpirits targets were found.
        if (_isDone != null)
        {
            _isDone.Invoke();
        }
    }

    private void OnDisable()
    {
        foreach (WorldAgendaTarget wat in _spiritTargets)
        {
            Destroy(wat.gameObject);
        }
        // Clearing matters because OnEnable only adds targets while the list is shorter than the
        // wanted count. Old entries would make it stop early.
        _spiritTargets.Clear();
    }

    bool IsAlreadyInTargets(Vector2 possibleTarget)
    {
        foreach (WorldAgendaTarget wat in _spiritTargets)
        {
            // A candidate closer than one grid cell to an existing target counts as taken.
            if (Vector2.Distance(wat.transform.position, possibleTarget) < _gridCellSize)
            {
                return true;
            }
        }
        return false;
    }

    bool IsOverlappingLayers(Vector2 point)
    {
        Vector2 p = point;
        // Move up slightly
        p.y += boxCastDimensions.y / 2f;
        // Unrotated box; only the first 10 overlapping colliders are examined.
        int hits = Physics2D.OverlapBoxNonAlloc(p, boxCastDimensions, 0, _overlappingColliders);
        for (int i = 0; i < hits; i++)
        {
            // Tests the collider's layer bit against the layersToAvoid mask.
            if ((1 << _overlappingColliders[i].gameObject.layer & layersToAvoid.value) != 0)
            {
                return true;
            }
        }
        return false;
    }
}
