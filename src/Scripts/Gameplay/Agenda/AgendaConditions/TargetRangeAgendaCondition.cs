/*
 * Compares the agenda's position with every world target the manager returns for _target, using
 * _range as the radius and one of four modes. The two helpers test "any within" and "all within",
 * and the outside modes are their negations. Outside-any therefore means at least one target is
 * farther than _range, and outside-all means none is within it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetRangeAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public SearchableAgendaTarget _target;
    public float _range;
    public RangeConditionOptions _mode;

    public enum RangeConditionOptions
    {
        WithinRadiusOfAnyTarget,
        WithinRadiusOfAllTargets,
        OutsideRadiusOfAnyTarget, 
        OutsideRadiusOfAllTargets
    }

    public bool IsConditionMet(Agenda agenda)
    {
        // With no targets found, the within-any and outside-any modes fail and the within-all and
        // outside-all modes pass.
        List<WorldAgendaTarget> worldAgendaTargets = GameUtil.AgendaTargetManager.GetAllTargets(_target.target,true);

        switch (_mode)
        {
            case RangeConditionOptions.WithinRadiusOfAnyTarget:
                return WithinRadiusOfAnyTarget(agenda.transform.position, worldAgendaTargets);
            case RangeConditionOptions.WithinRadiusOfAllTargets:
                return WithinRadiusOfAllTargets(agenda.transform.position, worldAgendaTargets);
            case RangeConditionOptions.OutsideRadiusOfAnyTarget:
                return !WithinRadiusOfAllTargets(agenda.transform.position, worldAgendaTargets);
            case RangeConditionOptions.OutsideRadiusOfAllTargets:
                return !WithinRadiusOfAnyTarget(agenda.transform.position, worldAgendaTargets);
        }

        return false;
    }

    private bool WithinRadiusOfAnyTarget(Vector3 position, IEnumerable<WorldAgendaTarget> targets)
    {
        foreach (WorldAgendaTarget target in targets)
        {
            // A distance equal to _range counts as within, so with range 3 a distance of exactly 3
            // passes.
            if (Vector3.Distance(target.transform.position, position) <= _range)
                return true;
        }
        return false;
    }

    private bool WithinRadiusOfAllTargets(Vector3 position, IEnumerable<WorldAgendaTarget> targets)
    {
        foreach (WorldAgendaTarget target in targets)
        {
            if (Vector3.Distance(target.transform.position, position) > _range)
                return false;
        }               
        return true;
    }

    public void UpdateCondition()
    {
    }
}
