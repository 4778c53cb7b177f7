public enum MapMouseControlEnabled
{
	UNDEFINED,
	ENABLED,
	DISABLED
}
