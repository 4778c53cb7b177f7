/// <summary>
/// Six note identifiers, numbered 0 through 5 in declaration order.
/// </summary>
public enum Note
{
	C1,
	E1,
	G1,
	A1,
	B1,
	C2
}
