/// <summary>
/// Navigation destination trigger kinds; STANDARD is an alias sharing CLOSE's value of 0.
/// </summary>
public enum NavDestinationTriggerType
{
	CLOSE,
	FAR,
	FOG_OF_WAR,
	STANDARD = CLOSE
}
