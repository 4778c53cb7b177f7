/*
 * An action that converts one inventory item into another using a transformation table.
 */
using UnityEngine;

public class ESTransformResource : ESAction
{
    public ItemTransformationTable _transformationTable;
    private ItemTransformation _activeTransformation;

    /// <summary>
    /// Picks the first item held with a count above zero that the table can transform and remembers
    /// that transformation for completion; with no match the click is refused.
    /// </summary>
    protected override bool CanDoAction()
    {
        foreach (var item in _simulator.inventory._items.Keys)
        {
            if (_simulator.inventory.HasItem(item))
            {
                ItemTransformation transformation = _transformationTable.GetTransformation(item);

                if (transformation != null)
                {
                    _activeTransformation = transformation;
                    return true;
                }
            }
        }

        return false;
    }

    protected override void CompleteActionInternal()
    {
        // The source may have been used up while the action ran, so it is checked again before one
        // unit is swapped.
        if (_simulator.inventory.HasItem(_activeTransformation._from))
        {
            _simulator.inventory.RemoveItem(_activeTransformation._from);
            _simulator.inventory.AddItem(_activeTransformation._to);
        }
        
        _activeTransformation = null;
        
        base.CompleteActionInternal();
    }
}
