/// <summary>
/// Grow multiplier kinds: CONDITION is 0, while BUILDING_ABOVE (10) and NO_BUILDING_ABOVE (11) sit
/// side by side.
/// </summary>
public enum PlantingGrowMultiplierType
{
	CONDITION,
	BUILDING_ABOVE = 10,
	NO_BUILDING_ABOVE = 11
}
