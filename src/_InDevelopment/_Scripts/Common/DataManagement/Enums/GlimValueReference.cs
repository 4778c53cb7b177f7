public enum GlimValueReference
{
	SELL,
	BUY = 10
}
