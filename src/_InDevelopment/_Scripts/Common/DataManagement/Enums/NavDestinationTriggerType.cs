public enum NavDestinationTriggerType
{
	CLOSE,
	FAR
}
