/// <summary>
/// Spline walker playback modes: Once, Loop and PingPong.
/// </summary>
public enum SplineWalkerMode
{
	Once,
	Loop,
	PingPong
}
