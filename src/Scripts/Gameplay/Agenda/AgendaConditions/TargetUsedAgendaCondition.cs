/*
 * Passes while the agenda target manager reports _target as locked; the agenda argument goes
 * unused.
 */
using UnityEngine;

public class TargetUsedAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public WorldAgendaTarget _target;
    
    public bool IsConditionMet(Agenda agenda)
    {
        return GameUtil.AgendaTargetManager.IsLocked(_target);
    }

    public void UpdateCondition()
    {
    }
}
