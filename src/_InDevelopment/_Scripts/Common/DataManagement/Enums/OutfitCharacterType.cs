/// <summary>
/// The character an outfit belongs to, either STELLA (0) or CAT (1).
/// </summary>
public enum OutfitCharacterType
{
	STELLA,
	CAT
}
