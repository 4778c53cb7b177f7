/// <summary>
/// Snail kinds starting at 1, so NORMAL is 1 and SPECIAL is 2; zero has no member.
/// </summary>
public enum SnailType
{
	NORMAL = 1,
	SPECIAL
}
