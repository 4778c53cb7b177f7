/// <summary>
/// Navigation event kinds spaced by ten: STANDARD is 0, ENVIRONMENTAL is 10 and FISH_ZONE is 20.
/// </summary>
public enum NavEventType
{
	STANDARD,
	ENVIRONMENTAL = 10,
	FISH_ZONE = 20
}
