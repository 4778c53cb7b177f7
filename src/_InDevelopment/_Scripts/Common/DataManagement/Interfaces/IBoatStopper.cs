/// <summary>
/// Boat stopper contract made of three boolean checks: valid, destroyed and temporary.
/// </summary>
public interface IBoatStopper
{
	bool IsValid();

	bool IsDestroyed();

	bool IsTemp();
}
