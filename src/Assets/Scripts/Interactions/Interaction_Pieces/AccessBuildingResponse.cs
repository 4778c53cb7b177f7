/*
 * Moves the interacting character into or out of a building, and also offers the same access to
 * the navigation graph as a teleport edge. When a door is set, NPCs, and other characters whose
 * unlock test passes, open it. The opened event moves the character and closes the door, and the
 * closed event switches the see-inside mask and ends the interaction. A locked door plays its
 * locked sequence and ends on the locked event. Without a door, the move, the mask switch and the
 * end all happen at once. RegenerateConnection keeps the edge it builds so that OnEnable and
 * OnDisable can switch it on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AccessBuildingResponse : InteractionResponse, NavigationGraph.IExternalSurfaceConnection
{
    /// <summary>
    /// Speed in units per second for the glide in MoveCharacterToLocation; at 60 fps each frame
    /// moves at most 50/60 ≈ 0.83 units.
    /// </summary>
    private const float ClipSpeed = 50;
    public enum AccessType
    {
        EnterBuilding,
        ExitBuilding,
    }
    [Header("Required Fields")]
    [Tooltip("Determines whether this enters or exits the building")]
    [SerializeField] private AccessType _accessType;
    [Tooltip("After entering or exiting, where will the character end up?")]
    [SerializeField] private Transform _postAccessPosition;
    [Tooltip("The building mask for entering and exiting the building")]
    [SerializeField] private SeeInsideMask _seeInsideMask;
    [Tooltip("Can NPCs find and use this building access?")]
    [SerializeField] private bool _accessibleToNPC = true;
    [Space(10)]
    [Header("Optional Fields")]
    [Tooltip("The building door that must be opened first. If defined, character will first open the door before entering")]
    [SerializeField] private BuildingDoor _buildingDoor;
    [Tooltip("Position to place pathfinding waypoint if you don't want to use the transform attached to this component.")]
    [SerializeField] private Transform _pathfindingOverridePosition;
    [Tooltip("Optional animation to play on the interacting character")]
    public string _animation;
    [Tooltip("Optional animation to play on the interacting character")]
    public bool _overrideDefaultCatAnimation;
    [Tooltip("Optional animation to play on the interacting character")]
    public string _catAnimation;
    [Tooltip("If assigned, will use this collider for the test when entered door")]
    public Collider2D _requiredGround;
    public bool _alwaysLocked;
    [Tooltip("Optional condition to make the door unlocked.")]
    public EventCondition _unlockedCondition;

    /// <summary>
    /// Last edge built by RegenerateConnection; while it is null, OnEnable and OnDisable change
    /// nothing.
    /// </summary>
    private NavigationGraph.SurfaceConnection connection;

    private void OnEnable()
    {
        if (connection != null)
        {
            connection.activeSelf = true;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (connection != null)
        {
            connection.activeSelf = false;
        }
    }

    /// <summary>
    /// Removes all three door handlers. Removing a handler that was never added does nothing, so
    /// this works whichever branch of OnInteractionStart ran.
    /// </summary>
    protected override void OnInteractionEnd()
    {
        if (_buildingDoor)
        {
            _buildingDoor.DoorOpened -= OnDoorOpenedCallback;
            _buildingDoor.DoorClosed -= OnDoorClosedCallback;
            _buildingDoor.DoorLocked -= OnDoorLockedCallback;
        }
    }

    protected override void OnInteractionStart()
    {
        // && binds tighter than ||, so the test reads NPC || (not _alwaysLocked && condition
        // holds). The condition is evaluated only for non-NPCs when _alwaysLocked is false.
        if (_buildingDoor)
        {
            //NPCs always open the door, ignore lock state
            if (interactingCharacter._characterType == CharacterType.NPC ||
                _alwaysLocked == false && _unlockedCondition.Evaluate())
            {
                // Handlers are attached before OpenDoor, so an opened event raised during that
                // call still reaches them.
                _buildingDoor.DoorOpened += OnDoorOpenedCallback;
                _buildingDoor.DoorClosed += OnDoorClosedCallback;
                _buildingDoor.OpenDoor();
                PlayCharacterAnimation();
            }
            else
            {
                // Only the locked event is hooked here, so the character is never moved and the
                // interaction ends when the locked sequence reports back.
                _buildingDoor.DoorLocked += OnDoorLockedCallback;
                _buildingDoor.PlayLockedSequence();
            }
        }
        else
        {
            // With no door, the move, the mask switch and the end all happen in this call.
            MoveCharacterToAccessLocation();
            AccessSeeInsideMask();
            InteractEnd();
        }
    }

    /// <summary>
    /// The move happens while the door is open; closing it then raises the event that finishes the
    /// access.
    /// </summary>
    private void OnDoorOpenedCallback()
    {
        MoveCharacterToAccessLocation();
        _buildingDoor.CloseDoor();
    }

    /// <summary>
    /// The mask switch and the end wait until the door has fully closed.
    /// </summary>
    private void OnDoorClosedCallback()
    {
        AccessSeeInsideMask();
        InteractEnd();
    }
    
    private void OnDoorLockedCallback()
    {
        InteractEnd();
    }

    /// <summary>
    /// Puts the feet at _postAccessPosition, then shifts the character vertically so the bottom of
    /// the body collider rests on the ground found below. For example, ground at y=2.0 and a
    /// collider bottom at y=2.3 give a shift of -0.3.
    /// </summary>
    private void MoveCharacterToAccessLocation()
    {
        interactingCharacter._physicsManager.feetPosition = _postAccessPosition.position;
        // Without this sync, the ground query would still see the collider where it stood before
        // the move.
        Physics2D.SyncTransforms();
        // When _requiredGround is set, the ground test uses that collider, as its field tooltip
        // states.
        var groundContact = _requiredGround != null ? interactingCharacter._physicsManager.GetGroundContactPoint(1000, 2, _requiredGround) : interactingCharacter._physicsManager.GetGroundContactPoint(1000, 2);
        // If no ground is found, the character stays at the raw post-access position.
        if (groundContact.collider != null)
        {
            interactingCharacter.transform.position += (groundContact.point.y - interactingCharacter._physicsManager._bodyCollider.bounds.min.y) * Vector3.up;
        }
    }

    private void AccessSeeInsideMask()
    {
        if (_seeInsideMask == null)
        {
            return;
        }
        // An unset mask was handled above; the access type alone picks enter or exit.
        if (_accessType == AccessType.EnterBuilding)
        {
            _seeInsideMask.EnterInside(interactingCharacter._behaviourManager, false);
        }
        else
        {
            _seeInsideMask.ExitInside(interactingCharacter._behaviourManager, false);
        }
    }

    /// <summary>
    /// Coroutine that glides the character to the location at ClipSpeed, snaps it to the ground,
    /// and ends the interaction only when no door is set.
    /// </summary>
    private IEnumerator MoveCharacterToLocation(Transform location)
    {
        var zAdjustedLocation = location.position;
        // Keeping the character's own z means the glide never changes depth, and only x and y must
        // reach the target.
        zAdjustedLocation.z = interactingCharacter.transform.position.z;
        // MoveTowards lands exactly on the target once it is within one step, so this equality
        // test does end the loop.
        while (interactingCharacter.transform.position != zAdjustedLocation)
        {
            interactingCharacter.transform.position = Vector3.MoveTowards(interactingCharacter.transform.position, zAdjustedLocation, ClipSpeed * Time.deltaTime);
            yield return null;
        }
        var groundContact = interactingCharacter._physicsManager.GetGroundContactPoint(1000, 4);
        if (groundContact.collider != null)
        {
            interactingCharacter.transform.position += (groundContact.point.y - interactingCharacter._physicsManager._bodyCollider.bounds.min.y) * Vector3.up;
        }
        // When a door is set, the door callbacks end the interaction instead.
        if (_buildingDoor == null)
        {
            InteractEnd();
        }
    }

    public override bool CanBeCanceledByInteraction()
    {
        // Always reports that another interaction cannot cancel this one.
        return false;
    }
    
    /// <summary>
    /// Editor validation: fills an empty mask slot with the first SeeInsideMask under the nearest
    /// BoatBuilding parent. A mask that is already set is never replaced.
    /// </summary>
    private void OnValidate()
    {
        if (_seeInsideMask == null)
        {
            var building = GetComponentInParent<BoatBuilding>();
            if (building != null)
            {
                var seeInside = building.GetComponentInChildren<SeeInsideMask>();
                if (seeInside != null)
                {
                    _seeInsideMask = seeInside;
                }
            }
        }
    }

    /// <summary>
    /// Characters tagged "Cat" play either the override clip, only if the animator has it, or
    /// Door_Enter or Door_Exit by access type. Other characters play _animation only when it is
    /// non-empty and the clip exists.
    /// </summary>
    private void PlayCharacterAnimation()
    {
        if (interactingCharacter != null && interactingCharacter.CompareTag("Cat"))
        {
            if (_overrideDefaultCatAnimation)
            {
                if (interactingCharacter._animator.GetClipByName(_catAnimation) != null)
                {
                    interactingCharacter._animator.Play(_catAnimation);
                }
            }
            else if (_accessType == AccessType.EnterBuilding)
            {
                interactingCharacter._animator.Play("Door_Enter");
            }
            else if (_accessType == AccessType.ExitBuilding)
            {
                interactingCharacter._animator.Play("Door_Exit");
            }
        }
        else if (_animation != string.Empty && interactingCharacter != null && interactingCharacter._animator.GetClipByName(_animation) != null)
        {
            interactingCharacter._animator.Play(_animation);
        }
    }
    
    /// <summary>
    /// Builds a teleport edge from this access, or from the override point, to the post-access
    /// position. Each end is cast down up to 10 units and mapped to a graph surface. It returns
    /// null if either end finds none. For example, a source at (4,5) over a floor at y=3 gives a
    /// source point of (4,3).
    /// </summary>
    public NavigationGraph.SurfaceConnection RegenerateConnection(NavigationGraph graph)
    {
        var sourcePosition = _pathfindingOverridePosition == null ? transform.position : _pathfindingOverridePosition.position;
        var destinationPosition = _postAccessPosition.position;

        // 1 << 14 is a mask that selects only layer 14.
        var sourceHit = Physics2D.Raycast(sourcePosition, Vector2.down, 10, 1 << 14);
        var destinationHit = Physics2D.Raycast(destinationPosition, Vector2.down, 10, 1 << 14);

        var sourceSurface = graph.GetSurfaceFromCollider(sourceHit.collider);
        if (sourceSurface == null)
        {
            return null;
        }
        var destinationSurface = graph.GetSurfaceFromCollider(destinationHit.collider);
        if (destinationSurface == null)
        {
            return null;
        }

        // Stored so enable and disable can toggle it; a later call replaces it.
        connection = new NavigationGraph.SurfaceConnection(NavigationGraph.SurfaceConnection.Type.Teleport, sourceSurface, destinationSurface);
        connection.sourcePoint = sourceHit.point;
        connection.destinationPoint = destinationHit.point;
        return connection;
    }
}
