/*
 * Steers a flying character along paths from the flying pathfinder, reusing the walking AI loop
 * and adjusting its output each frame. The base enumerator is stepped by hand once per frame, so
 * its yielded values are ignored and it runs at frame rate rather than on fixed steps. After each
 * step the direction may be replaced by a straight line to the waypoint, and one-way platform
 * passthrough is toggled for waypoints below.
 */
using UnityEngine;
using System.Collections;

public class FlyerAIController : AIController
{
	private PhysicsManager _physicsManager;
	private PlayerOneWayPlatformManager _platformManager;
	private bool _shouldFly;

	protected override Pathfinder pathfinder => GameUtil.PathfinderManager.FlyingPathfinder;

    protected override void Awake()
	{
		// These must be found before base.Awake, which starts the AI coroutine that reads them.
		_physicsManager = GetComponentInParent<Rigidbody2D>().GetComponentInChildren<PhysicsManager>();
		_platformManager = _physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
		base.Awake();
	}

	protected override IEnumerator AiCoroutine()
	{
		var baseAiCouroutine = base.AiCoroutine();

		while(true)
		{
			baseAiCouroutine.MoveNext();

			if(_aiDirection != Vector2.zero && _toWaypoint.y < GameConstants.verticallyDistantWaypointsTreshold)
			{
				// Fly when the path points upward, or when it is level or rising and no ground
				// contact is found within the probe range.
				_shouldFly = _aiDirection.y > 0.1f || (_aiDirection.y >= 0f && _physicsManager.GetGroundContactPoint(10f, 1f).collider == null);
			}
			else
			{
				_shouldFly = false;
			}
			if(_shouldFly)
			{
				// While flying, aim straight at the current waypoint instead of along the path
				// segment.
				_aiDirection = (currentWaypointPosition - (Vector2)_pathfindingWaypointProximityCenter.position).normalized;
			}

			// Passthrough is only considered while the waypoint lies between 3 units below and the
			// vertical threshold below the proximity center.
			if(_toWaypoint.y < -3f && _toWaypoint.y > -GameConstants.verticallyDistantWaypointsTreshold)
			{
				if(Physics2D.Raycast(_physicsManager.feetPosition + Vector2.down, Vector2.down, 100f, 1 << 14).collider != null) //Detect if theres ground under us
				{
					_platformManager._automaticPassthrough = true;
				}
				else
				{
					_platformManager._automaticPassthrough = false;
				}
			}
			else
			{
				_platformManager._automaticPassthrough = false;
			}

			yield return null;
		}
	}

	public override bool GetAction(InputType inputType)
	{
		if(inputType == InputType.FLY)
		{
			return _shouldFly;
		}
		else
		{
			return base.GetAction(inputType);
		}
	}

	protected override bool IsCloseToWaypointPoint(Vector2 waypointsDirection, Vector2 toWaypoint, float distanceToWaypoint)
	{
		if(waypointsDirection.y > 0.1f)
		{
			// On rising segments the waypoint only counts as reached while it is still above the
			// center: with accuracy 1 and segment (0,1), toWaypoint (0.5, 0.6) passes, (0.5, -0.6)
			// fails.
			return toWaypoint.y > 0 && base.IsCloseToWaypointPoint(waypointsDirection, toWaypoint, distanceToWaypoint);
		}
		else
		{
			return base.IsCloseToWaypointPoint(waypointsDirection, toWaypoint, distanceToWaypoint);
		}
	}
}
