/// <summary>
/// Mood buff state changes spaced by five: NEW is 0, RENEWAL is 5 and EXPIRED is 10.
/// </summary>
public enum MoodBuffStateChange
{
	NEW = 0,
	RENEWAL = 5,
	EXPIRED = 10
}
