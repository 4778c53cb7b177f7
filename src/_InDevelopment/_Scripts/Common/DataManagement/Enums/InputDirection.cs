/// <summary>
/// Five input directions, with NONE as the zero default and then DOWN, LEFT, RIGHT and UP.
/// </summary>
public enum InputDirection
{
	NONE,
	DOWN,
	LEFT,
	RIGHT,
	UP
}
