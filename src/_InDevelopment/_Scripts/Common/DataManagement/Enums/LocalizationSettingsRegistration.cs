/// <summary>
/// Holds one compile-time constant path string, "Project/Localization", for a localization settings
/// window.
/// </summary>
public static class LocalizationSettingsRegistration
{
	public const string SettingsWindowPath = "Project/Localization";
}
