/// <summary>
/// Outfit preset slots numbered 0 to 6, including the FULL_OUTFIT and FUR entries.
/// </summary>
public enum OutfitPresetType
{
	HAT,
	TOP,
	PANTS,
	FULL_OUTFIT,
	HAIR,
	SHOES,
	FUR
}
