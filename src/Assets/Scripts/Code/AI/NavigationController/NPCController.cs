/*
 * Drives a computer-controlled agent by turning its agenda's active entry into virtual input.
 * AICoroutine checks the active entry every physics step. It projects the entry's target down onto
 * navigation colliders and starts, updates or waits on the pathfinder. FollowPathfinderCoroutine
 * walks the resulting path one waypoint at a time, walking, jumping, running commands or opening a
 * door depending on each waypoint's incoming connection. EmergencyRecomputeCoroutine watches for
 * deadlines, wandering and landings and asks for new paths. The three coroutines share the newPath
 * flag (abandon the current waypoint), the emergencyResetTime deadline, and a projected-position
 * cache that refreshes only when the transform moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NodeGraph = NavigationGraph;

/// <summary>
/// Simple controller for the behaviour of a computer controlled AI agent.
/// </summary>
public class NPCController : BaseController, BasePathfinder.IAgent {

	#region Unity Parameters Definition

	/// <summary>
	/// Inspector-tuned values read by the coroutines and by NPCSurfaceConnectionFilter.
	/// </summary>
	[Serializable]
    public class Parameters {
		/// <summary>
		/// Serves as the general arrival radius: agenda target checks, waypoint following, door
		/// traversal, InRangeOfPosition and the end-of-route test all compare against it.
		/// </summary>
		[Tooltip("How close in world space the agentPosition must be to consider itself having reached it's current waypoint")]
	    public float waypointAccuracy = 1f;
		/// <summary>
		/// Used as the stop radius when a waypoint's incoming connection is no longer active in the
		/// graph, and as the tolerance for ending a completed path when the pathfinder holds no
		/// path.
		/// </summary>
		[Tooltip("How close to approach a broken waypoint. This should be larger so the agent doesn't fall off a cliff")]
	    public float brokenWaypointAccuracy = 5f;
		/// <summary>
		/// CanMakeJump requires the rise to be strictly below this. With the default, a jump from
		/// y=0 to y=2 is rejected, while one from y=0 to y=-3 passes the vertical test.
		/// </summary>
		[Tooltip("How high can this controller jump? If a jump node is taller than this, it will not use it")]
        public float verticalJumpRange = .001f;
        /// <summary>
        /// Compared with the absolute horizontal gap of a jump connection. At the default of 0,
        /// only jumps with no horizontal offset pass.
        /// </summary>
        [Tooltip("How far can this controller jump? If a jump node is farther than this it will not use it")]
        public float horizontalJumpRange;
		/// <summary>
		/// AICoroutine compares this against the time of the last PathRecomputed event when the
		/// pathfinder is navigating but holds no path.
		/// </summary>
		[Tooltip("If we failed to find a path, how long until we retry?")]
		public float retryPathfindingPeriod = 1f;
		/// <summary>
		/// Connection types listed here are rejected by NPCSurfaceConnectionFilter.Pass, whatever
		/// the jump range.
		/// </summary>
		[EnumSelectionField]
		public List<NodeGraph.SurfaceConnection.Type> doNotUseTypes = new List<NodeGraph.SurfaceConnection.Type>();
		/// <summary>
		/// Added to DistanceBetweenWaypoints in EmergencyRecomputeCoroutine. For example, waypoints
		/// 4 apart with the default of 10 request a recompute once the agent is more than 14 from
		/// its current waypoint.
		/// </summary>
		[Tooltip("How much farther than the distance between waypoints can we be from our next waypoint before recomputing?")]
		public float maxWaypointWanderRange = 10f;
		/// <summary>
		/// When true, EmergencyRecomputeCoroutine skips the deadline-based teleport to the raw
		/// destination.
		/// </summary>
		public bool TEMPDisableEmergency;
	}
	/// <summary>
	/// Inspector references. agenda supplies destinations and the character, physicsManager
	/// supplies the body collider, velocity and feet position, and pathfinder produces the paths.
	/// </summary>
	[Serializable]
    public class Components {
		public Agenda agenda;
		public PhysicsManager physicsManager;
		public BasePathfinder pathfinder;
	}

	/// <summary>
	/// Gizmo toggles; only OnDrawGizmosSelected reads them.
	/// </summary>
	[Serializable]
	public class EditorPreferences {
		public bool showJumpRange;
		public bool showCurrentPath;
		public bool showProjectedPosition;
	}

	#endregion

	#region Instance Variables

	public Parameters _parameters;
    public Components _components;
    public EditorPreferences _editorPrefs;
	/// <summary>
	/// Found on a parent in Awake. When it is present, jumps force-ignore one-way colliders in
	/// their way. Jump end, the Jump branch, the emergency teleport and OnDisable each release
	/// those colliders again.
	/// </summary>
	private OneWayPlatformManager _cachedManager;
	#endregion

	#region Auto-Properties

	// The current path being followed
	public BasePathfinder.Path currentlyFollowing { get; private set; }

    #endregion

    #region Accounting Fields

    /// <summary>
    /// Static, so every instance shares it. Its contents are valid only until the next non-alloc
    /// cast or Cast call overwrites them.
    /// </summary>
    protected static RaycastHit2D[] _hitBuffer = new RaycastHit2D[10];
    /// <summary>
    /// Colliders this agent has asked _cachedManager to force-ignore. They must be passed to
    /// StopForceIgnoreCollider before the list is cleared.
    /// </summary>
    private List<Collider2D> ignoredColliders = new List<Collider2D>();

	/// For pathfinding cache
	private Vector3 _currentNavDestination;
	/// The raw world space position of current destination
	private Vector3 _currentRawDestination;
	/// <summary>
	/// Created in Awake and returned by SurfaceConnectionFilter, so it is null until Awake runs.
	/// </summary>
	private NPCSurfaceConnectionFilter filter;
	/// <summary>
	/// The agenda entry the current destination was projected for. A different active entry forces
	/// AICoroutine to project again.
	/// </summary>
	private BaseAgendaEntry _currentFollowedEntry;
	/// <summary>
	/// Set from the projected destination collider in AICoroutine and looked up again from
	/// lastCachedDestinationCollider after the graph regenerates.
	/// </summary>
	private NodeGraph.Surface _currentDestinationSurface;

	/// <summary>
	/// Downward cast length, measured from half a unit above an agenda target, used when projecting
	/// that target onto navigation colliders.
	/// </summary>
	private static float agendaTargetToNavCastRange = 100f;
	
	/// <summary>
	/// Returns the feet position projected onto the navigation collider under the body, or the body
	/// center when there is none, refreshing the cache first if the transform moved.
	/// </summary>
	public virtual Vector3 CurrentPositionOnGraph() {
		UpdateNavCacheIfPositionChanged();
		return lastCachedPositionProj;
	}

	/// <summary>
	/// Not recomputed here. AICoroutine sets it to the target's projection point whenever it picks
	/// a new destination.
	/// </summary>
	public virtual Vector3 CurrentDestinationOnGraph() {
		return _currentNavDestination;
	}

	public virtual NodeGraph.Surface CurrentSurface() {
		UpdateNavCacheIfPositionChanged();
		return lastCachedSurface;
	}

	public virtual NodeGraph.Surface CurrentDestinationSurface() {
		return _currentDestinationSurface;
	}
	
	/// <summary>
	/// Returns the filter created in Awake, which removes jump connections out of range and any
	/// types in doNotUseTypes.
	/// </summary>
	public virtual IFilterer<NavigationGraph.SurfaceConnection> SurfaceConnectionFilter() {
		return filter;
	}

	/// <summary>
	/// Dirty key for the cache. UpdateNavCacheIfPositionChanged recomputes only when
	/// transform.position differs from this value.
	/// </summary>
	private Vector3 lastCachedPositionRaw = Vector3.zero;
	private Vector3 lastCachedPositionProj = Vector3.zero;
	private Collider2D lastCachedNavCollider;
	private Collider2D lastCachedDestinationCollider;
	private NavigationGraph.Surface lastCachedSurface;

	/// <summary>
	/// Collider from the last upward nav cast. PathRecomputedCallback compares it against waypoint
	/// surfaces.
	/// </summary>
	protected Collider2D CurrentNavigationCollider() {
		UpdateNavCacheIfPositionChanged();
		return lastCachedNavCollider;
	}

	/// <summary>
	/// Updates navigation cache if the position of this agent has changed.
	/// </summary>
	protected void UpdateNavCacheIfPositionChanged() {
		// Unity's Vector3 comparison is approximate, so movements below its tolerance reuse the
		// cached projection.
		if (this.transform.position != lastCachedPositionRaw) {
			UpdateNavCache();
		}
	}
	/// <summary>
	/// Updates the Projected position of this agent
	/// </summary>
	protected virtual void UpdateNavCache() {
		// Casts a thin box upward from the bottom center of the body collider across nearly its
		// full height, on the NAVIGATION layer only. The hit point becomes the projected position.
		// For example, with feet at y=2 and a body 1.5 tall, a nav edge at y=2.1 is found and
		// (center, 2.1) is cached.
		float feetPosition = _components.physicsManager._bodyCollider.bounds.min.y;
		float castDistanceFromFeet = _components.physicsManager._bodyCollider.bounds.size.y - .00051f;
		float center = _components.physicsManager._bodyCollider.bounds.center.x;
		// The previous collider is kept so the graph surface lookup below runs only when the
		// collider under the agent changes.
		Collider2D lastCache = lastCachedNavCollider;
		Vector2 fixedPositionRaw = new Vector2(center, feetPosition);
		// Raycast to get the surface we are on
		RaycastHit2D hit = Physics2D.BoxCast(fixedPositionRaw, new Vector2(.25f, .001f), 0, Vector2.up,
			castDistanceFromFeet, 1 << (int)LayerType.NAVIGATION);
		if (hit.collider != null) {
			fixedPositionRaw = hit.point;
			lastCachedNavCollider = hit.collider;
		} else {
			// With nothing under the feet, the position falls back to the body center and the
			// collider is cleared, so the change test below resolves the surface again.
			fixedPositionRaw = _components.physicsManager._bodyCollider.bounds.center;
			lastCachedNavCollider = null;
		}
		
		// When the collider is unchanged, the surface is not looked up again, so callers that need
		// a fresh surface, such as OnEnable and NavigationGraphRegeneratedCallback, do the lookup
		// themselves.
		if (lastCache != lastCachedNavCollider) {
			lastCachedSurface  = GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(lastCachedNavCollider);
		}

		lastCachedPositionProj = fixedPositionRaw;
		// Recorded last, so calls made while the transform stays put return the values computed
		// above.
		lastCachedPositionRaw = transform.position;
	}

	#endregion

    #region Behaviour Callbacks


    /// <summary>
    /// The agenda subscription lasts for the component's lifetime and is removed in OnDestroy. The
    /// pathfinder and graph subscriptions follow enable and disable instead.
    /// </summary>
    protected virtual void Awake() {
	    useVirtualInput = true;
	    filter = new NPCSurfaceConnectionFilter(this);
		_cachedManager = GetComponentInParent<OneWayPlatformManager>();
	    _components.agenda.AgendaEntryChanged += AgendaEntryChangedCallback;
    }
    private void OnDestroy() {
	    _components.agenda.AgendaEntryChanged -= AgendaEntryChangedCallback;
    }

    /// <summary>
    /// Stops coroutines first so that enabling again never runs two AI loops at once, and disarms
    /// the emergency deadline before the loops start.
    /// </summary>
    protected override void OnEnable() {
        StopAllCoroutines();
        base.OnEnable();
	    emergencyResetTime = -1f;
		if (GameUtil.PathfinderManager != null) {
			GameUtil.PathfinderManager.globalNavigationGraph.GraphRegenerated += NavigationGraphRegeneratedCallback;

		    UpdateNavCache();
		    // Looked up explicitly because UpdateNavCache skips the lookup when the collider
		    // matches the cached one, which would leave a surface from before the disable.
		    lastCachedSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(lastCachedNavCollider);
		}
		// AICoroutine starts FollowPathfinderCoroutine and EmergencyRecomputeCoroutine itself, so
		// all three are stopped together by StopAllCoroutines.
		StartCoroutine(AICoroutine());
	    _components.pathfinder.PathRecomputed += PathRecomputedCallback;
    }

    /// <summary>
    /// Releases every held input, forgets the path and destination, stops the pathfinder and
    /// releases any force-ignored one-way colliders, so the agent stops cleanly and starts from
    /// scratch when enabled again.
    /// </summary>
    protected virtual void OnDisable() {
	    _components.pathfinder.PathRecomputed -= PathRecomputedCallback;
	    if (_components.agenda.character != null) {
		    _components.agenda.character._behaviourManager.pathfindingWaypoint = null;
	    }
		StopAllCoroutines();
        SetVirtualDirection(Vector2.zero);
        SetVirtualDirectionImmediate(Vector2.zero);
        ReleaseVirtualAction(InputType.INTERACT_OPEN_DOOR);
		ReleaseVirtualAction(InputType.JUMP);
		if (GameUtil.PathfinderManager != null) {
			GameUtil.PathfinderManager.globalNavigationGraph.GraphRegenerated -= NavigationGraphRegeneratedCallback;
		}
	    currentlyFollowing = null;
	    // With MaxValue here, the distance test in AICoroutine always exceeds waypointAccuracy
	    // after enabling again, which forces a fresh projection and path.
	    _currentRawDestination = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		_currentDestinationSurface = null;
	    lastCachedDestinationCollider = null;
		_components.pathfinder.StopPathfinding();
		if (_cachedManager != null) {
			// Null entries are skipped because a listed collider may have been destroyed while
			// ignored.
			foreach(Collider2D col in ignoredColliders) {
				if (col == null)
					continue;
				_cachedManager.StopForceIgnoreCollider(col);
			}
			ignoredColliders.Clear();
		}
    }

	/// <summary>
	/// Regeneration can replace surface objects, so both the agent's surface and the destination
	/// surface are looked up again from the cached colliders.
	/// </summary>
	private void NavigationGraphRegeneratedCallback(NavigationGraph graph) {
		UpdateNavCache();
		lastCachedSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(lastCachedNavCollider);
		if (lastCachedDestinationCollider != null) {
			_currentDestinationSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(lastCachedDestinationCollider);
		}
	}
	
	/// <summary>
	/// Casts a thin box down from just above the target on the NAVIGATION layer. It keeps the first
	/// usable hit, but switches to a hit on the agent's own surface when that hit is within .2
	/// vertically of the first one. It returns a default hit with a null collider when nothing
	/// usable is found.
	/// </summary>
	protected virtual RaycastHit2D ProjectTargetOntoGraph(Vector3 targetCurrentPosition, bool allowVerticalSurfaces = false) {
		// Starting half a unit higher lets a target standing on, or slightly sunk into, a surface
		// still hit it.
		targetCurrentPosition.y += .5f;
		// Raycast to get the surface our agenda's target is on
		int hitCount = Physics2D.BoxCastNonAlloc(targetCurrentPosition, new Vector2(.25f, .001f), 0, Vector2.down, _hitBuffer,
			agendaTargetToNavCastRange, 1 << (int)LayerType.NAVIGATION);
		RaycastHit2D foot = new RaycastHit2D();
		for (int i = 0; i < hitCount; i++) {
			// Pretend ignore vertical surfaces, they don't make the good destinations
			if (!allowVerticalSurfaces && _hitBuffer[i].collider != null && _hitBuffer[i].collider is EdgeCollider2D) {
				EdgeCollider2D edgeCollider = _hitBuffer[i].collider as EdgeCollider2D;
				// Ignore terrain hits and vertical surfaces
				if (edgeCollider.pointCount == 2) {
					// A two-point edge counts as vertical when its direction is within about 25.8
					// degrees of straight up or down (|dot| > .9). An edge from (0,0) to (0,3) is
					// skipped, while one from (0,0) to (3,0) is kept.
					if (Mathf.Abs(Vector2.Dot((edgeCollider.points[1] - edgeCollider.points[0]).normalized, Vector2.up)) > .9f) {
						_hitBuffer[i] = new RaycastHit2D();
						continue;
					}
				}
			}
			// RaycastHit2D converts to true only when it has a collider, so this takes the first
			// surviving hit.
			if (!foot && _hitBuffer[i]) foot = _hitBuffer[i];
			if (CurrentSurface() != null && _hitBuffer[i].collider == CurrentSurface().collider) {
				// Example: the first hit is on another platform at y=5. A current-surface hit at
				// y=5.1 replaces it and ends the search, but one at y=1 does not.
				if (!foot.collider || Mathf.Abs(_hitBuffer[i].point.y - foot.point.y) < .2f) {
					foot = _hitBuffer[i];
					break;
				}
			}
		}
		return foot;
	}

	/// <summary>
	/// When the agenda switches entries, an entry whose target is already within waypointAccuracy
	/// of the agent is marked reached at once. Entries that cannot be projected are left to
	/// AICoroutine.
	/// </summary>
	private void AgendaEntryChangedCallback(BaseAgendaEntry entry) {
		RaycastHit2D foot = ProjectTargetOntoGraph(entry.GetTargetPosition(), entry._AllowVerticalSurfaces);
		if (foot.collider == null) {
			// This is an entry we cant use
			return;
		}
		if (Vector2.Distance(foot.point, CurrentPositionOnGraph()) <= _parameters.waypointAccuracy) {
			entry.HasReachedTargetPosition();
			// Setting this flag stops FollowPathfinderCoroutine from calling
			// HasReachedTargetPosition a second time for the same destination.
			markedAgendaComplete = true;
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// The autopilot coroutine. Executes continuously unless the component is
	/// disabled. Repeatedly detects when the autopilot should be activated or
	/// deactivated. When it should be enabled, it will attempt to pathfind
	/// to the current destination.
	/// </summary>
	protected virtual IEnumerator AICoroutine() {
		// One WaitForFixedUpdate instance is reused for every yield, so each iteration runs once
		// per physics step.
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		StartCoroutine(FollowPathfinderCoroutine());
		StartCoroutine(EmergencyRecomputeCoroutine());

		while (true) {
			yield return _waitForFixedUpdate;
			// We don't have an agenda or target, dont calculate anything
			if (_components.agenda == null || _components.agenda.activeEntry == null) {
				// With no agenda we can't have any destination.
				// Stop pathfinding or we will go back to the last place we were in the agenda
				if (_components.pathfinder.navigating) {
					_components.pathfinder.StopPathfinding();
				}
				continue;
			}

			// The position we sit at after projecting onto our surface we are supposed to be at.
			Vector3 targetPosition = _components.agenda.activeEntry.GetTargetPosition();

			// A grounded target forbids stopping on a ladder, so FollowPathfinderCoroutine calls
			// GetOffLadder when the route ends.
			_canStopOnLadder = !_components.agenda.activeEntry.GroundedTarget();

			// Sit inside and wait until you need to get to your next destination
			if (Vector3.Distance(targetPosition, CurrentPositionOnGraph()) <= _parameters.waypointAccuracy) {
				// Disarming the deadline keeps EmergencyRecomputeCoroutine from teleporting the
				// agent while it waits at its target.
				emergencyResetTime = -1f;
				// Reset our pathfinding
				if (_components.pathfinder.navigating) {
					_components.pathfinder.StopPathfinding();
					// newPath makes FollowPathfinderCoroutine and its sub-coroutines abandon the
					// current waypoint at their next check.
					newPath = true;
				}
				if (!_components.agenda.activeEntry.isAtPosition) {
					_components.agenda.activeEntry.HasReachedTargetPosition();
					markedAgendaComplete = true;
				}
			} else {
				// Moving away from a reached target while a route is active tells the entry it was
				// left.
				if (_components.pathfinder.navigating) {
					if (_components.agenda.activeEntry.isAtPosition) {
						this._components.agenda.activeEntry.LeftTargetPosition();
					}
				}

				// Pathfinder stuff
				// We dont need a new path if our destination ( from the agenda is the same as our last destination
				// The entry has no changed
				// OR the entry may have changed but the target position is the same ( enforced by AgendaEntryChanged() listener at top of code base )
				// But if our target is a moving target, our raw destination may not have been updated recently, so force a new path
				if (Vector3.Distance(targetPosition, _currentRawDestination) > _parameters.waypointAccuracy
				    || _currentFollowedEntry != _components.agenda.activeEntry
				    || _components.agenda.activeEntry.TargetMoving()) {
					// If the target cannot be projected, nothing is updated and the same test runs
					// again on the next physics step.
					RaycastHit2D foot = ProjectTargetOntoGraph(targetPosition, _components.agenda.activeEntry._AllowVerticalSurfaces);
					if (foot.collider != null) {

						_currentDestinationSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(foot.collider);
						lastCachedDestinationCollider = foot.collider;
						_currentFollowedEntry = _components.agenda.activeEntry;
						_currentRawDestination = targetPosition;
						_currentNavDestination = foot.point;
						// Cleared so arrival can be reported again for the new destination.
						markedAgendaComplete = false;
						// We are already mid-navigation
						if (_components.pathfinder.navigating) {
							// If the target is on the final surface of our current path
							if (currentlyFollowing != null && foot.collider == currentlyFollowing.last.surface.collider) {
								// If the target stays on the final surface, only the end waypoint
								// moves and the deadline is renewed. A path distance of 10 gives
								// now plus 15 s; a distance of 2 gives 3 s, which is raised to the
								// 5 s floor.
								currentlyFollowing.UpdateDestinationWaypoint(this);
								emergencyResetTime = Time.time + (currentlyFollowing.distance * secondsUpperBoundPerDistance);
								emergencyResetTime = Mathf.Max(emergencyResetTime, Time.time + 5f);
								// Waiting out the search keeps the loop from issuing another
								// request before this one finishes.
								while (_components.pathfinder.searching) {
									yield return _waitForFixedUpdate;
								}
							} else {
								_components.pathfinder.UpdatePathfinding();
								while (_components.pathfinder.searching) {
									yield return _waitForFixedUpdate;
								}
							}
						} else {
							// Starts a search with this controller as the IAgent, which supplies
							// positions, surfaces and the connection filter.
							_components.pathfinder.StartPathfinding(this);
							while (_components.pathfinder.searching) {
								yield return _waitForFixedUpdate;
							}
						}
					}
				} else {
					// We dont need a new path; do we have a path at all?
					if (_components.pathfinder.navigating) {
						// Do we need to generate a new path?
						if (_components.pathfinder.currentPath == null) {
							// Retries are throttled. For example, if the last search completed at
							// t=12 and the period is 1, the retry waits until t=13.
							if(!_components.pathfinder.searching) {
								if (Time.time >= lastSearchCompleteTime + _parameters.retryPathfindingPeriod) {
									_components.pathfinder.UpdatePathfinding();
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Waits for the pathfinder to hold a path, then walks it one waypoint at a time through
	/// NavigateToNextWaypoint until the path runs out or newPath is raised. After that it checks
	/// for arrival and stops pathfinding.
	/// </summary>
	protected virtual IEnumerator FollowPathfinderCoroutine() {
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		while (true) {
			yield return _waitForFixedUpdate;
			if (_components.pathfinder.currentPath == null) {
				SetVirtualDirection(Vector2.zero);
				// Attempt again
				while (_components.pathfinder.currentPath == null) {
					yield return _waitForFixedUpdate;
				}
			}
			// Get ready for a new path
			currentlyFollowing = _components.pathfinder.currentPath;
			// The path's cursor is reset and advanced once here, and the loop condition advances
			// it again before each waypoint. The loop ends when Forward returns false.
			currentlyFollowing.Reset();
			// Cleared after adopting the path, so a newPath raised before this point counts as
			// handled by this path.
			newPath = false;
			// The deadline allows 1.5 s per unit of path distance, with at least 5 s. A distance
			// of 8 gives 12 s; a distance of 1 gives 5 s.
			emergencyResetTime = Time.time + (_components.pathfinder.currentPath.distance * secondsUpperBoundPerDistance);
			emergencyResetTime = Mathf.Max(emergencyResetTime, Time.time + 5f);
			currentlyFollowing.Forward();
			while (!newPath && currentlyFollowing.Forward()) {
				// Exposes the waypoint being approached to the character's behaviour manager; it
				// is cleared once the loop exits.
				_components.agenda.character._behaviourManager.pathfindingWaypoint = currentlyFollowing.current;
				yield return StartCoroutine(NavigateToNextWaypoint());

				if (newPath) {
					// We recomputed our waypoint and now we must start back at the front
					if (currentlyFollowing == null) {
						break;
					}
					currentlyFollowing.Forward();
					break;
				}
			}
			// We were not told to retry, so drop our current path
			if (!newPath)
				currentlyFollowing = null;
			_components.agenda.character._behaviourManager.pathfindingWaypoint = null;
			// Arrival counts against either the projected destination or the raw agenda target.
			if (Vector2.Distance(CurrentPositionOnGraph(), CurrentDestinationOnGraph()) <= _parameters.waypointAccuracy
			 || Vector2.Distance(CurrentPositionOnGraph(), _currentRawDestination) <= _parameters.waypointAccuracy) {
				emergencyResetTime = -1f;
				_components.pathfinder.StopPathfinding();


				// Need to get off our ladder cause were paused at the end of our route
				if (!_canStopOnLadder) {
					yield return StartCoroutine(GetOffLadder());
				}
				// We targeted that agenda entry
				if (_currentFollowedEntry != null && _currentFollowedEntry == _components.agenda.activeEntry && !markedAgendaComplete) {
					_components.agenda.activeEntry.HasReachedTargetPosition();
					markedAgendaComplete = true;
				}
				SetVirtualDirection(Vector2.zero);
			}
		}
	}

    /// <summary>
    /// Chooses how to reach the current waypoint from its incoming connection. An inactive
    /// connection is approached with brokenWaypointAccuracy and then abandoned. Null or Physical
    /// connections are walked. Command, Jump and Teleport connections are approached at their
    /// source point and then run commands, jump or open a door. Each branch checks newPath after
    /// its approach.
    /// </summary>
    protected virtual IEnumerator NavigateToNextWaypoint() {
		
	    if (currentlyFollowing.current.incomingConnection != null &&
	        !(currentlyFollowing.current.incomingConnection.isActiveInGraph)) {
		    yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.incomingConnection.sourcePoint,
			    _parameters.brokenWaypointAccuracy));
		    // Setting newPath ends the waypoint loop, so FollowPathfinderCoroutine takes up the
		    // pathfinder's current path again.
		    newPath = true;
	    }
	    else if (currentlyFollowing.current.incomingConnection == null ||
	             currentlyFollowing.current.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Physical) {
		    yield return StartCoroutine(MoveToCurrentNode());
			if (newPath)
				yield break;
			// When the next hop is a Teleport, the agent first leaves any ladder, aiming at this
			// waypoint's position rather than the final destination.
			if (currentlyFollowing.next != null 
			    && currentlyFollowing.next.incomingConnection != null 
			    && currentlyFollowing.next.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Teleport)
			    yield return StartCoroutine(GetOffLadder(currentlyFollowing.current.position));
	    }
	    else if (currentlyFollowing.current.incomingConnection.type ==
	             NavigationGraph.SurfaceConnection.Type.Command) {
		    // The source point is approached almost exactly and direction is zeroed, so the
		    // commands start from a standstill.
		    yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.incomingConnection.sourcePoint, .001f));
		    SetVirtualDirection(Vector2.zero);
		    if (newPath)
			    yield break;
		    yield return StartCoroutine(ExecuteCommandsOnCurrentNode());
	    }
	    else if (currentlyFollowing.current.incomingConnection.type ==
	             NavigationGraph.SurfaceConnection.Type.Jump) {
		    yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.incomingConnection.sourcePoint, .01f));
		    SetVirtualDirection(Vector2.zero);
		    if (newPath)
			    yield break;
			yield return StartCoroutine(Jump(currentlyFollowing.current.incomingConnection.inputDirection));
			// Releases any one-way colliders still listed after the jump coroutine returns.
			if (_cachedManager != null) {
				foreach(Collider2D col in ignoredColliders) {
					if (col == null)
						continue;
					_cachedManager.StopForceIgnoreCollider(col);
				}
				ignoredColliders.Clear();
			}
	    }
	    else if (currentlyFollowing.current.incomingConnection.type ==
	             NavigationGraph.SurfaceConnection.Type.Teleport) {
		    yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.incomingConnection.sourcePoint, .05f));
		    SetVirtualDirection(Vector2.zero);
		    if (newPath)
			    yield break;
		    yield return StartCoroutine(OpenDoor());
	    }
	}

	/// <summary>
	/// Zeroes both the smoothed and the immediate virtual direction, plus velocity and external
	/// force, so no leftover motion carries into the next action.
	/// </summary>
	protected void FullStop() {
        SetVirtualDirectionImmediate(Vector2.zero);
        _components.physicsManager.ChangeVelocityInternal(Vector2.zero);
        _components.physicsManager.externalForce = Vector2.zero;
        SetVirtualDirection(Vector2.zero);
	}

	/// <summary>
	/// 2D distance against waypointAccuracy; z is ignored.
	/// </summary>
	protected bool InRangeOfPosition(Vector3 position) {
		return Vector2.Distance(CurrentPositionOnGraph(), position) <= _parameters.waypointAccuracy;
	}

    /// <summary>
    /// Steers horizontally toward position in two phases: first until within waypointAccuracy, then
    /// on past it until the x offset changes sign. marginOfError is used only for the initial early
    /// exit. Example: from x=0 to a target at x=3, the agent pushes right until roughly x=2, then
    /// keeps pushing until x passes 3.
    /// </summary>
    protected virtual IEnumerator MoveToPosition(Vector3 position, float marginOfError = .001f) {
        Vector2 moveDirection;
        WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
        moveDirection = position - CurrentPositionOnGraph();
	    // y is zeroed so the agent never steers vertically here.
	    moveDirection.y = 0;
        if (Mathf.Abs(moveDirection.x) < marginOfError) {
            yield break;
        }
        SetVirtualDirection(moveDirection.normalized);
        while (!newPath && !InRangeOfPosition(position)) {
	        // While airborne, the agent stops steering and only faces the navigation destination.
	        if (_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour) {
		        SetVirtualDirection(Vector2.zero);
		        _components.agenda.character.FaceTowardsPosition(_currentNavDestination);
	        } else {
		        SetVirtualDirection(moveDirection.normalized);
	        }

	        yield return _waitForFixedUpdate;
        }
        if (newPath) {
            yield break;
        }
		// Overcome drift
		var movingToward = true;
		do {
			if (_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour) {
				SetVirtualDirection(Vector2.zero);
				// Being airborne at any point in this phase makes the final step request a
				// recompute instead of snapping.
				movingToward = false;
				_components.agenda.character.FaceTowardsPosition(_currentNavDestination);
			} else {
				SetVirtualDirection(moveDirection.normalized);
			}

			yield return _waitForFixedUpdate;
			if (newPath) {
				yield break;
			}
        } while (Mathf.Sign(moveDirection.x) == Mathf.Sign(position.x - CurrentPositionOnGraph().x));
        // Ending close and grounded snaps the feet onto solid ground under the target. Otherwise
        // the agent has been displaced, so a recompute is requested and newPath is raised.
        if (((Vector2) (position - CurrentPositionOnGraph())).magnitude <= _parameters.waypointAccuracy && movingToward) {
	        ContactFilter2D filter = new ContactFilter2D();
	        filter.SetLayerMask((1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
	        filter.useTriggers = false;
	        RaycastHit2D bestHit = new RaycastHit2D();
	        // Short cast from .01 above the target down .5 units against LEVEL_BOUND and
	        // PASSTHROUGH colliders, ignoring triggers.
	        if (Physics2D.Raycast((Vector2) position + new Vector2(0, .01f), Vector2.down, filter, _hitBuffer, .5f) > 0) {
		        bestHit = _hitBuffer[0];
	        }

	        if (bestHit.collider != null) {
		        _components.physicsManager.feetPosition = bestHit.point;
	        }
        } else {
	        // We got displaced really bad, just get back to code
	        _components.pathfinder.UpdatePathfinding();
	        newPath = true;
        }

        SetVirtualDirection(Vector2.zero);
	}

	/// <summary>
	/// Walks toward the current waypoint. When it lies steeply above or below, it first lines up
	/// under or over the previous waypoint. When this is the last waypoint and the target is still,
	/// it ends with a precise approach and a full stop.
	/// </summary>
	protected virtual IEnumerator MoveToCurrentNode() {
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		Vector2 fullVectorDifference = currentlyFollowing.current.position - CurrentPositionOnGraph();
		// Perform a precision approach to the previous waypoint when the next one is steeply above or below
		if (Mathf.Abs(fullVectorDifference.normalized.y) >= .8f && currentlyFollowing.previous != null) {
			if (!_usedPrecisionApproachLastTime) {
				if (!(_components.agenda.character._behaviourManager._lastBehaviour is PlayerLadderBehaviour)) {
					yield return StartCoroutine(MoveToPosition(currentlyFollowing.previous.position));
				}

				_usedPrecisionApproachLastTime = true;
			}
		} else {
			_usedPrecisionApproachLastTime = false;
		}

		while (!newPath && Vector2.Distance(CurrentPositionOnGraph(), currentlyFollowing.current.position) >
		       _parameters.waypointAccuracy) {
			Vector2 secondVectorDifference = currentlyFollowing.current.position - CurrentPositionOnGraph();
			// Just continue jumping up the platform until we reach it
			if (Mathf.Abs(secondVectorDifference.normalized.y) < .9f) {
				secondVectorDifference.y = 0;
			}

			SetVirtualDirection(secondVectorDifference);
			if (_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour) {
				SetVirtualDirection(Vector2.zero);
				_components.agenda.character.FaceTowardsPosition(_currentNavDestination);
			}

			yield return _waitForFixedUpdate;

			// Ends early when the pathfinder holds no path, this path is completed, and the agent
			// is within brokenWaypointAccuracy of the waypoint.
			if (_components.pathfinder.currentPath == null && currentlyFollowing.completed &&
			    Vector3.Distance(CurrentPositionOnGraph(), currentlyFollowing.current.position) <=
			    _parameters.brokenWaypointAccuracy) {
				// We didn't have a path at the end of our journey and we are close to the end of it
				// Within the threshold that we are okay stopping on a broken edge
				break;
			}
		}

		// A final, more accurate, move to the final position in the entire agenda, not just for our route
		// We care about accuracy here
		if (currentlyFollowing.next == null && !_components.agenda._activeEntry.TargetMoving()
		                                    && !(_components.agenda.character._behaviourManager._lastBehaviour is
			                                    IdleBehaviour)) {
			// Only on the route's last waypoint, with a stationary target and the agent not idle,
			// does it spend time on an exact approach.
			yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.position));
			FullStop();
		}
	}

    /// <summary>
    /// When a one-way manager exists, the body's cast between the takeoff and landing heights finds
    /// colliders to force-ignore for the flight. Then it presses jump and waits up to .5 s to
    /// become airborne. If airborne, it holds jump while rising and waits to land; otherwise it
    /// releases jump and asks for a recompute. Afterward, ignored colliders are released, and a
    /// miss of the waypoint drops the path and waits for a new one.
    /// </summary>
    protected virtual IEnumerator Jump(Vector2 direction) {
	    WaitForFixedUpdate _waitFixedForUpdate = new WaitForFixedUpdate();
	    // If we have a cached manager, we are likely jumping through a oneway ceiling
	    // Jump through the ceiling & allow for passing through it on the way up
		ignoredColliders.Clear();
		if (_cachedManager != null) {
			// Find the point on the platform ontop of the other platform
			currentlyFollowing.Backward();
			Vector3 startPosition = currentlyFollowing.current.position;
			currentlyFollowing.Forward();

			ContactFilter2D filter = new ContactFilter2D();
			filter.SetLayerMask((1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
			filter.useTriggers = false;
			RaycastHit2D upperChange = new RaycastHit2D();
			RaycastHit2D lowerChange = new RaycastHit2D();
			if (Physics2D.Raycast(startPosition, Vector2.down, filter, _hitBuffer, 5f) > 0) {
				upperChange = _hitBuffer[0];
			}
			if (Physics2D.Raycast(currentlyFollowing.current.position, Vector2.down, filter, _hitBuffer, 5f) > 0) {
				lowerChange = _hitBuffer[0];
			}
			if (lowerChange.collider != null) {
				Vector3 castDirection = direction.y >= 0 ? Vector2.up : Vector2.down;
				// The cast length is the height gap plus a margin. For example, a takeoff surface
				// at y=5 and a landing at y=2 going up gives 3 + 10 = 13.
				float addition = direction.y >= 0 ? 10f : 1.5f;
				int hits = _components.physicsManager._bodyCollider.Cast(castDirection, filter, _hitBuffer,
					Mathf.Abs(lowerChange.point.y - upperChange.point.y) + addition);
				for (int i = 0; i < hits; i++) {
					// Ignore our landing collider and our "upper change" collider (All other one ways are set for forceignore)
					if (_hitBuffer[i].collider == lowerChange.collider) {
						if (direction.y < 0)
							break;
						else
							continue;
					}
					if (_hitBuffer[i].collider == upperChange.collider || _hitBuffer[i].collider == null)
						continue;
					_cachedManager.ForceIgnoreCollider(_hitBuffer[i].collider);
					ignoredColliders.Add(_hitBuffer[i].collider);
				}
			}
		}

		if (_cachedManager == null)
			Debug.Log("No cached manager, may get stuck on terrain");
        FullStop();
        SetVirtualDirection(direction);
	    PressVirtualAction(InputType.JUMP);
		
		// Two physics steps pass before the airborne check, and the .5 s limit counts from after
		// them.
		yield return _waitFixedForUpdate;
		yield return _waitFixedForUpdate;
		var jumpWaitStart = Time.time;
		var waitTime = .5f;
		while (!(_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour)) {
			if (Time.time - jumpWaitStart >= waitTime) {
				break;
			}
			yield return _waitFixedForUpdate;
		}

		if (Time.time - jumpWaitStart < waitTime) {
			// Jump stays held while rising, and grabbing a ladder ends the hold early.
			while (_components.physicsManager.velocity.y > 0) {
				yield return _waitFixedForUpdate;
				if (_components.agenda.character._behaviourManager.HasBehaviourFlags(BehaviourFlag.ON_LADDER))
					break;
			}

			ReleaseVirtualAction(InputType.JUMP);
		    while (_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour) {
			    yield return _waitFixedForUpdate;
		    }
		    while (!_components.physicsManager.isGrounded && !_components.physicsManager.IsTouching(LayerType.WATER)) {
			    yield return _waitFixedForUpdate;
			    if (_components.agenda.character._behaviourManager.HasBehaviourFlags(BehaviourFlag.ON_LADDER))
				    break;
		    }
	    } else {
		    ReleaseVirtualAction(InputType.JUMP);
		    _components.pathfinder.UpdatePathfinding();
		    newPath = true;
	    }
		if (_cachedManager != null) {
			foreach(Collider2D col in ignoredColliders) {
				if (col == null)
					continue;
				_cachedManager.StopForceIgnoreCollider(col);
			}
			ignoredColliders.Clear();
		}
		// A missed landing drops the path, which also pauses EmergencyRecomputeCoroutine, and
		// waits with per-frame yields until the search ends.
		if (currentlyFollowing != null && !InRangeOfPosition(currentlyFollowing.current.position)) {
			ReleaseVirtualAction(InputType.JUMP);
			SetVirtualDirection(Vector2.zero);
			currentlyFollowing = null;
			_components.pathfinder.UpdatePathfinding();
			while (_components.pathfinder.searching) {
				yield return null;
			}

			newPath = true;
		}
        FullStop();
    }

	/// <summary>
	/// Stops, runs the connection's command block, waits until commandsExecuting clears and the
	/// agent is grounded or in water, then stops again and asks for a recompute.
	/// </summary>
	protected virtual IEnumerator ExecuteCommandsOnCurrentNode() {
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		FullStop();
		ExecuteCommands(currentlyFollowing.current.incomingConnection.commandBlock);
		yield return new WaitUntil(() => !commandsExecuting);
		while (!_components.physicsManager.isGrounded && !_components.physicsManager.IsTouching(LayerType.WATER)) {
			yield return _waitForFixedUpdate;
		}
		FullStop();
		// The location of the agent may be different than our internal model of a location now.
		// because commands can have a variant time length
		// let's tell the pathfinder to update our path
		_components.pathfinder.UpdatePathfinding();
	}

	/// <summary>
	/// Taps the interact input, holding it for two physics steps per press, until the agent is
	/// within waypointAccuracy of the connection's destination or newPath is raised.
	/// </summary>
	protected virtual IEnumerator OpenDoor() {
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		FullStop();
		while (!newPath && Vector2.Distance(CurrentPositionOnGraph(), 
			       currentlyFollowing.current.incomingConnection.destinationPoint) >
		       _parameters.waypointAccuracy) {
			PressVirtualAction(InputType.INTERACT_OPEN_DOOR);
			yield return _waitForFixedUpdate;
			yield return _waitForFixedUpdate;
			ReleaseVirtualAction(InputType.INTERACT_OPEN_DOOR);
		}
	}

	/// <summary>
	/// Does nothing unless the agent is on a ladder. A zero override vector means no override, so
	/// the navigation destination is used instead.
	/// </summary>
	protected virtual IEnumerator GetOffLadder(Vector2 overideLadderDestination = default(Vector2)) {
		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		if (!(_components.agenda.character._behaviourManager._lastBehaviour is PlayerLadderBehaviour)) {
			yield break;
		}

		Vector2 ladderDestination = overideLadderDestination == default(Vector2)
			? (Vector2) CurrentDestinationOnGraph()
			: overideLadderDestination;
		Vector2 feet = new Vector2(_components.physicsManager._bodyCollider.bounds.center.x, _components.physicsManager._bodyCollider.bounds.min.y);
		Vector2 deltaFeet = ladderDestination - feet;
		// Only a destination at or above the feet climbs. It looks within 3 units below the
		// destination for a passthrough and a ladder, climbs until the feet clear the
		// passthrough's top or the body center clears the ladder's top, then sets the feet on the
		// passthrough.
		if (deltaFeet.y >= 0)
		{
			RaycastHit2D passthrough = Physics2D.Raycast(ladderDestination, Vector2.down, 3, 1 << (int)LayerType.PASSTHROUGH);
			RaycastHit2D ladder = Physics2D.Raycast(ladderDestination, Vector2.down, 3, 1 << (int)LayerType.LADDER);
			if (passthrough.collider != null)
			{
				while (_components.physicsManager._bodyCollider.bounds.min.y <= passthrough.point.y)
				{
					SetVirtualDirection(Vector2.up);
					if (ladder.collider != null && _components.physicsManager._bodyCollider.bounds.center.y >= ladder.collider.bounds.max.y)
						break;
					yield return _waitForFixedUpdate;
				}
				_components.physicsManager.feetPosition = passthrough.point + new Vector2(0, .001f);
				if (_cachedManager != null)
					_cachedManager.DisablePassthrough(passthrough.collider);
			}
		}

		// Input is zeroed before the ladder behaviour is ended, so the agent does not keep
		// climbing.
		SetVirtualDirectionImmediate(Vector2.zero);
		if (_components.agenda.character._behaviourManager._lastBehaviour is PlayerLadderBehaviour)
			_components.agenda.character._behaviourManager._lastBehaviour.Terminate();
	}


	/// <summary>
	/// Set by PathRecomputedCallback and used to throttle retries in AICoroutine.
	/// </summary>
	private float lastSearchCompleteTime;
	/// <summary>
	/// True once the current destination has been reported reached; AICoroutine clears it when a
	/// new destination is projected.
	/// </summary>
	private bool markedAgendaComplete;
	/// <summary>
	/// Absolute time for the emergency teleport; zero or below means disarmed.
	/// </summary>
	private float emergencyResetTime;
	/// <summary>
	/// Seconds allowed per unit of path distance when setting emergencyResetTime, with a 5 s floor
	/// wherever it is used.
	/// </summary>
	private static float secondsUpperBoundPerDistance = 1.5f;

	/// <summary>
	/// Skips steps with no path or with a search running. When the deadline passes, it teleports
	/// the feet to the raw destination and disarms. It asks for a recompute when the agent wanders
	/// too far from its waypoint. After each airborne spell it recomputes on landing and keeps
	/// asking while navigating without a path.
	/// </summary>
	protected IEnumerator EmergencyRecomputeCoroutine() {
		// Recounting the current path is expensive, so we need to only do it when we detect implicit push back is needed
		// e.g. the agent overshoots a waypoint
		// e.g. the agent bumps into another object and isn't able to get to that position
		// like a vending machine 
		// at these points we should recount the path

		WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
		bool updateOnLanding = false;
		while (true) {
			yield return _waitForFixedUpdate;
			if (currentlyFollowing == null)
				continue;
			if (_components.pathfinder.searching)
				continue;

			if (Time.time > emergencyResetTime && emergencyResetTime > 0 && !_parameters.TEMPDisableEmergency) {
				// Moving the feet straight to the raw target ends a stuck route; the coroutine
				// releases ignored colliders so none remain disabled.
				_components.agenda.character._physicsManager.feetPosition = _currentRawDestination;
				if (_cachedManager != null) {
					foreach(Collider2D col in ignoredColliders) {
						if (col == null)
							continue;
						_cachedManager.StopForceIgnoreCollider(col);
					}
					ignoredColliders.Clear();
				}
				emergencyResetTime = -1f;
				continue;
			}

			float distanceBetweenWaypoints = currentlyFollowing.DistanceBetweenWaypoints();
			// We are too far away from a waypoint
			if (Vector2.Distance(CurrentPositionOnGraph(), currentlyFollowing.current.position)
			    > distanceBetweenWaypoints + _parameters.maxWaypointWanderRange) {
				_components.pathfinder.UpdatePathfinding();
			}

			// preventRecompute blocks only the landing recompute; the wander check above still
			// runs.
			if (preventRecompute)
				continue;
			if (!updateOnLanding && (_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour))
				updateOnLanding = true;
			// Wait for the end of our mid-air state to continue
			if (!updateOnLanding)
				continue;
			if ((_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour))
				continue;

			_components.pathfinder.UpdatePathfinding();
			updateOnLanding = false;
			// Re-requests a path every other physics step while navigating and no search is
			// running, until a path arrives.
			while (_components.pathfinder.navigating && (_components.pathfinder.searching ||
			                                             _components.pathfinder.currentPath == null)) {
				if (!_components.pathfinder.searching) {
					yield return _waitForFixedUpdate;
					_components.pathfinder.UpdatePathfinding();
				}
				yield return _waitForFixedUpdate;
			}
		}
	}

    #endregion

    #region Callbacks

    /// <summary>
    /// Raised by movement, jump, recompute and arrival code to abandon the current waypoint; only
    /// FollowPathfinderCoroutine clears it, when it adopts a path.
    /// </summary>
    protected bool newPath;
    /// <summary>
    /// When true, EmergencyRecomputeCoroutine skips its landing-triggered recompute.
    /// </summary>
    protected bool preventRecompute;
	/// <summary>
	/// Set once a steep-waypoint lineup has run, so the next waypoint skips it; cleared by any
	/// non-steep waypoint.
	/// </summary>
	private bool _usedPrecisionApproachLastTime;
	/// <summary>
	/// False when the active entry wants a grounded target, so the route ends with GetOffLadder.
	/// </summary>
	private bool _canStopOnLadder;

	/// <summary>
	/// Ignored while airborne, apart from the timestamp. The agent restarts on the new path if it
	/// is on neither the previous nor the current waypoint's surface, or if the current hop is a
	/// Command. Otherwise it tries to Merge the new path into the followed one and renews the
	/// deadline, and restarts if that fails.
	/// </summary>
	private void PathRecomputedCallback() {
		if (_components.pathfinder.currentPath != null
		    && !(_components.agenda.character._behaviourManager._lastBehaviour is PlayerAirBehaviour)) {
			if (currentlyFollowing != null && currentlyFollowing.previous != null && currentlyFollowing.current != null
			    // We are on an edge and not an ignorable surface
			    && CurrentNavigationCollider() != currentlyFollowing.previous.surface.collider
			    && CurrentNavigationCollider() != currentlyFollowing.current.surface.collider)
				newPath = true;
			else if (currentlyFollowing != null && currentlyFollowing.current != null && currentlyFollowing.current.incomingConnection != null
			         && currentlyFollowing.current.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Command)
				newPath = true;
			// We are already following a path and this can be merged into it
			else if (currentlyFollowing != null && currentlyFollowing.Merge(_components.pathfinder.currentPath)) {
				emergencyResetTime = Time.time + (_components.pathfinder.currentPath.distance * secondsUpperBoundPerDistance);
				emergencyResetTime = Mathf.Max(emergencyResetTime, Time.time + 5f);
			}
			else
			{
				newPath = true;
			}
		}
		// Recorded even when the result is ignored, so AICoroutine's retry throttle still
		// advances.
		lastSearchCompleteTime = Time.time;
	}

    #endregion

    #region Debug

    /// <summary>
    /// Used by NPCSurfaceConnectionFilter to drop jump connections this agent cannot make.
    /// </summary>
    public bool CanMakeJump(Vector3 startPosition, Vector3 endPosition) {
        Vector3 deltaPosition = endPosition - startPosition;
	    return Mathf.Abs(deltaPosition.x) <= _parameters.horizontalJumpRange &&
	           deltaPosition.y < _parameters.verticalJumpRange;
    }

    /// <summary>
    /// The current path is drawn green before the current waypoint, yellow at it and red after it,
    /// with spheres sized to waypointAccuracy.
    /// </summary>
    private void OnDrawGizmosSelected() {
	    if (_editorPrefs.showJumpRange) {
		    Gizmos.color = Color.cyan;
		    Gizmos.DrawWireCube(_components.physicsManager.feetPosition + new Vector2(0, _parameters.verticalJumpRange / 2),
			    new Vector3(_parameters.horizontalJumpRange, _parameters.verticalJumpRange, 1));
	    }

	    if (_editorPrefs.showCurrentPath) {
		    if (currentlyFollowing != null) {
			    Gizmos.color = Color.green;
			    foreach (BasePathfinder.Waypoint waypoint in currentlyFollowing) {
				    if (waypoint == currentlyFollowing.current) {
					    Gizmos.color = Color.yellow;
				    }

				    Gizmos.DrawWireSphere(waypoint.position, _parameters.waypointAccuracy);
				    if (waypoint == currentlyFollowing.current) {
					    Gizmos.color = Color.red;
				    }
			    }
		    }
	    }

	    if (_editorPrefs.showProjectedPosition) {
		    Gizmos.color = Color.yellow;
		    Gizmos.DrawWireSphere(CurrentPositionOnGraph(), .5f);
		    Gizmos.color = Color.cyan;
		    Gizmos.DrawWireSphere(_currentNavDestination, .3f);
	    }
    }

    #endregion

    #region Inner Classes

    /// <summary>
    /// Filters surface connections for the pathfinder using the owning controller's jump range and
    /// excluded types.
    /// </summary>
    protected class NPCSurfaceConnectionFilter : IFilterer<NavigationGraph.SurfaceConnection> {
        public NPCController controller {
            get;
            private set;
        }

        public NPCSurfaceConnectionFilter(NPCController npcController) {
            controller = npcController;
        }
        /// <summary>
        /// Filter keeps the connections that pass; InverseFilter keeps those that fail.
        /// </summary>
        public void Filter(List<NavigationGraph.SurfaceConnection> connections) {
            connections.RemoveAll(connection => !Pass(connection));
        }
        public void InverseFilter(List<NavigationGraph.SurfaceConnection> connections) {
            connections.RemoveAll(connection => Pass(connection));
        }

        /// <summary>
        /// Jump connections must satisfy CanMakeJump, and any type in doNotUseTypes is rejected;
        /// all other connections pass.
        /// </summary>
        public virtual bool Pass(NodeGraph.SurfaceConnection connection) {
	        bool result = true;
	        // Only use jumps this controller can make
	        if(connection.type == NodeGraph.SurfaceConnection.Type.Jump)
            	result &= controller.CanMakeJump(connection.sourcePoint, connection.destinationPoint);
	        if (controller._parameters.doNotUseTypes.Count > 0) {
		        result &= !controller._parameters.doNotUseTypes.Contains(connection.type);
	        }
	        return result;
        }
    }

    #endregion
}
