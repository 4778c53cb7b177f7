/*
 * An editor-created asset holding a list of cooking property entries. Find returns the first
 * non-null entry whose property matches, or null when none does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CookingPropertiesDataTable", menuName = "Cylevo/Item/CookingPropertiesDataTable", order = 1)]
public class CookingPropertiesDataTable : ScriptableObject
{
    [Serializable]
    public class CookingPropertyDataEntry
    {
        public CookingProperty property;
    }

    public List<CookingPropertyDataEntry> _entries = new List<CookingPropertyDataEntry>();

    public CookingPropertyDataEntry Find(CookingProperty property)
    {
        // When several entries share a property, the earliest one in the list wins.
        return _entries.Find(p => p != null && p.property == property);
    }
}
