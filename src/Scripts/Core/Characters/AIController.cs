using UnityEngine;
using Rewired;
using System.Collections;
using System;
using System.Collections.Generic;
using static Pathfinder;
using UnityEngine.EventSystems;

[Obsolete("Please upgrade to new pathfinding system")]
public class AIController : BaseController
{
	/// <summary>
	/// Number of fixed steps after the jump input is read before landing and water checks may end
	/// the jump. JUMP start is reported only while the counter still equals this value.
	/// </summary>
	protected const int jumpWaitCycles = 10;
	/**
	* The agenda attached to this AI
	*/
	public Agenda _agenda;
	/**
	* Designates whether the agent is allowed to accomplish this task by use of jumps
	*/
	public bool _canUseJumpNodes;
	/**
	* Designates whether the agent is allowed to accomplish this task by use of control powers
	*/
	public bool _canUseControlNodes;
	/**
	* Designates whether the agent is fleeing i.e. it needs to escape
	*/
	public bool _isFleeing;
	/**
	* The center object used to calculate distances when starting the searching for path and other actions related to the starting current point
	* It is set to the human, because both player and the cat use that for the search and we can't rely on the cat's aura for search center
	* because there are obstacles in the game that disable the cat's aura
	*/
	public Transform _pathfindingSearchCenter;
	/**
	* The center object used to calculate distances when dealing with waypoints
	*/
	public Transform _pathfindingWaypointProximityCenter;
	/**
	* Controlls whether the AI does anything (set to true in cutscenes for instance)
	*/
	public bool _disableAI;
	protected Vector2 _activeTargetPosition;
	protected List<Waypoint> _pathToFollow;
	protected int _waypointIndex;
	protected float _smallestDistanceToWaypoint;
	protected Vector2 _aiDirection = Vector2.zero;
	protected Vector2 _toWaypoint = Vector2.zero;

	public float _waypointAccuracy = 1f;
	public float _waypointMergeRange = 1f;

	protected bool _mustOpenDoor;
	protected bool _mustJump;
	protected bool _hasntJumpedYet;
	protected int _currentJumpWaitCycles;

	protected bool _underControl;
	protected ControlNode _activeControlNode;
	protected int _commandIndex;
	protected float _activeCommandTimer;
	protected float _lastInputForCommand;
	protected Agent agent = null;

	protected virtual Pathfinder pathfinder => GameUtil.PathfinderManager.Pathfinder;

	/// <summary>
	/// Capabilities are copied once here, so later changes to the public flags do not reach the
	/// agent.
	/// </summary>
	protected virtual void Awake()
	{
		agent = new Agent();
		agent.capabilities.canUseJumpNodes = this._canUseJumpNodes;
		agent.capabilities.canUseControlNodes = this._canUseControlNodes;
		agent.isFleeing = _isFleeing;

		// Jump and control routes call into the physics manager, so they are turned off when it
		// cannot be reached.
		if(_agenda == null || _agenda.character == null || _agenda.character._physicsManager == null)
		{
			agent.capabilities.canUseJumpNodes = false;
			agent.capabilities.canUseControlNodes = false;
		}

		StartCoroutine(AiCoroutine());
	}

	public Vector2 currentWaypointPosition
	{
		get
		{
			if(_pathToFollow != null && _waypointIndex < _pathToFollow.Count && _waypointIndex >= 0)
			{
				return _pathToFollow[_waypointIndex].position;
			}
			else
			{
				// With no valid waypoint this returns the proximity center itself, so a direction
				// computed towards it is zero.
				return _pathfindingWaypointProximityCenter.transform.position;
			}
		}
	}

	protected virtual IEnumerator AiCoroutine()
	{
		yield return null;

		pathfinder.GraphRebuilt += () =>
		{
			// Dropping the path makes the next fixed step plan again on the rebuilt graph.
			_pathToFollow = null;
		};

		while(true)
		{
			yield return new WaitForFixedUpdate();
			if(_underControl)
			{
				// The command timer runs in fixed time. After the last command, control is
				// released and normal path following resumes in the same step.
				_activeCommandTimer -= Time.fixedDeltaTime;
				if(_activeCommandTimer <= 0)
				{
					_commandIndex++;
					if(_commandIndex < _activeControlNode.commands.Count)
					{
						_activeCommandTimer = _activeControlNode.commands[_commandIndex].duration;
						_aiDirection = _activeControlNode.commands[_commandIndex].inputDirection;
						_lastInputForCommand = -1f;
					}
					else
					{
						_underControl = false;
					}
				}
			}

			if(!_underControl)
			{
				// The countdown starts only after GetActionStart has handed out the jump. Once it
				// runs out, landing or touching water ends the jump, and the path is cleared so
				// planning restarts from where the agent came down.
				if(_mustJump && !_hasntJumpedYet)
				{
					if(_currentJumpWaitCycles <= 0)
					{
						if(_agenda.character._physicsManager.isGrounded)
						{
							//Stop if grounded
							_mustJump = false;
						}
						if(_agenda.character._physicsManager._bodyCollider.IsTouchingLayers(LayerMask.GetMask("Water")))
						{
							//Stop we jumped into the water
							_mustJump = false;
						}
						if(!_mustJump)
						{
							_pathToFollow = null;
						}
					}
					else
					{
						_currentJumpWaitCycles--;
					}
				}
				if(!_mustJump)
				{
					_aiDirection = Vector2.zero;
					_toWaypoint = Vector2.zero;
					if(!_disableAI)
					{
						Vector2 newTargetPosition = Vector2.zero;

						bool justInitialized = false;
						if(_agenda != null && _agenda.activeEntry != null)
						{
							justInitialized = _agenda.activeEntry.justInitialized;
							newTargetPosition = _agenda.activeEntry.GetTargetPosition() + Vector2.up * 1f;
						}

						// The squared comparison avoids a square root. With accuracy 1, a target
						// that moved 1.2 units (1.44 > 1) triggers a new path.
						if(_pathToFollow == null || (newTargetPosition - _activeTargetPosition).sqrMagnitude > _waypointAccuracy * _waypointAccuracy || _pathToFollow.Count <= 1 || justInitialized)
						{
							//we are not following any path or are following a path with fewer than 2 nodes (this may happen when tile grid changes) or our target moved
							_activeTargetPosition = newTargetPosition;
							// Large starting value, so the first measured distance becomes the
							// minimum.
							_smallestDistanceToWaypoint = 10000f;

							bool pathfindingSuccess = false;
							var startTime = Time.time;
							CalculatePath(_pathfindingSearchCenter.position, newTargetPosition, agent, delegate(bool success, List<Pathfinder.Waypoint> path) {
									pathfindingSuccess = success;
									_pathToFollow = path;
									// The walk starts at 1 because index 0 is always read as the
									// previous waypoint.
									_waypointIndex = 1;
								});
						}

						if(_pathToFollow != null)
						{
							if(_waypointIndex < _pathToFollow.Count)
							{
								if(_pathToFollow.Count > 1) //I know this is ugly. This happens when we have arrived, but the AI hasn't yet picked a new target position and destination
								{
									bool keepTryingNextWaypoint = true;
									Vector2 waypointsDirection = Vector2.zero;

									var previousWaypoint = _pathToFollow[_waypointIndex - 1];
									float distanceToWaypoint = 0f;
									// Skips physically connected waypoints that are within merge
									// range of the starting waypoint or already within accuracy.
									// previousWaypoint is not updated inside the loop, so merge
									// range is always measured from where the walk began. The loop
									// stops on the last index.
									while(keepTryingNextWaypoint && _pathToFollow[_waypointIndex].type == Pathfinder.ConnectionType.PhysicallyConnected)
									{
										keepTryingNextWaypoint = false;
										waypointsDirection = _pathToFollow[_waypointIndex].position - _pathToFollow[_waypointIndex - 1].position;
										_toWaypoint = _pathToFollow[_waypointIndex].position - (Vector2)_pathfindingWaypointProximityCenter.position;
										distanceToWaypoint = _toWaypoint.magnitude;
										if(Vector2.Distance(previousWaypoint.position, _pathToFollow[_waypointIndex].position) <= _waypointMergeRange)
										{
											keepTryingNextWaypoint = true;
										}
										else
										{
											keepTryingNextWaypoint = distanceToWaypoint < _waypointAccuracy;
										}
										if(keepTryingNextWaypoint)
										{
											_waypointIndex++;
										}
										if(_waypointIndex >= _pathToFollow.Count) //this is the last node
										{
											_waypointIndex--;
											keepTryingNextWaypoint = false;
										}
									}

									// Recomputed because the loop may have moved the index.
									waypointsDirection = _pathToFollow[_waypointIndex].position - _pathToFollow[_waypointIndex - 1].position;
									_toWaypoint = _pathToFollow[_waypointIndex].position - (Vector2)_pathfindingWaypointProximityCenter.position;
									distanceToWaypoint = _toWaypoint.magnitude;

									_smallestDistanceToWaypoint = Mathf.Min(_smallestDistanceToWaypoint, distanceToWaypoint);

									if(!_mustJump && Mathf.Abs(_toWaypoint.y) > GameConstants.verticallyDistantWaypointsTreshold && _pathToFollow[Mathf.Max(0, _waypointIndex - 1)].type == Pathfinder.ConnectionType.Teleport) //heuristic, 800units is sometimes enough time to get through doors when switching platforms
									{
										_mustOpenDoor = true;
									}
									else
									{
										_mustOpenDoor = false;
									}

									// Moving away from the closest approach by more than the
									// accuracy forces a new path. With a closest approach of 2,
									// distance 3.5 and accuracy 1, the path is dropped. While
									// airborne with jumps allowed, the path is kept.
									if(distanceToWaypoint - _smallestDistanceToWaypoint > _waypointAccuracy)
									{
										if(!_canUseJumpNodes || _agenda.character == null || _agenda.character._physicsManager == null || _agenda.character._physicsManager.isGrounded) //outside extra sauce is intended to prevent being thrown away from walkable nodes
										{
											//Stop if we're away from the point we should be in
											_pathToFollow = null;
											waypointsDirection = Vector2.zero;
										}
									}
									else if((Mathf.Abs(waypointsDirection.y) >= GameConstants.verticallyDistantWaypointsTreshold && distanceToWaypoint <= GameConstants.verticallyDistantWaypointsTreshold) || IsCloseToWaypointPoint(waypointsDirection, _toWaypoint, distanceToWaypoint))
									{
										_waypointIndex++;
										_smallestDistanceToWaypoint = 10000f;
										if(_waypointIndex < _pathToFollow.Count) //sometimes we go out of bounds
										{
											waypointsDirection = _pathToFollow[_waypointIndex].position - _pathToFollow[_waypointIndex - 1].position;
											// The connection type is stored on the waypoint being
											// left, so the jump or control step uses the previous
											// index.
											if(_pathToFollow[_waypointIndex - 1].type == Pathfinder.ConnectionType.Jump)
											{
												if(!_mustJump)
												{
													//stop if we didn't jump previously (the player might be bumping into us - remember, we jump away from connected jump node, so this is out only chance to stop actually)
													_agenda.character._physicsManager.ChangeVelocityInternal(Vector2.zero);
												}
												_mustJump = true;
												_hasntJumpedYet = true;
												_currentJumpWaitCycles = jumpWaitCycles;
											}
											else if(_pathToFollow[_waypointIndex - 1].type == Pathfinder.ConnectionType.Control)
											{
												_agenda.character._physicsManager.ChangeVelocityInternal(Vector2.zero);
												_activeControlNode = _pathToFollow[_waypointIndex - 1].controlNode;
												_underControl = true;
												_commandIndex = 0;
												// Assumes the control node has at least one command.
												_activeCommandTimer = _activeControlNode.commands[_commandIndex].duration;
												_lastInputForCommand = -1;
											}
										}
										else
										{
											waypointsDirection = Vector2.zero;
										}
									}

									// Precedence: control input overrides the jump direction,
									// which overrides the path direction.
									_aiDirection = waypointsDirection != Vector2.zero ? waypointsDirection.normalized : Vector2.zero;
									if(_mustJump)
									{
										_aiDirection = _pathToFollow[_waypointIndex - 1].jumpNode.jumpInputDirection;
									}
									if(_underControl)
									{
										_aiDirection = _activeControlNode.commands[_commandIndex].inputDirection;
									}
								}
								else
								{
									// A one-node path has nothing to walk, so the index is pushed
									// past the end and arrival is reported below.
									_waypointIndex++;
								}

								// Reached only on the step the index passes the end. Later steps
								// fail the bounds check above until a new path is set.
								if(_pathToFollow != null && _waypointIndex >= _pathToFollow.Count)
								{
									//we finished moving to target - let Agenda handle the rest
									_agenda.activeEntry.HasReachedTargetPosition();
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Compares only the distance along the segment direction. For direction (1,0) and toWaypoint
	/// (0.5,3), the result is about 0.164 * 3.04 = 0.5, which is under an accuracy of 1 even though
	/// the waypoint is 3 units above.
	/// </summary>
	protected virtual bool IsCloseToWaypointPoint(Vector2 waypointsDirection, Vector2 toWaypoint, float distanceToWaypoint)
	{
		return Mathf.Abs(Vector2.Dot(waypointsDirection.normalized, toWaypoint.normalized)) * distanceToWaypoint < _waypointAccuracy;
	}

	protected virtual void CalculatePath(Vector2 startPoint, Vector2 endPoint, Agent agent, PathFindingCallback callback)
	{
		pathfinder.FindWaypointsAsync(startPoint, endPoint, agent, callback);
	}

	public override bool GetActionStart(InputType inputType)
	{
		if(!_disableAI && inputType == InputType.INTERACT_OPEN_DOOR && _mustOpenDoor)
		{
			return true;
		}
		else if(!_disableAI && inputType == InputType.JUMP && _mustJump && _currentJumpWaitCycles == jumpWaitCycles)
		{
			// Reading the jump start is what lets the jump countdown begin.
			_hasntJumpedYet = false;
			return true;
		}
		else if(!_disableAI && _underControl && inputType == _activeControlNode.commands[_commandIndex].input)
		{
			// _lastInputForCommand is reset to -1 for each command, so the start is reported once
			// per command. Repeated queries at the same Time.time also see it.
			if(_lastInputForCommand <= 0 || _lastInputForCommand == Time.time)
			{
				_lastInputForCommand = Time.time;
				return true;
			}
		}
		return false;
	}

	public override bool GetAction(InputType inputType)
	{
		if(!_disableAI && inputType == InputType.JUMP && _mustJump)
		{
			return true;
		}
		else if(!_disableAI && _underControl && inputType == _activeControlNode.commands[_commandIndex].input)
		{
			return true;
		}
		return false;
	}

	public override bool GetActionStop(InputType inputType)
	{
		return false;
	}

	public override Vector2 GetNormalizedDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
	{
		return _aiDirection;
	}

	public override Vector2 GetRawDirection(InputType horizontalId = InputType.HORIZONTAL, InputType verticalId = InputType.VERTICAL)
	{
		return _aiDirection;
	}

	public override bool JoystickAvailable()
	{
		return true;
	}

	public override bool CanInteractWith(Interaction interaction)
	{
		if(_disableAI)
		{
			return false;
		}

		return !interaction._excludeCharacterType.Contains(CharacterType.NPC);
	}

	public bool disableAI
	{
		get
		{
			return _disableAI;
		}
		set
		{
			_disableAI = value;
		}
	}
}
