/*
 * Checks the agenda spirit's status flags for _statusFlag: with _state ENABLED the flag must be
 * present, and with any other state it must be absent.
 */
using UnityEngine;

public class StatusFlagAgendaCondition : MonoBehaviour,IAgendaCondition
{
    public StatusFlag _statusFlag;
    public FlagState _state;
    
    public bool IsConditionMet(Agenda agenda)
    {
        if (_state == FlagState.ENABLED)
        {
            var flags = SpiritsStateManager.GetInstance().GetStatusFlags(agenda._spiritType);
            return flags.Contains(_statusFlag);
        }
        else
        {
            var flags = SpiritsStateManager.GetInstance().GetStatusFlags(agenda._spiritType);
            return !flags.Contains(_statusFlag);
        }
    }

    public void UpdateCondition()
    {
    }
}
