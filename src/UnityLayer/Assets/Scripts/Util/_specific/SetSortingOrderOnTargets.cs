/*
 * Holds only a sorting order and a set of target objects; the class has no methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetSortingOrderOnTargets : MonoBehaviour
{
    public int _sortingOrder;
    public GameObject[] _targets;
}
