public static class GameConstants
{
	// Waypoints further apart vertically than this are reached by jumping, flying or a door, not by walking.
	public const float verticallyDistantWaypointsTreshold = 8f;
}
