/// <summary>
/// Navigation visibility levels from -10 up to 5; UNSEEN aliases HIDDEN, and there is no member for
/// 3.
/// </summary>
public enum NavVisibility
{
	HIDDEN = -10,
	UNSEEN = HIDDEN,
	HINTED = 0,
	KNOWN = 1,
	REVEALED = 2,
	DISCOVERED = 4,
	VISITED = 5
}
