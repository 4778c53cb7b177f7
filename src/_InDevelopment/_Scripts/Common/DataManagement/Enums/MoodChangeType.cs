/// <summary>
/// Whether a mood change adds (0) or removes (1).
/// </summary>
public enum MoodChangeType
{
	ADD,
	REMOVE
}
