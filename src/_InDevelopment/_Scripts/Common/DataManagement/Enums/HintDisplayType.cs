/// <summary>
/// Whether a hint is displayed globally (0) or in the world (1).
/// </summary>
public enum HintDisplayType
{
	GLOBAL,
	WORLD
}
