/// <summary>
/// Layout orientation, where DEFAULT is 0 and INVERSED is explicitly 2, leaving 1 unused.
/// </summary>
public enum LayoutType
{
	DEFAULT,
	INVERSED = 2
}
