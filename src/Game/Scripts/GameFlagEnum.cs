/// <summary>
/// Exposes GameFlag.NONE as a constant under this class's name.
/// </summary>
public static class GameFlagEnum
{
	public const GameFlag NONE = GameFlag.NONE;
}
