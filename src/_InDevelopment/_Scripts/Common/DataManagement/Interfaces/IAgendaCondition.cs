/// <summary>
/// Agenda condition contract: IsConditionMet checks a given Agenda, and UpdateCondition refreshes
/// the condition's state.
/// </summary>
public interface IAgendaCondition
{
	bool IsConditionMet(Agenda agenda);

	void UpdateCondition();
}
