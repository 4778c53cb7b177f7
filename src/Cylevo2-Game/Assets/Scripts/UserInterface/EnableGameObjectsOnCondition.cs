/*
 * On enable, sets each listed object active when Condition returns true for its list index, which
 * is always true by default; on disable, turns all of them off. Subclasses override Condition to
 * choose.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableGameObjectsOnCondition : MonoBehaviour
{
    public List<GameObject> _toggleObjects = new List<GameObject>();

    protected virtual void OnEnable()
    {
        var count = 0;
        foreach (var go in _toggleObjects)
        {
            go.SetActive(Condition(count));
            count++;
        }
    }

    protected virtual void OnDisable()
    {
        foreach (var go in _toggleObjects)
        {
            go.SetActive(false);
        }
    }

    protected virtual bool Condition(int indexOfToggleGameObject)
    {
        return true;
    }
}
