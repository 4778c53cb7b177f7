/// <summary>
/// Receives game flag changes along with the new state, and reports whether the listener is
/// temporary.
/// </summary>
public interface IFlagListener
{
	void FlagChanged(GameFlag flag, bool hasFlag);

	bool IsTemporary();
}
