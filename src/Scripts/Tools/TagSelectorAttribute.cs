/*
 * Holds a UseDefaultTagFieldDrawer flag, false by default, for editor code to read.
 */
using UnityEngine;

public class TagSelectorAttribute : PropertyAttribute
{
    public bool UseDefaultTagFieldDrawer = false;
}
