/// <summary>
/// Lets a loader report, through one boolean query, whether its extra loading work has finished.
/// </summary>
public interface IAdditionalLoader
{
	bool IsAdditionalLoadingDone();
}
