/// <summary>
/// Spirit loading mode, either ONE_SPIRIT (0) or ALL_SPIRITS_WITH_STATUS (10).
/// </summary>
public enum LoadSpiritType
{
	ONE_SPIRIT,
	ALL_SPIRITS_WITH_STATUS = 10
}
