/*
 * An asset, made from the editor's Create menu, that holds an item's conditional names and
 * descriptions as two lists of ConditionalLocString; it has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ConditionItemInformation", menuName = "Cylevo/Item/ConditionItemInformation", order = 1)]
public class ConditionItemInformation : ScriptableObject
{
    public List<ConditionalLocString> _conditionalItemNames = new List<ConditionalLocString>();
    public List<ConditionalLocString> _conditionalItemDescriptions = new List<ConditionalLocString>();
}
