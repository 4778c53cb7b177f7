/// <summary>
/// Chooses which glim value is referenced (sell, buy or distance), with values spaced by ten.
/// </summary>
public enum GlimValueReference
{
	SELL,
	BUY = 10,
	DISTANCE = 20
}
