/// <summary>
/// Categories of item that can be given, numbered 0 to 4 in declaration order.
/// </summary>
public enum ItemGiveCategory
{
	FOOD,
	MATERIAL,
	MEDECINE,
	GIFT,
	NORMAL
}
