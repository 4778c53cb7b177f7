/*
 * Marks a field with a buttonName string and has no other logic.
 */
using UnityEngine;

public class EnumSelectionFieldAttribute : PropertyAttribute
{
    public string buttonName;
}
