/// <summary>
/// Notified when a status flag changes for a spirit type, with its new state.
/// </summary>
public interface IStatusFlagListener
{
	void StatusFlagChanged(SpiritType type, StatusFlag flag, bool hasFlag);
}
