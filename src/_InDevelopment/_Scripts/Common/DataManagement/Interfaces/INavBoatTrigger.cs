/// <summary>
/// Boat trigger enter and exit callbacks plus an active check.
/// </summary>
public interface INavBoatTrigger
{
	void NavOnTriggerEnter();

	void NavOnTriggerExit();

	bool NavBoatTriggerIsActive();
}
