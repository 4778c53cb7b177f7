//don't use LayoutGroup for this, since its child elements are parentable and likely need to be on a different RectTransform

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LayoutGroupObjectSelectorPiece<T> : ObjectSelectorPiece<T>
{
    public RectTransform         _layoutGroup;
    public SelectablePiece       _selectableTemplate;
    /// <summary>
    /// Items per row for grid navigation; 0 disables the row-edge checks, and up/down then step by
    /// zero.
    /// </summary>
    public int                   _verticalStepSize;
    /// <summary>
    /// Directional input must exceed this value, as well as register as positive, before a move
    /// happens.
    /// </summary>
    public float                 _controlActivationThreshold = 0.6f;
    public bool                  defaultSelect;
    public ConfigurableInput     moveRight;
    public ConfigurableInput     moveLeft;
    public ConfigurableInput     moveUp;
    public ConfigurableInput     moveDown;

    /// <summary>
    /// Index into _items of the current selection, kept in range by the clamp in Select.
    /// </summary>
    public int currentIndex { get; private set; }

    /// <summary>
    /// Pieces for non-null objects, keyed by the object; null slots cannot be dictionary keys and
    /// are tracked in _emptyDisplays.
    /// </summary>
    private Dictionary<T, SelectableObjectPiece<T>> _itemLookup       = new Dictionary<T, SelectableObjectPiece<T>>();
    /// <summary>
    /// Objects in the order added, including null placeholders; this matches the order in which
    /// pieces were instantiated under _layoutGroup.
    /// </summary>
    private List<T>                                 _items            = new List<T>();
    /// <summary>
    /// Pieces created for null objects, removed last-in first-out by Remove(null).
    /// </summary>
    private List<SelectableObjectPiece<T>>          _emptyDisplays    = new List<SelectableObjectPiece<T>>();
    private SelectableObjectPiece<T>                _castTemplate;

    protected override void Init()
    {
        base.Init();

        // OnValidate allows only SelectableObjectPiece<T> templates, so this cast keeps the
        // assigned template.
        _castTemplate = _selectableTemplate as SelectableObjectPiece<T>;

        //destroy layout content
        while (_layoutGroup.childCount > 0)
        {
            // Detaching before Destroy drops childCount immediately; Destroy alone takes effect at
            // end of frame, so the loop would never end.
            Transform child = _layoutGroup.GetChild(0);
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Sets the previous piece back to Normal, clamps the index and hovers the new piece. With 5
    /// items, Select(7) picks 4 and Select(-1) picks 0. With no items it returns after the
    /// unhighlight, leaving selectedObject unchanged.
    /// </summary>
    private void Select(int index)
    {
        if(selectedObject != null && _itemLookup.ContainsKey(selectedObject))
            _itemLookup[selectedObject].SetState(SelectablePiece.SelectionState.Normal, false);

        if (_items.Count == 0)
            return;

        index = Mathf.Clamp(index, 0, _items.Count - 1);

        currentIndex   = index;
        selectedObject = _items[index];
        // A null placeholder slot can be selected; it then has no piece.
        selectedPiece  = selectedObject != null ? _itemLookup[selectedObject] : null;

        if (selectedObject != null)
            _itemLookup[selectedObject].SetState(SelectablePiece.SelectionState.Hovered, false);
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Restores the hover look on the remembered selection when shown again.
        if (selectedObject != null)
            _itemLookup[selectedObject].SetState(SelectablePiece.SelectionState.Hovered, false);
    }

    protected override void OnFocused()
    {
        base.OnFocused();

        if (selectedObject != null)
            _itemLookup[selectedObject].SetState(SelectablePiece.SelectionState.Hovered, false);
    }

    /// <summary>
    /// Losing focus drops the hover look, but selectedObject and currentIndex are kept for when
    /// focus returns.
    /// </summary>
    protected override void OnFocusLost()
    {
        base.OnFocusLost();

        if (selectedObject != null)
            _itemLookup[selectedObject].SetState(SelectablePiece.SelectionState.Normal, false);
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        if (moveRight.GetInput(activeController) > _controlActivationThreshold &&
            moveRight.GetInputPositive(activeController, true))
        {
            // With a step of 4, index 3 is the last column (3 % 4 == 3), so right is blocked
            // there; past the end of the list, Select clamps instead.
            if(!(_verticalStepSize != 0 && currentIndex % _verticalStepSize == _verticalStepSize-1))
            {
                Select(currentIndex + 1);
            }
        }

        if (moveLeft.GetInput(activeController) > _controlActivationThreshold &&
            moveLeft.GetInputPositive(activeController, true))
        {
            // Blocked in the first column: with a step of 4, indices 0, 4, 8 cannot move left.
            if (!(_verticalStepSize != 0 && currentIndex % _verticalStepSize == 0))
            {
                Select(currentIndex - 1);
            }
        }

        if (moveUp.GetInput(activeController) > _controlActivationThreshold &&
            moveUp.GetInputPositive(activeController, true))
        {
            // Moves one row up only if it stays in range: with a step of 4, index 2 would give -2
            // and is ignored.
            if (currentIndex - _verticalStepSize >= 0)
                Select(currentIndex - _verticalStepSize);
        }

        if (moveDown.GetInput(activeController) > _controlActivationThreshold &&
            moveDown.GetInputPositive(activeController, true))
        {
            // Moves one row down only onto an existing item: with 10 items and a step of 4, index
            // 7 cannot go to 11.
            if (currentIndex + _verticalStepSize < _items.Count)
                Select(currentIndex + _verticalStepSize);
        }
    }

    public override void Add(T newObject)
    {
        // Instantiated as a child of _layoutGroup, so display order follows call order.
        SelectableObjectPiece<T> newPiece = Instantiate(_castTemplate, _layoutGroup);
        newPiece.SetObject(newObject);

        if (newObject != null)
        {
            _itemLookup[newObject] = newPiece;
        }
        else
        {
            _emptyDisplays.Add(newPiece);
        }

        _items.Add(newObject);
    }

    public override void AddRange(IEnumerable<T> newObjects)
    {
        foreach(T newObject in newObjects)
        {
            Add(newObject);
        }
    }

    public override void Clear()
    {
        // Iterates a copy because Remove changes _items during the loop.
        foreach(T remove in new List<T>(_items))
        {
            Remove(remove);
        }
    }

    /// <summary>
    /// A non-null object destroys its own piece; a null destroys the most recently added empty
    /// display. _items.Remove then drops the first equal entry.
    /// </summary>
    public override void Remove(T removeObject)
    {
        if (removeObject != null && _itemLookup.ContainsKey(removeObject))
        {
            //layout group disabled crap
            _itemLookup[removeObject].rectTransform.SetParent(null);
            // The lookup entry is removed right away, though the GameObject itself only goes at
            // end of frame.
            Destroy(_itemLookup[removeObject].gameObject);
            _itemLookup.Remove(removeObject);
        }
        else if(removeObject == null && _emptyDisplays.Count > 0)
        {
            SelectableObjectPiece<T> display = _emptyDisplays[_emptyDisplays.Count - 1];
            _emptyDisplays.RemoveAt(_emptyDisplays.Count - 1);

            //I dont know why - but this is needed to avoid null ref exceptions from layout group dirtying
            display.rectTransform.SetParent(null);
            Destroy(display.gameObject);
        }

        _items.Remove(removeObject);
    }

    /// <summary>
    /// Replaces all content. With defaultSelect, the old currentIndex is reapplied and clamped:
    /// index 6 with 3 new items selects 2.
    /// </summary>
    public override void Set(IEnumerable<T> objects)
    {
        Clear();
        AddRange(objects);

        if (defaultSelect)
            Select(currentIndex);
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        if(_selectableTemplate != null)
        {
            // A template of the wrong type is cleared so Init never casts it.
            if(!(_selectableTemplate is SelectableObjectPiece<T>))
            {
                _selectableTemplate = null;
                Debug.LogError("Template must be SelectableObjectPiece<T>", gameObject);
            }
        }
    }

    public override void DisableOption(T disableObject)
    {
        // Objects without a piece in the lookup are ignored.
        if (_itemLookup.ContainsKey(disableObject))
        {
            _itemLookup[disableObject].DisableSelectable();
        }
    }

    public override void EnableOption(T enableObject)
    {
        if (_itemLookup.ContainsKey(enableObject))
        {
            _itemLookup[enableObject].EnableSelectable();
        }
    }

    public override void EnableAll()
    {
        foreach(T item in _items)
        {
            // Null placeholders have no lookup entry, so they are skipped.
            if (item != null)
                _itemLookup[item].EnableSelectable();
        }
    }

    public override void DisableAll()
    {
        foreach (T item in _items)
        {
            if (item != null)
                _itemLookup[item].DisableSelectable();
        }
    }

    public override bool TrySelectObject(T obj, bool immediate = false)
    {
        // Returns false and leaves the selection as it was when obj is absent; otherwise the first
        // matching index is selected. The immediate flag is not used here.
        if (!_items.Contains(obj))
            return false;

        Select(_items.IndexOf(obj));

        return true;
    }

    public override void ResetSelection()
    {
        // Selects the first slot; with no items it only unhighlights the current piece.
        Select(0);
    }
}
