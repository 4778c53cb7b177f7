/*
 * Runs the boat navigation map screen: it fades the map in and out, moves a cursor and camera over
 * it, collects waypoints and turns the planned route into travel nodes for GameUtil.NavSystem.
 * Update is the hub: when TEMP_STELLA_SHOW_NAVIGATION_MAP changes it starts EnterMap or ExitMap,
 * it starts HandleSelectionChange to move the cursor and show info panels, and it handles the
 * add-waypoint, confirm, fast-travel and cancel inputs. Waypoints and NavSystem positions are
 * local to _destinationHolder; each physics query adds the holder position to work in world space.
 * CalculateNavTravelNodes linecasts each route segment against one trigger layer, and the confirm
 * branch merges and rescales the per-segment results into progress values along the whole path.
 * UpdateBoatTriggers separately raises enter and exit callbacks for triggers under the boat's
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class NavMap : MonoBehaviour, IBoatStopper
{
	/// <summary>
	/// Bit mask that selects only physics layer 17. Every overlap and linecast in this class is
	/// filtered by it.
	/// </summary>
	private const int NavTriggerLayerMask = 1 << 17;

	public float _fadeRate = 3f;

	public CanvasGroup _canvasGroup;

	public TMP_Text _xLabel;

	public TMP_Text _yLabel;

	public MapInfoDisplay _mapInfoDisplay;

	public MapInfoDisplay _mapInfoDisplayEvents;

	public NavMapIgnoreEventsToggler _navMapIgnoreEventsToggler;

	public Transform _destinationHolder;

	public GameObject _cursor;

	public AnimationCurve _cursorSpeed;

	/// <summary>
	/// The four key values below are blended by zoom in UpdateCursorPosition. With the defaults,
	/// zoom 1.2 gives curve keys 3.5 and 7, and zoom 0.3 gives 7 and 21.
	/// </summary>
	public float _cursorSpeedMinKey0 = 3.5f;

	public float _cursorSpeedMinKey1 = 7f;

	public float _cursorSpeedMaxKey0 = 7f;

	public float _cursorSpeedMaxKey1 = 21f;

	/// <summary>
	/// Speed, in world units per second, at which the cursor slides onto a snapping trigger's
	/// transform.
	/// </summary>
	public float _snappingSpeed = 8f;

	/// <summary>
	/// Seconds after a snap starts during which stick and mouse input are ignored, so the cursor
	/// rests on the snapped target.
	/// </summary>
	public float _snapTime = 0.2f;

	public Transform _boatIcon;

	/// <summary>
	/// Only the first entry is used, as the cursor's rest position while the map is closed. Entries
	/// are added and removed through AddDefaultPosition and RemoveDefaultPosition.
	/// </summary>
	private List<ChangeNavMapDefaultCursorPosition> _changeDefaultCursorPositions = new List<ChangeNavMapDefaultCursorPosition>();

	public tk2dCamera _mapCamera;

	public float _mapCameraZoomMin = 0.3f;

	public float _mapCameraZoomMax = 1.2f;

	public float _fastTravelMapCameraZoom = 0.8f;

	public float _mapCameraSpeed;

	private float _velX;

	private float _velY;

	[Range(0f, 1f)]
	public float _edgeRatio = 1f;

	public int _maxWaypoints = 3;

	/// <summary>
	/// Non-alloc query buffers. Hits beyond their capacity are dropped. Zone exit searches use
	/// _raycastHitsNavZone so they do not overwrite _raycastHits while the outer loop in
	/// CalculateNavTravelNodes is still reading it.
	/// </summary>
	RaycastHit2D[] _raycastHits = new RaycastHit2D[100];

	RaycastHit2D[] _raycastHitsNavZone = new RaycastHit2D[100];

	Collider2D[] _overlapResults = new Collider2D[20];

	/// <summary>
	/// IsCursorInSelectableZone returns true when this array is empty, and Update then leaves both
	/// object lists below untouched.
	/// </summary>
	[Tooltip("Unrestricted if no colliders are defined")]
	public Collider2D[] _selectableZone;

	public GameObject[] _activeWhenSelectable;

	public GameObject[] _activeWhenUnselectable;

	public Transform _bottomLeftCorner;

	public Transform _topRightCorner;

	public FX_MapScreen MapFXController;

	public NavTrajectory _navTrajectory;

	public FX_NavTrajectoryPath _navTrajectoryPath;

	public InputPromptControllerPiece _promptControllerPiece;

	public NavMapRevealMapHandler _revealHandler;

	private Coroutine _enterMapCoroutine;

	private Coroutine _exitMapCoroutine;

	/// <summary>
	/// Handle of the HandleSelectionChange coroutine. It is null whenever that loop is not running.
	/// </summary>
	private Coroutine _inputCouroutine;

	private NavDestination[] _destinations;

	/// <summary>
	/// Frame counter that blocks map input right after opening. Update sets it to 1 when EnterMap
	/// starts and adds 1 at the end of every frame while it is positive. The apply and submit
	/// checks need at least 2, so the press that opened the map that frame is ignored. Setting it
	/// to 0 on exit stops the counting.
	/// </summary>
	private int _inputDelayInFrames;

	/// <summary>
	/// Seconds that ExitMap waits before it fades out: 0.5 after a confirmed route, 0 after a
	/// cancel or a fast travel.
	/// </summary>
	private float _exitDelay;

	private List<Vector2> _waypoints = new List<Vector2>();

	/// <summary>
	/// Triggers whose enter callback has fired and whose exit callback has not fired yet.
	/// </summary>
	private HashSet<INavBoatTrigger> _activeBoatTriggers = new HashSet<INavBoatTrigger>();

	/// <summary>
	/// Triggers that have entered and are still overlapped, whether or not they are active. A
	/// trigger that turns inactive and then active again without leaving the overlap does not enter
	/// a second time, because it only leaves this set once it is no longer detected.
	/// </summary>
	private HashSet<INavBoatTrigger> _recentlyActivatedBoatTriggers = new HashSet<INavBoatTrigger>();

	/// <summary>
	/// Minimum world distance between the boat icon and a fast travel point before that point can
	/// be chosen.
	/// </summary>
	private float _minDistanceBoatFastTravelPoint = 2f;

	/// <summary>
	/// Route snapshot taken at the end of EnterMap. On confirm it is compared with the new route to
	/// choose the argument passed to StartNavigation.
	/// </summary>
	private Vector2 _originWhenMapOpened;

	private Vector2 _destinationWhenMapOpened;

	private List<Vector2> _waypointsWhenMapOpened = new List<Vector2>();

	private float _timeTriggerUndetectedBeforeUnload = 1f;

	/// <summary>
	/// Zoom read in Awake. It is restored on every normal map open and on every exit, so
	/// fast-travel zoom and player zoom do not persist.
	/// </summary>
	private float _savedZoomFactor;

	private float _totalPathLength;

	private PlayerController _playerController;

	/// <summary>
	/// Single-entry cache for IsPositionVisible: the last queried position and its answer.
	/// </summary>
	private Vector2 _lastCalculatedPosition;

	private bool _isLastPositionVisible;

	/// <summary>
	/// Cursor lock state saved by EnterMap. ExitMap and OnDestroy put it back.
	/// </summary>
	private CursorLockMode oldLockMode;

	public PlayerController PlayerController
	{
		get
		{
			return _playerController;
		}
		set
		{
			_playerController = value;
		}
	}

	public List<Vector2> Waypoints
	{
		get
		{
			return _waypoints;
		}
	}

	public float TotalPathLength
	{
		get
		{
			return _totalPathLength;
		}
	}

	private void Awake()
	{
		_canvasGroup.alpha = 0f;
		_savedZoomFactor = _mapCamera.ZoomFactor;
		// Only one map may be registered. A later copy destroys every root object of its own scene
		// and unloads that scene, so the map already registered stays in use.
		if (GameUtil.NavSystem.HasNavMap())
		{
			GameObject[] rootGameObjects = gameObject.scene.GetRootGameObjects();
			foreach (GameObject rootObject in rootGameObjects)
			{
				UnityEngine.Object.Destroy(rootObject);
			}
			SceneManager.UnloadSceneAsync(gameObject.scene);
		}
		else
		{
			// Passing true also collects destinations on inactive children.
			_destinations = _destinationHolder.GetComponentsInChildren<NavDestination>(true);
			GameUtil.NavSystem.RegisterNavMap(this);
			// Centers the map camera on the destination holder and keeps the camera's own local z.
			_mapCamera.transform.position = new Vector3(_destinationHolder.transform.position.x, _destinationHolder.transform.position.y, _mapCamera.transform.localPosition.z);
			GameUtil.MapCamera = _mapCamera;
			_mapCamera.ScreenCamera.Render();
		}
	}

	/// <summary>
	/// Undoes the global side effects of EnterMap and Awake: the forced-invisible cursor, the
	/// cursor lock state and the shared map camera reference.
	/// </summary>
	public void OnDestroy()
	{
		GameUtil.Input.forceCursorInvisible = false;
		Cursor.lockState = oldLockMode;
		GameUtil.MapCamera = null;
	}

	public bool IsValid()
	{
		if (IsDestroyed())
		{
			return false;
		}
		return true;
	}

	public bool IsTemp()
	{
		return false;
	}

	/// <summary>
	/// Unity's overloaded == reports null for a destroyed object while the plain reference is still
	/// set. This returns true only in that case.
	/// </summary>
	public bool IsDestroyed()
	{
		if (gameObject == null && (object)gameObject != null)
		{
			return true;
		}
		return false;
	}

	private void Update()
	{
		// The map opens when the flag is set and the canvas is not yet fully visible. Any fade-out
		// that is running is stopped, so the two coroutines never run together.
		if (_enterMapCoroutine == null && _canvasGroup.alpha != 1f && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP))
		{
			_enterMapCoroutine = StartCoroutine(EnterMap());
			if (_exitMapCoroutine != null)
			{
				StopCoroutine(_exitMapCoroutine);
				_exitMapCoroutine = null;
			}
			_inputDelayInFrames = 1;
		}
		else if (_exitMapCoroutine == null && _canvasGroup.alpha != 0f && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP))
		{
			_exitMapCoroutine = StartCoroutine(ExitMap());
			if (_enterMapCoroutine != null)
			{
				StopCoroutine(_enterMapCoroutine);
				_enterMapCoroutine = null;
			}
			if (_inputCouroutine != null)
			{
				StopCoroutine(_inputCouroutine);
				_inputCouroutine = null;
			}
			_inputDelayInFrames = 0;
		}
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP))
		{
			bool inSelectableZone = IsCursorInSelectableZone();
			// The selectable and unselectable object sets are swapped only when zones are defined.
			// With no zones, both sets stay as they are.
			if (inSelectableZone && _selectableZone.Length != 0)
			{
				foreach (GameObject selectableObject in _activeWhenSelectable)
				{
					selectableObject.SetActive(true);
				}
				foreach (GameObject unselectableObject in _activeWhenUnselectable)
				{
					unselectableObject.SetActive(false);
				}
			}
			else if (_selectableZone.Length != 0)
			{
				foreach (GameObject selectableObject in _activeWhenSelectable)
				{
					selectableObject.SetActive(false);
				}
				foreach (GameObject unselectableObject in _activeWhenUnselectable)
				{
					unselectableObject.SetActive(true);
				}
			}
			// The input loop starts only after the open or close transition has finished and a
			// player controller exists. The fast-travel map starts it earlier, in EnterMap.
			if (_inputCouroutine == null && _exitMapCoroutine == null && _enterMapCoroutine == null && (bool)_playerController)
			{
				_inputCouroutine = StartCoroutine(HandleSelectionChange());
			}
			// Development shortcut: holding apply and pressing submit sends the boat straight to
			// the cursor. Origin and destination are both set to the cursor, and the drawn path
			// and waypoints are cleared.
			if (PlatformManager.Instance.isDevMode && (bool)_playerController && _playerController.GetAction(InputType.UI_APPLY) && _playerController.GetActionStart(InputType.UI_SUBMIT))
			{
				Vector2 cursorPosition = _cursor.transform.localPosition;
				Collider2D[] overlaps = new Collider2D[20];
				Physics2D.OverlapPointNonAlloc(_cursor.transform.position, overlaps, NavTriggerLayerMask);
				GameUtil.NavSystem.BoatPositionBeforeTravel = _boatIcon.position;
				GameUtil.NavSystem.origin = cursorPosition;
				GameUtil.NavSystem.destination = cursorPosition;
				GameUtil.NavSystem.currentDestinationWaypoint = cursorPosition;
				_totalPathLength = 0f;
				_navTrajectoryPath.ClearAllNavLines();
				_waypoints.Clear();
				GameUtil.NavSystem.StartNavigation(true);
				GameUtil.EventManager.FireEvent(GameEventType.START_FAST_TRAVEL, null);
				GameUtil.RemoveTempFlag(GameFlag.TEMP_BOAT_NAVIGATING);
			}
			else if (GameFlagManager.GetInstance().HasFlag(GameFlag.PROJECTOR_UPGRADED) && (bool)_playerController && (_playerController.GetActionStart(InputType.UI_APPLY) || UnityEngine.Input.GetMouseButtonDown(0)) && _inputDelayInFrames >= 2)
			{
				if (inSelectableZone && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP))
				{
					// A route that is being sailed is discarded first, so new waypoints start
					// again from the boat.
					ClearWaypointsIfNavigating();
					// When the list is full, the last waypoint is replaced. With _maxWaypoints 3
					// and three points placed, the third point and its line are removed and the
					// new point becomes the third.
					if (_waypoints.Count >= _maxWaypoints)
					{
						_navTrajectoryPath.ClearNavLineAtIndex(_waypoints.Count - 1);
						_waypoints.RemoveAt(_waypoints.Count - 1);
					}
					// A point within 0.1 of the previous point, or of the boat for the first one,
					// is ignored, so no segment has near-zero length.
					if ((_waypoints.Count == 0 && (GameUtil.NavSystem.boatPosition - (Vector2)_cursor.transform.localPosition).magnitude > 0.1f) || (_waypoints.Count > 0 && (_waypoints[_waypoints.Count - 1] - (Vector2)_cursor.transform.localPosition).magnitude > 0.1f))
					{
						_waypoints.Add(_cursor.transform.localPosition);
						AudioManager.PlaySound("UI", "Waypoints");
						if (_waypoints.Count == 1)
						{
							_navTrajectoryPath.AddNavLine(GameUtil.NavSystem.boatPosition, _waypoints[0], false);
						}
						else
						{
							_navTrajectoryPath.AddNavLine(_waypoints[_waypoints.Count - 2], _waypoints[_waypoints.Count - 1], false);
						}
					}
				}
				else
				{
					AudioManager.PlaySound("UI", "Invalid_Action");
				}
			}
			else if ((bool)_playerController && _playerController.GetActionStart(InputType.UI_SUBMIT) && _inputDelayInFrames >= 2)
			{
				if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP))
				{
					ClearWaypointsIfNavigating();
					// Submitting with no waypoints uses the cursor as the only waypoint, so a
					// single press both plans and confirms.
					if (inSelectableZone && _waypoints.Count == 0 && (GameUtil.NavSystem.boatPosition - (Vector2)_cursor.transform.localPosition).magnitude > 0.1f)
					{
						_waypoints.Add(_cursor.transform.localPosition);
						_navTrajectoryPath.AddNavLine(GameUtil.NavSystem.boatPosition, _waypoints[0], false);
					}
					if (_waypoints.Count > 0)
					{
						// Starts as "changed" when the waypoint count differs from the snapshot.
						// The loop below also marks it when any shared index has moved by 0.1 or
						// more.
						bool waypointsChanged = _waypoints.Count != _waypointsWhenMapOpened.Count;
						AudioManager.PlaySound("Map", "Choose_Destination");
						_mapInfoDisplay.Deactivate();
						_mapInfoDisplayEvents.Deactivate();
						_navTrajectoryPath.ConfirmPath();
						Vector2 holderPosition = _destinationHolder.transform.position;
						// travelNodes pairs each node with the index of the segment that produced
						// it. segments holds each segment's (distance from path start, length),
						// which the zone merge needs.
						List<ValueTuple<int, NavTravelNode>> travelNodes = new List<ValueTuple<int, NavTravelNode>>();
						List<ValueTuple<float, float>> segments = new List<ValueTuple<float, float>>();
						_totalPathLength = 0f;
						for (int i = 0; i < _waypoints.Count; i++)
						{
							Vector2 segmentStart = (i == 0) ? GameUtil.NavSystem.boatPosition : _waypoints[i - 1];
							Vector2 segmentEnd = _waypoints[i];
							float segmentLength = Vector2.Distance(segmentStart, segmentEnd);
							segments.Add(new ValueTuple<float, float>(_totalPathLength, segmentLength));
							List<NavTravelNode> segmentNodes = new List<NavTravelNode>();
							// Positions are converted to world space for the linecast. Each node
							// returned has progress measured as a 0 to 1 fraction of this segment
							// only.
							CalculateNavTravelNodes(segmentStart + holderPosition, segmentEnd + holderPosition, segmentNodes);
							using (List<NavTravelNode>.Enumerator enumerator = segmentNodes.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									NavTravelNode waypointNode = enumerator.Current;
									switch (waypointNode.type)
									{
									// List.Find on value tuples returns default((0, null)) when
									// nothing matches, hence the Item2 == null tests. A close node
									// removes any far node for the same object. If a close node
									// for this destination already exists, the earlier close node
									// is removed as well, so the latest segment's entry wins.
									case NavTravelNodeType.DESTINATION_CLOSE:
										if (travelNodes.Find((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.DESTINATION_CLOSE && p.Item2.destination == waypointNode.destination).Item2 == null)
										{
											travelNodes.RemoveAll((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.DESTINATION_FAR && p.Item2.nodeObject == waypointNode.nodeObject);
											travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										}
										else
										{
											travelNodes.RemoveAll((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.DESTINATION_FAR && p.Item2.nodeObject == waypointNode.nodeObject);
											travelNodes.RemoveAll((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.DESTINATION_CLOSE && p.Item2.nodeObject == waypointNode.nodeObject);
											travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										}
										break;
									case NavTravelNodeType.DESTINATION_FAR:
										// A far node is kept only if no far or close node for the
										// same object is already listed.
										if (travelNodes.Find((ValueTuple<int, NavTravelNode> p) => (p.Item2.type == NavTravelNodeType.DESTINATION_FAR || p.Item2.type == NavTravelNodeType.DESTINATION_CLOSE) && p.Item2.nodeObject == waypointNode.nodeObject).Item2 == null)
										{
											travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										}
										break;
									case NavTravelNodeType.NAVIGATION_OBJECT:
										// One node per navigation object: a later segment's node
										// replaces the earlier one.
										if (travelNodes.Find((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.NAVIGATION_OBJECT && p.Item2.navObject == waypointNode.navObject).Item2 == null)
										{
											travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										}
										else
										{
											travelNodes.RemoveAll((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.NAVIGATION_OBJECT && p.Item2.navObject == waypointNode.navObject);
											travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										}
										break;
									case NavTravelNodeType.NAVIGATION_ZONE:
										// A zone node that starts at the segment start (progress 0
										// or -1) may continue a zone left open by an earlier
										// segment, marked by end < 0. In that case it is merged
										// into the open node and not added.
										if (waypointNode.progress <= 0f)
										{
											ValueTuple<int, NavTravelNode> openZone = travelNodes.Find((ValueTuple<int, NavTravelNode> p) => p.Item2.type == NavTravelNodeType.NAVIGATION_ZONE && p.Item2.navZone == waypointNode.navZone && p.Item2.end < 0f);
											if (openZone.Item2 != null)
											{
												if (waypointNode.end >= 0f)
												{
													ValueTuple<float, float> openZoneSegment = segments[openZone.Item1];
													// The exit is rewritten in the open node's segment
													// units. Example: the open node is in segment 0
													// (start 0, length 4), and the current segment
													// starts at 4 with length 6 and exits at 0.5. That
													// gives (4 - 0 + 3) / 4 = 1.75. The second pass
													// turns this into (1.75 * 4 + 0) / 10 = 0.7 of the
													// whole path. NavTravelNode is a reference type, so
													// this edits the stored node.
													openZone.Item2.end = (_totalPathLength - openZoneSegment.Item1 + segmentLength * waypointNode.end) / openZoneSegment.Item2;
												}
												break;
											}
										}
										travelNodes.Add(new ValueTuple<int, NavTravelNode>(i, waypointNode));
										break;
									}
								}
							}
							// The length is added only after the nodes are processed, so during
							// the loop _totalPathLength is the distance to this segment's start.
							_totalPathLength += segmentLength;
							if (!waypointsChanged && _waypointsWhenMapOpened.Count >= i + 1 && (_waypoints[i] - _waypointsWhenMapOpened[i]).magnitude >= 0.1f)
							{
								waypointsChanged = true;
							}
						}
						// Second pass: each per-segment fraction f becomes (f * segmentLength +
						// distanceSoFar) / _totalPathLength. With segments of length 4 and 6, f =
						// 0.5 in the second segment gives 0.7. Negative values are sentinels and
						// stay unchanged.
						float distanceSoFar = 0f;
						for (int j = 0; j < _waypoints.Count; j++)
						{
							Vector2 segmentStart = (j == 0) ? GameUtil.NavSystem.boatPosition : _waypoints[j - 1];
							Vector2 segmentEnd = _waypoints[j];
							float segmentLength = Vector2.Distance(segmentStart, segmentEnd);
							foreach (ValueTuple<int, NavTravelNode> entry in travelNodes)
							{
								int segmentIndex = entry.Item1;
								NavTravelNode node = entry.Item2;
								if (j == segmentIndex)
								{
									if (node.progress >= 0f)
									{
										node.progress = (node.progress * segmentLength + distanceSoFar) / _totalPathLength;
									}
									if (node.end >= 0f)
									{
										node.end = (node.end * segmentLength + distanceSoFar) / _totalPathLength;
									}
								}
							}
							distanceSoFar += segmentLength;
						}
						// The destination is the last waypoint, unless the final node is a close
						// destination trigger reached at the end of travel. Then the destination
						// snaps to that NavDestination's position, relative to the holder.
						Vector2 destination = _waypoints[_waypoints.Count - 1];
						if (travelNodes.Count > 0)
						{
							NavTravelNode lastNode = travelNodes[travelNodes.Count - 1].Item2;
							if (lastNode.type == NavTravelNodeType.DESTINATION_CLOSE && lastNode.progress >= 1f)
							{
								destination = (Vector2)lastNode.destination.transform.position - (Vector2)_destinationHolder.transform.position;
							}
						}
						GameUtil.NavSystem.destination = destination;
						GameUtil.NavSystem.currentDestinationWaypoint = _waypoints[0];
						GameUtil.NavSystem.origin = GameUtil.NavSystem.boatPosition;
						GameUtil.NavSystem.currentOriginWaypoint = GameUtil.NavSystem.boatPosition;
						GameUtil.NavSystem.navTravelNodes.Clear();
						foreach (ValueTuple<int, NavTravelNode> entry in travelNodes)
						{
							NavTravelNode node = entry.Item2;
							GameUtil.NavSystem.navTravelNodes.Add(node);
						}
						// When the first waypoint is essentially the boat's own position, no
						// navigation starts, and an ongoing one is stopped.
						if ((GameUtil.NavSystem.boatPosition - GameUtil.NavSystem.currentDestinationWaypoint).magnitude > 0.1f)
						{
							// Passes true when the origin has moved or the waypoints differ from
							// the snapshot taken at opening, and false when the route is
							// unchanged.
							if ((_originWhenMapOpened - GameUtil.NavSystem.origin).magnitude > 0.1f || waypointsChanged)
							{
								GameUtil.NavSystem.StartNavigation(true);
							}
							else
							{
								GameUtil.NavSystem.StartNavigation(false);
							}
						}
						else if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING))
						{
							GameUtil.NavSystem.StopNavigation();
						}
						// Clearing the flag makes the next Update start ExitMap, which waits the
						// 0.5 s set here.
						GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP);
						_exitDelay = 0.5f;
					}
				}
				else if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP))
				{
					Vector2 cursorPosition = _cursor.transform.localPosition;
					Collider2D[] overlaps = new Collider2D[20];
					Physics2D.OverlapPointNonAlloc(_cursor.transform.position, overlaps, NavTriggerLayerMask);
					bool foundFastTravelPoint = false;
					// The fixed buffer is scanned in full, and its unused slots are null. A point
					// qualifies only if it is tagged FastTravelPoint, is farther than
					// _minDistanceBoatFastTravelPoint from the boat icon and has a revealed
					// position.
					foreach (Collider2D overlap in overlaps)
					{
						if (!(overlap == null))
						{
							NavObject navObject = overlap.gameObject.GetComponentInParent<NavObject>();
							if (navObject != null && navObject.gameObject.CompareTag("FastTravelPoint") && Vector2.Distance(navObject.transform.position, _boatIcon.position) > _minDistanceBoatFastTravelPoint && IsPositionVisible(navObject.transform.position))
							{
								foundFastTravelPoint = true;
							}
						}
					}
					if (foundFastTravelPoint)
					{
						// Fast travel puts origin, destination and both current waypoints at the
						// cursor. It stops any navigation, closes the map with no delay and leaves
						// the travel itself to whatever handles TEMP_START_FAST_TRAVEL_SEQUENCE.
						GameUtil.NavSystem.BoatPositionBeforeTravel = _boatIcon.position;
						GameUtil.NavSystem.origin = cursorPosition;
						GameUtil.NavSystem.destination = cursorPosition;
						GameUtil.NavSystem.currentOriginWaypoint = cursorPosition;
						GameUtil.NavSystem.currentDestinationWaypoint = cursorPosition;
						_totalPathLength = 0f;
						GameUtil.NavSystem.StopNavigation();
						GameUtil.RemoveTempFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP);
						_exitDelay = 0f;
						GameUtil.AddTempFlag(GameFlag.TEMP_START_FAST_TRAVEL_SEQUENCE);
					}
				}
				else
				{
					AudioManager.PlaySound("UI", "Invalid_Action");
				}
			}
			else if (GameFlagManager.GetInstance().HasFlag(GameFlag.PROJECTOR_UPGRADED) && GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC1) && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_EVENT_IN_PROGRESS) && (bool)_playerController && _playerController.GetActionStart(InputType.TOGGLE_IGNORE_EVENTS))
			{
				_navMapIgnoreEventsToggler.ToggleIgnoreEvents();
			}
			else if ((bool)_playerController && _playerController.GetActionStart(InputType.ACTION_CANCEL))
			{
				// Cancel removes the last waypoint while planning. While a route is being sailed,
				// or when no waypoints are left, it closes the map at once.
				if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING) && _waypoints.Count > 0)
				{
					_navTrajectoryPath.ClearNavLineAtIndex(_waypoints.Count - 1);
					_waypoints.RemoveAt(_waypoints.Count - 1);
				}
				else
				{
					GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP);
					_exitDelay = 0f;
				}
			}
		}
		else
		{
			// While the map is hidden, the cursor and camera glide back to the default position:
			// the boat, or the first registered override. They move at the speed curve's value at
			// time 100.
			if (_exitMapCoroutine == null)
			{
				Vector2 defaultPosition = GameUtil.NavSystem.boatPosition;
				if (_changeDefaultCursorPositions.Count > 0)
				{
					defaultPosition = _changeDefaultCursorPositions[0]._newDefaultPosition;
				}
				Vector2 cursorPosition = Vector2.MoveTowards(_cursor.transform.localPosition, defaultPosition, _cursorSpeed.Evaluate(100f) * Time.deltaTime);
				_cursor.transform.localPosition = new Vector3(cursorPosition.x, cursorPosition.y, _cursor.transform.localPosition.z);
				Vector2 cameraTarget = defaultPosition + (Vector2)_destinationHolder.transform.position;
				Vector2 cameraPosition = Vector2.MoveTowards(_mapCamera.transform.position, cameraTarget, _cursorSpeed.Evaluate(100f) * Time.deltaTime);
				// The camera center is clamped so the visible area stays inside the corner
				// markers. Example: corners at x -20 and 20 with a screen width of 10 limit the
				// center x to between -15 and 15.
				Vector2 halfExtents = new Vector2(0.5f * _mapCamera.ScreenExtents.width, 0.5f * _mapCamera.ScreenExtents.height);
				cameraPosition.x = Mathf.Clamp(cameraPosition.x, _bottomLeftCorner.position.x + halfExtents.x, _topRightCorner.position.x - halfExtents.x);
				cameraPosition.y = Mathf.Clamp(cameraPosition.y, _bottomLeftCorner.position.y + halfExtents.y, _topRightCorner.position.y - halfExtents.y);
				_mapCamera.transform.position = new Vector3(cameraPosition.x, cameraPosition.y, _mapCamera.transform.localPosition.z);
			}
			if (_inputCouroutine != null)
			{
				StopCoroutine(_inputCouroutine);
				_inputCouroutine = null;
			}
		}
		if (_inputDelayInFrames > 0)
		{
			_inputDelayInFrames++;
		}
	}

	/// <summary>
	/// Abandons an active route: it clears the navigating flag, collapses origin and destination
	/// onto the boat and removes every drawn line and waypoint.
	/// </summary>
	private void ClearWaypointsIfNavigating()
	{
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING))
		{
			GameUtil.RemoveTempFlag(GameFlag.TEMP_BOAT_NAVIGATING);
			GameUtil.NavSystem.origin = GameUtil.NavSystem.boatPosition;
			GameUtil.NavSystem.destination = GameUtil.NavSystem.boatPosition;
			_navTrajectoryPath.ClearAllNavLines();
			_waypoints.Clear();
		}
	}

	private bool IsPositionVisible(Vector2 position)
	{
		// Asks the reveal handler only when the position differs from the last query, under
		// Unity's approximate Vector2 equality. Repeated checks at a resting cursor are therefore
		// cheap.
		if (position != _lastCalculatedPosition)
		{
			_isLastPositionVisible = _revealHandler.IsPositionVisible(position);
			_lastCalculatedPosition = position;
		}
		return _isLastPositionVisible;
	}

	/// <summary>
	/// Picks the trigger under the cursor whose info panel may show. It must be showable and idle
	/// long enough since the last input, and it must be an event or snapping. Event triggers also
	/// need a revealed cursor position. Later overlaps override earlier ones, but the previous
	/// selection is returned as soon as it still qualifies, so the selection does not flicker
	/// between overlapping triggers.
	/// </summary>
	private INavMapInfoTrigger FindBestMapInfoTrigger(float lastInputTime, INavMapInfoTrigger lastNavMapInfoElement)
	{
		INavMapInfoTrigger result = null;
		int count = Physics2D.OverlapPointNonAlloc(_cursor.transform.position, _overlapResults, NavTriggerLayerMask);
		for (int i = 0; i < count; i++)
		{
			if ((object)_overlapResults[i] == null)
			{
				continue;
			}
			INavMapInfoTrigger trigger = _overlapResults[i].GetComponent<INavMapInfoTrigger>();
			if (trigger != null && trigger.CanShow() && Time.time - lastInputTime >= trigger.GetRequiredIdleTime() && (trigger.GetMapInfo()._isEvent || trigger.IsSnapping()))
			{
				if (!trigger.GetMapInfo()._isEvent || IsPositionVisible(_cursor.transform.position))
				{
					result = trigger;
					if ((object)result == lastNavMapInfoElement)
					{
						return result;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Applies zoom input, re-tunes the speed curve for the new zoom, moves the cursor, updates the
	/// coordinate labels and makes the camera follow.
	/// </summary>
	private void UpdateCursorPosition(Vector2 cursorPosition)
	{
		Vector2 zoomInput = _playerController.GetRawDirection(InputType.TRAVEL_MAP_ZOOM, InputType.TRAVEL_MAP_ZOOM);
		// The change is proportional to the current zoom, so zooming is exponential. Holding full
		// input for one second multiplies the zoom by about e before clamping.
		_mapCamera.ZoomFactor += zoomInput.x * _mapCamera.ZoomFactor * Time.deltaTime;
		_mapCamera.ZoomFactor = Mathf.Clamp(_mapCamera.ZoomFactor, _mapCameraZoomMin, _mapCameraZoomMax);
		// AnimationCurve.keys returns a copy, so the edited array must be assigned back. The curve
		// needs at least two keys. zoomRatio is 1 at minimum zoom and 0 at maximum zoom.
		Keyframe[] keys = _cursorSpeed.keys;
		float zoomRatio = 1f - (_mapCamera.ZoomFactor - _mapCameraZoomMin) / (_mapCameraZoomMax - _mapCameraZoomMin);
		keys[0].value = Mathf.Lerp(_cursorSpeedMinKey0, _cursorSpeedMaxKey0, zoomRatio);
		keys[1].value = Mathf.Lerp(_cursorSpeedMinKey1, _cursorSpeedMaxKey1, zoomRatio);
		_cursorSpeed.keys = keys;
		_cursor.transform.position = cursorPosition;
		MapFXController.UpdateCrosshair();
		// Labels show holder-relative coordinates times 10, rounded. A cursor at holder + (1.26,
		// -0.34) shows "13" and "-3".
		_xLabel.text = Mathf.RoundToInt((cursorPosition.x - _destinationHolder.transform.position.x) * 10f).ToString("0");
		_yLabel.text = Mathf.RoundToInt((cursorPosition.y - _destinationHolder.transform.position.y) * 10f).ToString("0");
		// SmoothDamp keeps its velocity in _velX and _velY across frames. The result is clamped by
		// the same half-extent rule used in Update.
		Vector3 cameraPosition = new Vector3(Mathf.SmoothDamp(_mapCamera.transform.position.x, _cursor.transform.position.x, ref _velX, _mapCameraSpeed), Mathf.SmoothDamp(_mapCamera.transform.position.y, _cursor.transform.position.y, ref _velY, _mapCameraSpeed), _mapCamera.transform.position.z);
		Vector2 halfExtents = new Vector2(0.5f * _mapCamera.ScreenExtents.width, 0.5f * _mapCamera.ScreenExtents.height);
		cameraPosition.x = Mathf.Clamp(cameraPosition.x, _bottomLeftCorner.position.x + halfExtents.x, _topRightCorner.position.x - halfExtents.x);
		cameraPosition.y = Mathf.Clamp(cameraPosition.y, _bottomLeftCorner.position.y + halfExtents.y, _topRightCorner.position.y - halfExtents.y);
		_mapCamera.transform.position = cameraPosition;
	}

	/// <summary>
	/// Per-frame cursor loop that runs while the map is open. It picks the info trigger, snaps onto
	/// snapping triggers, applies accelerated stick or raw mouse movement, plays the move sound and
	/// drives the two info displays.
	/// </summary>
	private IEnumerator HandleSelectionChange()
	{
		float inputStartTime = -1f;
		float lastInputTime = -1f;
		INavMapInfoTrigger mapInfoElement = null;
		bool isAudioPlaying = false;
		float lastSnapTime = Time.time;
		// The trigger under the cursor when the loop starts is not shown until the selection first
		// changes to something else or to nothing. Because it is searched with zero idle time,
		// only triggers that need no idle wait count here.
		bool preventOpeningInfo = true;
		INavMapInfoTrigger openingMapInfo = FindBestMapInfoTrigger(Time.time, null);
		INavMapInfoTrigger lastMapInfoElement = openingMapInfo;
		while (true)
		{
			INavMapInfoTrigger bestTrigger = FindBestMapInfoTrigger(lastInputTime, lastMapInfoElement);
			if ((object)bestTrigger != mapInfoElement && (!preventOpeningInfo || (object)bestTrigger != openingMapInfo))
			{
				preventOpeningInfo = false;
				mapInfoElement = bestTrigger;
				// Snapping blocks the whole loop until the cursor reaches the target, moving it
				// once per frame. On the fast-travel map, only FastTravelPoint targets snap.
				if (mapInfoElement != null && mapInfoElement.IsSnapping() && (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP) || mapInfoElement.GetSnapTransform().gameObject.CompareTag("FastTravelPoint")))
				{
					lastSnapTime = Time.time;
					Vector2 targetPosition = mapInfoElement.GetSnapTransform().position;
					while ((Vector2)_cursor.transform.position != targetPosition)
					{
						yield return null;
						Vector2 snapStep = Vector2.MoveTowards(_cursor.transform.position, targetPosition, Time.deltaTime * _snappingSpeed);
						UpdateCursorPosition(new Vector3(snapStep.x, snapStep.y, _cursor.transform.position.z));
					}
				}
			}
			else if (bestTrigger == null)
			{
				preventOpeningInfo = false;
			}
			Vector2 cursorPosition = _cursor.transform.position;
			if (Time.time - lastSnapTime > _snapTime)
			{
				Vector2 direction = _playerController.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL);
				Vector2 mouseDirection = Vector2.zero;
				// Mouse movement above 0.01 overrides the stick. Mouse deltas move the cursor
				// directly by 0.01 per unit, with no speed curve.
				if (SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.APPLICATION_DEFAULT || SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.ENABLED)
				{
					mouseDirection = _playerController.GetRawDirection(InputType.MOUSE_HORIZONTAL, InputType.MOUSE_VERTICAL);
					if (mouseDirection.magnitude > 0.01f)
					{
						direction = mouseDirection;
					}
				}
				// inputStartTime marks when continuous input began. The speed curve is evaluated
				// at the time input has been held, so the cursor accelerates, and releasing the
				// input resets it to the curve's start.
				if (direction.x == 0f && direction.y == 0f)
				{
					inputStartTime = -1f;
				}
				else
				{
					if (inputStartTime == -1f)
					{
						inputStartTime = Time.time;
					}
					lastInputTime = Time.time;
				}
				float speed = ((inputStartTime > 0f) ? _cursorSpeed.Evaluate(Time.time - inputStartTime) : 0f);
				if (mouseDirection.magnitude > 0.01f)
				{
					cursorPosition += mouseDirection * 0.01f;
				}
				else
				{
					float step = speed * Time.deltaTime;
					cursorPosition += step * direction;
				}
				// The cursor is kept inside the rectangle between the corner markers.
				cursorPosition.x = Mathf.Clamp(cursorPosition.x, _bottomLeftCorner.position.x, _topRightCorner.position.x);
				cursorPosition.y = Mathf.Clamp(cursorPosition.y, _bottomLeftCorner.position.y, _topRightCorner.position.y);
			}
			// The looping move sound starts on the first frame the cursor moves and stops on the
			// first frame it stands still.
			if (!isAudioPlaying && (Vector2)_cursor.transform.position != cursorPosition)
			{
				AudioManager.PlaySound("Map", "Cursor_Move");
				isAudioPlaying = true;
			}
			else if (isAudioPlaying && (Vector2)_cursor.transform.position == cursorPosition)
			{
				AudioManager.StopLoop("Map", "Cursor_Move");
				isAudioPlaying = false;
			}
			UpdateCursorPosition(cursorPosition);
			if (mapInfoElement != null)
			{
				mapInfoElement.GetSnapTransform();
			}
			if (mapInfoElement != null)
			{
				// The displays update only when the selection changes. Event triggers use
				// _mapInfoDisplayEvents and the others use _mapInfoDisplay, and the other display
				// is hidden. Each panel is anchored to the snap transform, or to the cursor when
				// there is none.
				if ((object)mapInfoElement != (object)lastMapInfoElement)
				{
					if (mapInfoElement.GetMapInfo()._isEvent)
					{
						if (_mapInfoDisplay.gameObject.activeInHierarchy)
						{
							_mapInfoDisplay.gameObject.SetActive(false);
						}
						_mapInfoDisplayEvents.UpdateDisplay(mapInfoElement, (mapInfoElement.GetSnapTransform() != null) ? mapInfoElement.GetSnapTransform() : _cursor.transform, _mapCamera.ZoomFactor);
						mapInfoElement.Select();
					}
					else
					{
						if (_mapInfoDisplayEvents.gameObject.activeInHierarchy)
						{
							_mapInfoDisplayEvents.gameObject.SetActive(false);
						}
						_mapInfoDisplay.UpdateDisplay(mapInfoElement, (mapInfoElement.GetSnapTransform() != null) ? mapInfoElement.GetSnapTransform() : _cursor.transform, _mapCamera.ZoomFactor);
						mapInfoElement.Select();
					}
				}
			}
			else
			{
				if (_mapInfoDisplay.gameObject.activeInHierarchy)
				{
					_mapInfoDisplay.gameObject.SetActive(false);
				}
				if (_mapInfoDisplayEvents.gameObject.activeInHierarchy)
				{
					_mapInfoDisplayEvents.gameObject.SetActive(false);
				}
			}
			lastMapInfoElement = mapInfoElement;
			yield return null;
		}
	}

	/// <summary>
	/// Opening sequence. It hides and locks the OS cursor when mouse map control is on, reveals
	/// destinations that are now visible and sets the zoom. Then it fades in at _fadeRate per
	/// second (about a third of a second at 3), disables the exploration camera and takes the route
	/// snapshot.
	/// </summary>
	private IEnumerator EnterMap()
	{
		if (SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.APPLICATION_DEFAULT || SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.ENABLED)
		{
			GameUtil.Input.forceCursorInvisible = true;
			oldLockMode = Cursor.lockState;
			Cursor.lockState = CursorLockMode.Locked;
		}
		GameUtil.AddTempFlag(GameFlag.TEMP_STELLA_NAVIGATION_MAP_VISIBLE);
		GameUtil.EventManager.FireEvent(GameEventType.MAP_OPENED, null);
		_exitDelay = 0f;
		AdjustDestinationVisibility();
		// The fast-travel map uses its own zoom and starts the input loop at once instead of
		// waiting for the fade.
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP))
		{
			_mapCamera.ZoomFactor = _fastTravelMapCameraZoom;
			if (_inputCouroutine == null && (bool)_playerController)
			{
				_inputCouroutine = StartCoroutine(HandleSelectionChange());
			}
		}
		else
		{
			_mapCamera.ZoomFactor = _savedZoomFactor;
		}
		if ((bool)_playerController)
		{
			_promptControllerPiece.Focus(_playerController);
		}
		MapFXController.UpdateCrosshair();
		while (_canvasGroup.alpha != 1f)
		{
			yield return null;
			_canvasGroup.alpha += _fadeRate * Time.deltaTime;
		}
		GameUtil.ExplorationCamera.ScreenCamera.enabled = false;
		GameUtil.EventManager.FireEvent(GameEventType.MAP_COMPLETELY_OPENED, null);
		// In single-player on the normal map, the cat is stopped and placed just above the
		// player's feet, its current behaviour is interrupted, and disabling then re-enabling the
		// NPCController runs its OnDisable and OnEnable.
		if (!GameUtil.CoopMode && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP))
		{
			GameUtil.CatCharacter.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			GameUtil.CatCharacter._physicsManager.feetPosition = GameUtil.PlayerCharacter._physicsManager.feetPosition + new Vector2(0f, 0.0001f);
			GameUtil.CatCharacter._physicsManager.ClearZLayerOverride();
			if ((bool)GameUtil.CatCharacter._behaviourManager._lastBehaviour)
			{
				GameUtil.CatCharacter._behaviourManager._lastBehaviour.Interrupt();
			}
			NPCController npcController = GameUtil.CatCharacter._controller.GetComponentInChildren<NPCController>();
			if ((object)npcController == null)
			{
				UnityEngine.Debug.LogError("This line has failed because we changed the fundamental structure of the cat", gameObject);
			}
			else
			{
				npcController.enabled = false;
				npcController.enabled = true;
			}
		}
		_destinationWhenMapOpened = GameUtil.NavSystem.destination;
		_originWhenMapOpened = GameUtil.NavSystem.origin;
		_waypointsWhenMapOpened.Clear();
		// Waypoints are copied into the snapshot only while a route is being sailed. Otherwise the
		// snapshot is empty, so any confirmed route counts as changed.
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING))
		{
			_waypointsWhenMapOpened.AddRange(_waypoints);
		}
		// Clearing the handle here lets Update start the input loop on the next frame.
		_enterMapCoroutine = null;
	}

	/// <summary>
	/// Marks as revealed every destination whose position the reveal handler reports visible and
	/// that is not revealed yet.
	/// </summary>
	public void AdjustDestinationVisibility()
	{
		foreach (NavDestination destination in _destinations)
		{
			if (!destination.HasVisibility(NavVisibility.REVEALED) && IsPositionVisible(destination.transform.position))
			{
				destination.AddVisibility(NavVisibility.REVEALED, true, false);
			}
		}
	}

	/// <summary>
	/// Closing sequence. It restores the cursor and stops the move sound, then waits _exitDelay and
	/// until the trajectory reports the boat aligned. Next it re-enables the exploration camera,
	/// fades out, restores the saved zoom, hides both info panels and fires MAP_CLOSED.
	/// </summary>
	private IEnumerator ExitMap()
	{
		if (SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.APPLICATION_DEFAULT || SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.ENABLED)
		{
			GameUtil.Input.forceCursorInvisible = false;
			Cursor.lockState = oldLockMode;
		}
		AudioManager.StopLoop("Map", "Cursor_Move");
		yield return new WaitForSeconds(_exitDelay);
		while (!_navTrajectory.isBoatAligned)
		{
			yield return null;
		}
		GameUtil.ExplorationCamera.ScreenCamera.enabled = true;
		while (_canvasGroup.alpha != 0f)
		{
			yield return null;
			_canvasGroup.alpha -= _fadeRate * Time.deltaTime;
		}
		_mapCamera.ZoomFactor = _savedZoomFactor;
		_exitMapCoroutine = null;
		_mapInfoDisplay.gameObject.SetActive(false);
		_mapInfoDisplayEvents.gameObject.SetActive(false);
		GameUtil.EventManager.FireEvent(GameEventType.MAP_CLOSED, null);
		_promptControllerPiece.UnFocus();
		GameUtil.RemoveTempFlag(GameFlag.TEMP_STELLA_NAVIGATION_MAP_VISIBLE);
	}

	/// <summary>
	/// Drops the current drawn route and waypoints, then computes the nodes for a single
	/// holder-relative segment into the caller's list.
	/// </summary>
	public void ResetTravelNodes(Vector2 start, Vector2 end, List<NavTravelNode> navTravelNodes)
	{
		_navTrajectoryPath.ClearAllNavLines();
		_waypoints.Clear();
		start += (Vector2)_destinationHolder.transform.position;
		end += (Vector2)_destinationHolder.transform.position;
		CalculateNavTravelNodes(start, end, navTravelNodes);
	}

	/// <summary>
	/// Fills navTravelNodes with the destinations, objects and zones crossed by the world-space
	/// line from origin to destination. Progress values are fractions of that line.
	/// </summary>
	private void CalculateNavTravelNodes(Vector2 origin, Vector2 destination, List<NavTravelNode> navTravelNodes)
	{
		navTravelNodes.Clear();
		int hitCount = Physics2D.LinecastNonAlloc(origin, destination, _raycastHits, NavTriggerLayerMask);
		float travelDistance = Vector2.Distance(origin, destination) * (float)GameUtil.NavSystem._travelDistancePerUnit;
		for (int i = 0; i < hitCount; i++)
		{
			StandaloneNavMapInfoTrigger standaloneTrigger = _raycastHits[i].collider.GetComponent<StandaloneNavMapInfoTrigger>();

			// A standalone info trigger is skipped unless it shares its collider with a navigation
			// element.
			if (!(bool)standaloneTrigger || standaloneTrigger._shareCollider)
			{
				Rigidbody2D attachedRigidbody = _raycastHits[i].collider.attachedRigidbody;
				NavDestinationTrigger destinationTrigger = _raycastHits[i].collider.GetComponent<NavDestinationTrigger>();
				if ((bool)destinationTrigger)
				{
					// The progress is 1 when the destination lies inside the trigger, meaning
					// travel ends there. Otherwise it is the linecast entry fraction.
					float destinationProgress = (_raycastHits[i].collider.OverlapPoint(destination) ? 1f : _raycastHits[i].fraction);
					if (destinationTrigger._triggerType == NavDestinationTriggerType.CLOSE)
					{
						// A close trigger replaces any earlier node for the same destination.
						navTravelNodes.RemoveAll((NavTravelNode p) => p.destination == destinationTrigger._destination);
						navTravelNodes.Add(new NavTravelNode(destinationProgress, destinationTrigger._destination, destinationTrigger._triggerType));
						continue;
					}

					// A far trigger is added once per destination. It uses the end-of-travel
					// progress only if the destination is already hinted, and the entry fraction
					// otherwise.
					if ((object)navTravelNodes.Find((NavTravelNode p) => p.destination == destinationTrigger._destination) == null)
					{
						navTravelNodes.Add(new NavTravelNode(destinationTrigger._destination.HasVisibility(NavVisibility.HINTED) ? destinationProgress : _raycastHits[i].fraction, destinationTrigger._destination, destinationTrigger._triggerType));
					}
					continue;
				}

				// Navigation objects are found through the collider's rigidbody, and blocked ones
				// are ignored. An object marked _placeAtEndOfTravelIfPossible gets progress 1 when
				// the destination is inside it. A later hit replaces the earlier node for the same
				// object.
				NavObject navObject = (attachedRigidbody ? attachedRigidbody.GetComponent<NavObject>() : null);
				if ((bool)navObject && !navObject.blocked)
				{
					float objectProgress = (navObject._placeAtEndOfTravelIfPossible && _raycastHits[i].collider.OverlapPoint(destination)) ? 1f : _raycastHits[i].fraction;
					if (objectProgress * travelDistance >= 0f)
					{
						navTravelNodes.RemoveAll((NavTravelNode p) => p.navObject == navObject);
						navTravelNodes.Add(new NavTravelNode(objectProgress, navObject));
					}
					continue;
				}

				NavZone navZone = _raycastHits[i].collider.GetComponent<NavZone>();
				if (!(bool)navZone)
				{
					continue;
				}

				// Zone handling walks from the entry point toward the destination in 0.1 steps
				// until the point leaves the collider. It then linecasts back to find the exact
				// boundary and repeats for each later re-entry, so one zone can yield several
				// nodes.
				Vector2 entryPoint = _raycastHits[i].point;
				bool destinationInZone = false;
				// An exit within 1 unit of the origin counts as starting on the edge (progress 0,
				// no node) only when the zone cannot be passed, the destination is outside it and
				// the travel is 10 units or shorter. In every other case the limit is 0.1.
				bool isLongTravel = (origin - destination).magnitude > 10f;
				bool canBePassed = navZone.CanBePassed();
				if (!canBePassed)
				{
					int overlapCount = Physics2D.OverlapPointNonAlloc(destination, _overlapResults, NavTriggerLayerMask);
					for (int j = 0; j < overlapCount; j++)
					{
						if (_overlapResults[j] == _raycastHits[i].collider || _overlapResults[j] == navZone._associatedBlockerZone)
						{
							destinationInZone = true;
							break;
						}
					}
				}
				float exitProgress;
				Vector2 exitPoint;
				while (true)
				{
					exitProgress = -1f;
					exitPoint = entryPoint;
					exitPoint = Vector2.MoveTowards(exitPoint, destination, 0.1f);
					while (_raycastHits[i].collider.OverlapPoint(exitPoint) && exitPoint != destination)
					{
						exitPoint = Vector2.MoveTowards(exitPoint, destination, 0.1f);
					}
					if (!_raycastHits[i].collider.OverlapPoint(exitPoint))
					{
						int zoneHitCount = Physics2D.LinecastNonAlloc(exitPoint, entryPoint, _raycastHitsNavZone, NavTriggerLayerMask);
						for (int k = 0; k < zoneHitCount; k++)
						{
							if (_raycastHitsNavZone[k].collider == _raycastHits[i].collider)
							{
								// Example: origin (0,0), destination (10,0), zone spanning x 2 to
								// 5. The walk leaves the zone near x 5.1, the back linecast hits x
								// 5 and the exit progress is 0.5.
								if (Vector2.Distance(_raycastHitsNavZone[k].point, origin) > ((destinationInZone || canBePassed || isLongTravel) ? 0.1f : 1f))
								{
									exitProgress = (_raycastHitsNavZone[k].point - origin).magnitude / (destination - origin).magnitude;
								}
								else
								{
									exitProgress = 0f;
								}
								break;
							}
						}
					}
					if (exitProgress != 0f)
					{
						float entryProgress = (entryPoint - origin).magnitude / (destination - origin).magnitude;
						float fallbackProgress = (navZone.CanBePassed() ? (-1f) : 0f);
						// The node's start is the entry fraction. An entry at the origin becomes
						// -1 for a passable zone and 0 otherwise. An exit at or beyond the end, or
						// not found, is stored as -1, meaning the zone is still open.
						navTravelNodes.Add(new NavTravelNode((entryProgress > 0f) ? entryProgress : fallbackProgress, (exitProgress < 1f) ? exitProgress : (-1f), navZone));
					}
					// Exit progress -1 means the walk reached the destination still inside the
					// zone, so there is no further entry to look for.
					if (exitProgress < 0f)
					{
						break;
					}
					bool foundNextEntry = false;
					int nextHitCount = Physics2D.LinecastNonAlloc(exitPoint, destination, _raycastHitsNavZone, NavTriggerLayerMask);
					for (int l = 0; l < nextHitCount; l++)
					{
						if (_raycastHitsNavZone[l].collider == _raycastHits[i].collider)
						{
							entryPoint = _raycastHitsNavZone[l].point;
							foundNextEntry = true;
							break;
						}
					}
					if (!foundNextEntry)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only active zone colliders count. The cursor's world position is tested against each of
	/// them.
	/// </summary>
	public bool IsCursorInSelectableZone()
	{
		if (_selectableZone.Length == 0)
		{
			return true;
		}
		foreach (Collider2D zone in _selectableZone)
		{
			if (zone.gameObject.activeInHierarchy && zone.OverlapPoint(_cursor.transform.position))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first destination whose scene path matches exactly, or null.
	/// </summary>
	public NavDestination GetDestination(string destinationPath)
	{
		for (int i = 0; i < _destinations.Length; i++)
		{
			if (_destinations[i]._destinationScene.ScenePath == destinationPath)
			{
				return _destinations[i];
			}
		}
		return null;
	}

	public NavDestination GetDestinationByName(string name)
	{
		for (int i = 0; i < _destinations.Length; i++)
		{
			if (_destinations[i]._destinationScene.Name == name)
			{
				return _destinations[i];
			}
		}
		return null;
	}

	public NavDestination GetClosestDestination(Vector2 position)
	{
		return GetClosestDestination(position, false, NavVisibility.REVEALED);
	}

	/// <summary>
	/// Distances are measured in holder-relative space. Ties keep the earlier destination, and an
	/// empty list or a filter that rejects all destinations gives null. With specifyVisibility set,
	/// a destination needs a visibility at or above navVisibility in the enum's order.
	/// </summary>
	public NavDestination GetClosestDestination(Vector2 position, bool specifyVisibility = false, NavVisibility navVisibility = NavVisibility.REVEALED)
	{
		NavDestination result = null;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < _destinations.Length; i++)
		{
			float distance = Vector2.Distance(position, _destinations[i].transform.position - _destinationHolder.transform.position);
			if (distance < closestDistance && (!specifyVisibility || _destinations[i]._state.visibility >= navVisibility))
			{
				result = _destinations[i];
				closestDistance = distance;
			}
		}
		return result;
	}

	/// <summary>
	/// Tests the boat's world position against the trigger layer. It fires NavOnTriggerEnter for
	/// newly active triggers and NavOnTriggerExit for entered triggers that are no longer active or
	/// no longer overlapped.
	/// </summary>
	public void UpdateBoatTriggers()
	{
		Vector2 point = GameUtil.NavSystem.boatPosition + (Vector2)_destinationHolder.transform.position;
		int count = Physics2D.OverlapPointNonAlloc(point, _overlapResults, NavTriggerLayerMask);
		HashSet<INavBoatTrigger> activeTriggers = new HashSet<INavBoatTrigger>();
		HashSet<INavBoatTrigger> detectedTriggers = new HashSet<INavBoatTrigger>();
		for (int i = 0; i < count; i++)
		{
			if (!(_overlapResults[i] == null))
			{
				// The trigger interface is looked up on the collider first, then on its parents.
				INavBoatTrigger navBoatTrigger = _overlapResults[i].GetComponent<INavBoatTrigger>();
				if (navBoatTrigger == null)
				{
					navBoatTrigger = _overlapResults[i].GetComponentInParent<INavBoatTrigger>();
				}
				if (navBoatTrigger != null)
				{
					detectedTriggers.Add(navBoatTrigger);
					if (navBoatTrigger.NavBoatTriggerIsActive())
					{
						activeTriggers.Add(navBoatTrigger);
						if (!_activeBoatTriggers.Contains(navBoatTrigger) && !_recentlyActivatedBoatTriggers.Contains(navBoatTrigger))
						{
							navBoatTrigger.NavOnTriggerEnter();
							_activeBoatTriggers.Add(navBoatTrigger);
							_recentlyActivatedBoatTriggers.Add(navBoatTrigger);
						}
					}
				}
			}
		}
		// Forgotten triggers are collected first and removed afterwards, because a HashSet cannot
		// be changed while it is being enumerated.
		List<INavBoatTrigger> triggersToForget = new List<INavBoatTrigger>();
		foreach (INavBoatTrigger recentlyActivatedBoatTrigger in _recentlyActivatedBoatTriggers)
		{
			if (!detectedTriggers.Contains(recentlyActivatedBoatTrigger))
			{
				triggersToForget.Add(recentlyActivatedBoatTrigger);
			}
		}
		foreach (INavBoatTrigger trigger in triggersToForget)
		{
			_recentlyActivatedBoatTriggers.Remove(trigger);
		}
		List<INavBoatTrigger> triggersToExit = new List<INavBoatTrigger>();
		foreach (INavBoatTrigger activeBoatTrigger in _activeBoatTriggers)
		{
			if (!activeTriggers.Contains(activeBoatTrigger))
			{
				triggersToExit.Add(activeBoatTrigger);
			}
		}
		foreach (INavBoatTrigger trigger in triggersToExit)
		{
			_activeBoatTriggers.Remove(trigger);
			trigger.NavOnTriggerExit();
		}
	}

	/// <summary>
	/// Later additions wait behind earlier ones, because Update reads only index 0.
	/// </summary>
	public void AddDefaultPosition(ChangeNavMapDefaultCursorPosition newDefaultPosition)
	{
		_changeDefaultCursorPositions.Add(newDefaultPosition);
	}

	public void RemoveDefaultPosition(ChangeNavMapDefaultCursorPosition newDefaultPosition)
	{
		_changeDefaultCursorPositions.Remove(newDefaultPosition);
	}
}
