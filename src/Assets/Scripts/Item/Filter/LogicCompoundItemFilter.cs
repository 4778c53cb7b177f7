/*
 * Combines several item filters into one verdict: AND and NAND fold every sub-filter's result with
 * and from true, OR and NOR fold with or from false, and the negated kinds invert that result.
 */
using UnityEngine;
using System.Collections.Generic;

//Allows user to use AND, OR, NAND, NOR between different condition blocks.
[CreateAssetMenu(fileName = "LogicItemFilter", menuName = "Cylevo/Item/LogicItemFilter")]
public class LogicCompoundItemFilter : BaseItemFilter
{
    public enum LogicOperation { AND, OR, NAND, NOR };
    public LogicOperation _operation;
    public List<BaseItemFilter> _combinedFilters;

	public override bool Pass(ItemStack item)
    {
        if(_operation == LogicOperation.AND || _operation == LogicOperation.NAND)
        {
            // Every filter is called, with no early exit; an empty list passes AND and fails NAND.
            bool OR = true;
            foreach (var filter in _combinedFilters)
                OR &= filter.Pass(item);
            if(_operation == LogicOperation.NAND)
                OR = !OR;
            return OR;
        }
        else
        {
            bool OR = false;
            foreach (var filter in _combinedFilters)
                OR |= filter.Pass(item);
            if (_operation == LogicOperation.NOR)
                OR = !OR;
            return OR;
        }
    }
}
