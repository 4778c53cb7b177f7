/*
 * Answers each value lookup from the first entry, in list order, whose condition holds, or from
 * _fallback when none does. Conditions are evaluated on every call, so answers follow the current
 * game state.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/BalanceData/ConditionalBalanceData", order = 2)]
public class ConditionalBalanceData : AbstractBalanceData
{
    [System.Serializable]
    public class ConditionalBalanceElement
    {
        public EventCondition condition;
        public BalanceData balanceData;
    }

    public List<ConditionalBalanceElement> _balanceData;

    public BalanceData _fallback;

    /// <summary>
    /// Finds matching value in given conditionals and proceeds to return it.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public override float GetValue(string id)
    {
        for(int i = 0; i < _balanceData.Count; i++)
        {
            // Example: if the first condition is false and the second is true, the second entry's
            // value for id is returned.
            if(_balanceData[i].condition.Evaluate()) {
                return _balanceData[i].balanceData.GetValue(id);
            }
        }

        return _fallback.GetValue(id);
    }
}
