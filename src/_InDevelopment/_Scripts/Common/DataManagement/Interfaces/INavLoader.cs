/// <summary>
/// Exposes the name of the scene to load as a read-only string.
/// </summary>
public interface INavLoader
{
	string sceneToLoad { get; }
}
