/*
 * Steers an NPC toward its agenda target while keeping a follow distance. GetTargetPosition starts
 * from the base target position, optionally holds it inside a tagged zone the followed character
 * stands in, and snaps it onto Navigation ground. It then toggles an in-range physics modifier and
 * returns the NPC's own position whenever it is close enough to stop, with a buffer on both sides
 * of _followRange so it does not flicker. InitiateInternal must run first, since it resolves the
 * Character and NPCController read here.
 */
using UnityEngine;
using System;

public class FollowTargetAgendaEntry : BaseAgendaEntry
{
    [Tooltip("The minimum range at which to follow the target")]
    public float _followRange = 0;

    public bool _randomizeFollowRange = false;
    
    public float _minFollowRange = 0;
    public float _maxFollowRange = 0;
    
    [Tooltip("The variation in follow range allowed. Increasing this decrease the range at which the cat stops following, and increases the range at which the cat starts following. This prevents the cat from popping in and out of the range causing odd behaviour")]
    public float _followBufferRange = 0.5f;

    [Tooltip("The distance below the target that is checked for navigation. Set this to 0 to not clip at all.")]
    public float _groundCheckRaycastHeight = 2;

    [Tooltip("Use this if you want to offset the target position from the ground check raycast result")]
    public float _targetGroundOffset = 0.5f;
    
    [Tooltip("The offset from the follow range at which the physics modifiers are applied. Making this a small negative value helps smooth stop times / sliding")]
    public float _modifierRangeOffset = 0;

    [Tooltip("If defined, will be applied to agenda owner's physics manager when in follow range.")]
    public PhysicsModifier _inRangeModifier;

    public bool _onlyFollowInDefinedZone;
    public string _zoneDefineTag;
    public ContactFilter2D _filter;
    public bool _enableBreadcrumbs;

    private Character _owningCharacter;
    private Breadcrumbs _breadcrumbs;
    private NPCController _npcController;
    private Vector2 _currentFollowOffset;
    private Character _targetCharacter;
    private Rigidbody2D _targetRigidbody;
    /// <summary>
    /// Set when the last call chose to stay put; keeps the NPC stopped until the target moves
    /// beyond the outer buffer.
    /// </summary>
    private bool _lastTimeTargetedSelf;
    private bool _targetMoving;
    /// <summary>
    /// Last grounded position inside the defined zone, used as the fallback when the followed
    /// character leaves it; only meaningful once _hasLastValidCharacterPosition is set.
    /// </summary>
    private Vector3 _lastValidCharacterPosition;
    private bool _hasLastValidCharacterPosition;
    private UnityEngine.Object _cachedActiveTarget;
    private Vector2 _lastFollowVelocity = Vector2.right;
    /// <summary>
    /// Reused overlap buffer, so at most 20 colliders are examined per zone check and none are
    /// allocated per call.
    /// </summary>
    private Collider2D[] _results = new Collider2D[20];

    protected override void InitiateInternal()
    {
        // Unity's float Random.Range includes both ends, so min 1 and max 3 gives any range from 1
        // to 3, chosen anew on each initiation.
        if (_randomizeFollowRange)
            _followRange = UnityEngine.Random.Range(_minFollowRange, _maxFollowRange);
        
        base.InitiateInternal();

        _owningCharacter = GetComponentInParent<Character>();
        if (_owningCharacter == null)
        {
            Debug.LogError(gameObject.name + ": Must belong to a character", gameObject);
        }
        else
        {
            _npcController = _owningCharacter.GetComponentInChildren<NPCController>();
        }
        if (_npcController == null)
        {
            Debug.LogError(gameObject.name + ": Must have an NPCController to follow targets", gameObject);
        }

        if (_enableBreadcrumbs)
        {
            _breadcrumbs = _agenda.GetComponent<Breadcrumbs>();
        }

        if (_breadcrumbs != null)
        {
            _breadcrumbs.teleportingEnabled = true;
        }
    }

    public override bool GroundedTarget()
    {
        return false;
    }

    /// <summary>
    /// A Character target with a controller and physics manager is moving unless its input
    /// direction is zero. A Rigidbody2D target is moving at speed 1 or more. Anything else counts
    /// as moving. The lookups are cached by GetTargetPosition, so before its first call this
    /// returns true.
    /// </summary>
    public override bool TargetMoving()
    {
        if (_targetCharacter != null && _targetCharacter._controller != null && _targetCharacter._physicsManager != null)
        {
            if (_targetCharacter._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) == Vector2.zero)
            {
                return false;
            }
        }
        else if (_targetRigidbody != null)
        {
            if (_targetRigidbody.velocity.sqrMagnitude < 1)
            {
                return false;
            }
        }

        return true;
    }

    public override Vector2 GetTargetPosition()
    {
        Vector2 targetPosition = base.GetTargetPosition();
        Vector3 currentPosition = _npcController.CurrentPositionOnGraph();

        bool isInDefinedZone = true;
        
        // The zone check needs the followed character's body collider, so for other targets
        // isInDefinedZone stays true and the zone limit never applies.
        if (_onlyFollowInDefinedZone && _targetCharacter != null && _targetCharacter._controller != null && _targetCharacter._physicsManager != null)
        {
            isInDefinedZone = false;
            int count = Physics2D.OverlapCollider(_targetCharacter._physicsManager._bodyCollider,_filter, _results);
            for (int i = 0; i < count; i++)
            {
                Collider2D result = _results[i];
                if (result && result.CompareTag(_zoneDefineTag))
                {
                    var startHeightPosition = new Vector2(targetPosition.x, currentPosition.y);
                    var groundCheck = Physics2D.Raycast(targetPosition, Vector2.down, _groundCheckRaycastHeight,LayerMask.GetMask("Navigation"));

                    // Records a fallback only when the point at the target's x and the NPC's
                    // height lies in the zone and Navigation ground is below the target; the
                    // target counts as in the zone either way.
                    if (result.OverlapPoint(startHeightPosition) && groundCheck.collider != null)
                    {
                        _lastValidCharacterPosition = new Vector2(groundCheck.point.x, currentPosition.y);
                        _hasLastValidCharacterPosition = true;
                    }

                    isInDefinedZone = true;
                    break;
                }
            }
        }

        if (_onlyFollowInDefinedZone && !isInDefinedZone)
        {
            // Outside the zone, the NPC heads to the last recorded spot, or stays where it is if
            // none was recorded yet.
            targetPosition = _hasLastValidCharacterPosition ? (Vector2)_lastValidCharacterPosition : (Vector2)currentPosition;
        }

        // Snaps the goal onto Navigation ground within _groundCheckRaycastHeight below it, lifted
        // by _targetGroundOffset; with no hit, the goal keeps its height.
        RaycastHit2D hit = Physics2D.Raycast(targetPosition, Vector2.down, _groundCheckRaycastHeight,LayerMask.GetMask("Navigation"));
        if (hit.collider != null)
        {
            targetPosition = hit.point + new Vector2(0, _targetGroundOffset);
        }

        // Drops the cached lookups when the active target changes so the stop checks below
        // describe the new target.
        if (_activeTarget != _cachedActiveTarget)
        {
            _cachedActiveTarget = _activeTarget;
            _targetCharacter = null;
            _targetRigidbody = null;
        }

        if (_activeTarget != null && _targetCharacter == null)
        {
            _targetCharacter = _activeTarget.GetComponent<Character>();
        }

        if (_activeTarget != null && _targetRigidbody == null)
        {
            _targetRigidbody = _activeTarget.GetComponent<Rigidbody2D>();
        }

        if (_inRangeModifier != null && _owningCharacter._physicsManager != null)
        {
            // In zone mode, outside the zone, the modifier is left as it is. With range 2 and
            // offset -0.2, it is added under distance 1.8 and removed from 1.8 on.
            if (!_onlyFollowInDefinedZone || (_onlyFollowInDefinedZone && isInDefinedZone))
            {
                if (Vector2.Distance(targetPosition, currentPosition) < _followRange + _modifierRangeOffset)
                {
                    _owningCharacter._physicsManager.AddModifier(_inRangeModifier);
                }
                else
                {
                    _owningCharacter._physicsManager.RemoveModifier(_inRangeModifier);
                }
            }
        }

        // Hysteresis, e.g. range 2 and buffer 0.5: once stopped, the NPC keeps its own position
        // while the goal stays under 2.5 away, and the flag clears only at 2.5 or more.
        if (Vector3.Distance(targetPosition, currentPosition) < _followRange + _followBufferRange)
        {
            if (_lastTimeTargetedSelf)
            {
                targetPosition = currentPosition;
            }
        }
        else
        {
            _lastTimeTargetedSelf = false;
        }

        if (_targetCharacter != null && _targetCharacter._controller != null && _targetCharacter._physicsManager != null)
        {
            // A new stop needs the goal under 1.5 away in that example and, for a character, zero
            // input direction; with neither a character nor a rigidbody, closeness alone is
            // enough.
            if (Vector2.Distance(targetPosition, currentPosition) < _followRange - _followBufferRange && _targetCharacter._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) == Vector2.zero)
            {
                targetPosition = currentPosition;
                _lastTimeTargetedSelf = true;
            }
        }
        else if (_targetRigidbody != null)
        {
            if (Vector2.Distance(targetPosition, currentPosition) < _followRange - _followBufferRange)
            {
                // A rigidbody target counts as still below speed 1, since sqrMagnitude under 1
                // means magnitude under 1.
                if (_targetRigidbody.velocity.sqrMagnitude < 1)
                {
                    targetPosition = currentPosition;
                    _lastTimeTargetedSelf = true;
                }
            }
        }
        else if (Vector2.Distance(targetPosition, currentPosition) < _followRange - _followBufferRange)
        {
            targetPosition = currentPosition;
            _lastTimeTargetedSelf = true;
        }

        return targetPosition;
    }

    protected override void TerminateInternal()
    {
        if (_breadcrumbs != null)
        {
            _breadcrumbs.teleportingEnabled = false;
        }

        if (_owningCharacter != null && _owningCharacter._physicsManager != null)
        {
            _owningCharacter._physicsManager.RemoveModifier(_inRangeModifier);
        }

        base.TerminateInternal();
    }

    /// <summary>
    /// In play mode on an active entry, draws a red circle of _followRange around the grounded base
    /// target and a cross at the computed goal; calling GetTargetPosition here runs its full logic,
    /// including modifier and stop-state updates.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (Application.isPlaying && isActive)
        {
            Vector3 targetCorrectedPosition = base.GetTargetPosition();
            RaycastHit2D hit = Physics2D.Raycast(targetCorrectedPosition, Vector2.down, _groundCheckRaycastHeight,LayerMask.GetMask("Navigation"));
            if (hit.collider != null)
            {
                targetCorrectedPosition = hit.point + new Vector2(0, _targetGroundOffset);
            }

            Vector3 agendaEntryTargetPosition = GetTargetPosition();

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(targetCorrectedPosition, _followRange);
            Gizmos.DrawLine(agendaEntryTargetPosition + new Vector3(-0.5f, 0.5f, 0), agendaEntryTargetPosition + new Vector3(0.5f, -0.5f, 0));
            Gizmos.DrawLine(agendaEntryTargetPosition + new Vector3(0.5f, 0.5f, 0), agendaEntryTargetPosition + new Vector3(-0.5f, -0.5f, 0));
        }
    }
}
