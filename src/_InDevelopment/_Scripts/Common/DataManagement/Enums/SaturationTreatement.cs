/// <summary>
/// Saturation ordering choice: LOW_FIRST, HIGH_FIRST or CLOSEST.
/// </summary>
public enum SaturationTreatement
{
	LOW_FIRST,
	HIGH_FIRST,
	CLOSEST
}
