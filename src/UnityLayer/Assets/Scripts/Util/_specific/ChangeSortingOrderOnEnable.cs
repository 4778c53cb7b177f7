/*
 * Gives a tk2dSprite a fixed sorting order while this component is enabled, restoring the order
 * its renderer had beforehand on disable.
 */
using UnityEngine;

public class ChangeSortingOrderOnEnable : MonoBehaviour
{
    public tk2dSprite _sprite;

    public int _sortingOrder;

    private int _previousOrder;

    private void OnEnable()
    {
        _previousOrder = _sprite.CachedRenderer.sortingOrder;

        _sprite.SortingOrder = _sortingOrder;
    }

    private void OnDisable()
    {
        _sprite.SortingOrder = _previousOrder;
    }
}
