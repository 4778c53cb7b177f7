using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GridSelectorPiece : SelectorPiece, GridSelectorUtility.IGridSelectorBehaviour
{
    public GridSelectorUtility.GridSettings _gridSettings;
    public GridSelectorUtility.BehaviourSettings _gridBehaviourSettings;
    public GridSelectorUtility.GridControls _gridControls;
    
    /// <summary>
    /// The children selectable pieces
    /// </summary>
    protected List<SelectablePiece> _items = new();
    public int currentIndex { get; private set; }
    
    private IEnumerator _behaviourCoroutine;
    
    /// <summary>
    /// Controller for disabling/enabling rect transform properties that we can drive
    /// </summary>
    private DrivenRectTransformTracker drtt;
    private GridSelectorUtility.GridContentBounds _currentContentBounds;
    private Vector2 lastMousePosition;

    private GridSelectorUtility.SelectionBehaviour initBehaviour;

    public GridSelectorUtility.GridSettings gridSettings => _gridSettings;
    public GridSelectorUtility.BehaviourSettings behaviourSettings => _gridBehaviourSettings;

    /// <summary>
    /// Order matters: items must be collected before InitLayout sizes the content from their count,
    /// and the layout must exist before Select highlights an item.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        drtt.Add(this, _gridSettings.content, DrivenTransformProperties.AnchoredPosition);
        // Captured before mouse input can switch selectionBehaviour to ScrollWheel, so keyboard or
        // pad navigation can restore the configured mode later.
        initBehaviour = _gridBehaviourSettings.selectionBehaviour;
        CollectExistingChildItems();
        InitLayout();
        Select(_gridBehaviourSettings.startingIndex);
        // Only runs when OnShown has already created the behaviour coroutine, because
        // ForceCompleteTransition calls MoveNext on it without a null check.
        if (_behaviourCoroutine != null)
        {
            ForceCompleteTransition();
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        
        if (_gridBehaviourSettings.resetIndexOnShow)
        {
            Select(_gridBehaviourSettings.startingIndex);
        }
		// A fresh enumerator for each show; the previous one was stopped by StopAllCoroutines in
		// OnHidden.
		_behaviourCoroutine = GridSelectorUtility.GetBehaviourForSelector(this);
        
        if (_behaviourCoroutine != null)
        {
            // StartCoroutine only advances the enumerator to its first yield, so nothing moves
            // yet. ForceCompleteTransition then runs one step with zero transition time, so the
            // grid is in place before it is drawn.
            StartCoroutine(_behaviourCoroutine);
            ForceCompleteTransition();
        }
        
        UpdateLayout();
    }

    /// <summary>
    /// Caches the range the content's world position may take: centred on the viewport, sized by
    /// how far the grid exceeds the viewport. Example: a 600-unit grid in a 400-unit viewport gives
    /// size.y 200, so the content may sit up to 100 either side of the viewport centre. A grid
    /// smaller than the viewport gives a negative size.
    /// </summary>
    private void UpdateContentBounds()
    {
        if (_currentContentBounds == null)
        {
            _currentContentBounds = new GridSelectorUtility.GridContentBounds();
        }
                
        Vector2 viewportMinAbs = _gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.min);
        Vector2 viewportMaxAbs = _gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.max);
        Vector2 viewportCenterAbs = _gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.center);

        var gridBounds = GridSelectorUtility.ComputeGridBounds(_items.Count, _gridSettings);
        // ComputeGridBounds works in content-local units, and converting to world space keeps it
        // comparable with the viewport corners.
        gridBounds.size = _gridSettings.content.TransformVector(gridBounds.size);
        
        _currentContentBounds.size = gridBounds.size - (viewportMaxAbs - viewportMinAbs);
        _currentContentBounds.center = viewportCenterAbs;
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        // Releases the driven properties so they can be edited again; the values already written
        // to them are kept.
        drtt.Clear();
        StopAllCoroutines();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        var mouseDiff = (Vector2)Input.mousePosition - lastMousePosition;
        if (_gridSettings.mouseRaycaster != null)
        {
            // The movement check keeps a still cursor resting over an item from taking the
            // selection back after keyboard or pad navigation. Because 0.1 is compared against the
            // squared distance, the cursor must move about 0.32 pixels.
            if (activeController.IsUsingKeyboardAndMouse() && mouseDiff.sqrMagnitude > 0.1f)
            {
                var c = activeController.GetMousedOverComponent<SelectablePiece>(_gridSettings.mouseRaycaster);
                if (c != null && _items.Contains(c))
                {
                    if (selectedPiece != c)
                    {
                        if (_gridBehaviourSettings.mouseBehaviour == MouseBehaviour.SelectOnHover)
                        {
                            Select(c);
                        }
                        // Hovering any other item hands content movement to the scroll wheel, even
                        // when hovering does not select.
                        _gridBehaviourSettings.selectionBehaviour = GridSelectorUtility.SelectionBehaviour.ScrollWheel;
                    }
                }
            }
            
            if (Input.GetMouseButtonDown(0) && _gridBehaviourSettings.mouseBehaviour == MouseBehaviour.SelectOnClick)
            {
                var c = activeController.GetMousedOverComponent<SelectablePiece>(_gridSettings.mouseRaycaster);
                if (c != null && _items.Contains(c))
                {
                    if (selectedPiece != c)
                    {
                        Select(c);
                        _gridBehaviourSettings.selectionBehaviour = GridSelectorUtility.SelectionBehaviour.ScrollWheel;
                    }
                }
            }
        }
        
        var nextIndex = _gridControls.SelectNextGridIndex(activeController, _gridSettings, currentIndex,
            _items.Count);
        
        if (nextIndex != currentIndex && nextIndex < _items.Count)
        {
            Select(nextIndex);

            // Keyboard or pad navigation restores the configured behaviour, so the content follows
            // the selection again.
            _gridBehaviourSettings.selectionBehaviour = initBehaviour;
        }
        
        // Must run last, so the next frame's difference covers exactly one frame.
        lastMousePosition = Input.mousePosition;
    }

    protected virtual void InitLayout()
    {
        if (_gridSettings.viewport == null || _gridSettings.content == null)
        {
            return;
        }
        
        // Clearing releases every property this tracker drives before SizeDelta is re-added;
        // UpdateLayout then re-adds each item's AnchoredPosition.
        drtt.Clear();
        drtt.Add(this, _gridSettings.content, DrivenTransformProperties.SizeDelta);

        //calculate size of content then align all of the items to properly fit it
        UpdateLayout();
    }

    /// <summary>
    /// Recalculates placement of each item and the content's size
    /// </summary>
    public virtual void UpdateLayout()
    {
        // Must run first, because GetItemPosition offsets by half of the content's sizeDelta.
        ResizeContent();

        for (int i = 0; i < _items.Count; ++i)
        {
            drtt.Add(this, _items[i].rectTransform, DrivenTransformProperties.AnchoredPosition);
            
            var positionInGrid = GridSelectorUtility.GetItemPosition(i, gridSettings);
            var worldPos = (Vector3)positionInGrid;
            worldPos.z = _gridSettings.content.position.z;

            // GetItemPosition returns a world point, hence position rather than anchoredPosition.
            // The z value comes from the content so items stay in its plane.
            _items[i].transform.position = worldPos;
        }
        
        // The bounds depend on the resized content, so they are computed after layout.
        UpdateContentBounds();
    }

    /// <summary>
    /// Utility for collecting any provided items within the content transform, given we dynamically set the grid... Temporary/WIP
    /// </summary>
    private void CollectExistingChildItems()
    {
        // Only direct children carrying a SelectablePiece are collected, and sibling order defines
        // each item's grid index. Items are appended, so _items must be cleared before collecting
        // again.
        foreach (Transform child in _gridSettings.content)
        {
            var p = child.GetComponent<SelectablePiece>();
            if (p != null)
            {
                _items.Add(p);
            }
        }
    }

    /// <summary>
    /// Selects the given piece in the grid
    /// </summary>
    /// <param name="item">SelectablePiece</param>
    public void Select(SelectablePiece item)
    {
        if (!_items.Contains(item))
        {
            return;
        }
		
        Select(_items.IndexOf(item));
    }

    /// <summary>
    /// Selects the cell in the grid at the given index
    /// </summary>
    /// <param name="index">index of cell to select</param>
    public void Select(int index)
    {
        // The previous piece is reset even when the list is empty. With no items, currentIndex and
        // selectedPiece keep their old values.
        if (selectedPiece != null)
        {
            selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
        }
		
        if (_items.Count == 0)
        {
            return;
        }
        // Example: with 5 items, index 9 selects 4 and -1 selects 0.
        index = Mathf.Clamp(index, 0, _items.Count - 1);
        currentIndex = index;
        _items[index].SetState(SelectablePiece.SelectionState.Hovered, false);
        selectedPiece = _items[index];
    }

    /// <summary>
    /// Resizes the content RectTransform so it can fit all the items. Call UpdateLayout after this to recalibrate the item positions as well.
    /// </summary>
    private void ResizeContent()
    {
        var res = GridSelectorUtility.ComputeGridBounds(_items.Count, _gridSettings);
        // Setting sizeDelta sets the size only while the content's min and max anchors coincide.
        _gridSettings.content.sizeDelta = res.size;
    }

    /// <summary>
    /// Forces the behaviour coroutine to immediately complete its movement.
    /// This is for whenever you need to instantly get the grid transitioned before it gets rendered,
    /// such as when first opening a menu and the current behaviour tries to transition the grid in.
    /// </summary>
    public void ForceCompleteTransition()
    {
        // We do this because some scrolling behaviours do not use the scroll time
        var stime = behaviourSettings.transitionTime;
        _gridBehaviourSettings.transitionTime = 0;
        // Requires a non-null _behaviourCoroutine. This advances it by exactly one frame's step.
        _behaviourCoroutine.MoveNext();
        _gridBehaviourSettings.transitionTime = stime;
    }

    protected override void OnValidate()
    {
        if (GameUtil.ShouldCancelOnValidate(this, gameObject)) return;
        
        base.OnValidate();
        
        // if we're not playing and we have a content transform, we're ready to initialize
        if (Application.isPlaying)
        {
            return;
        }
        
        if (_gridSettings.content == null)
        {
            return;
        }

        // Collect again from scratch so children added or removed in the hierarchy are reflected.
        _items.Clear();
        CollectExistingChildItems();
        InitLayout();

        // alligns the content to be at the first cell of the grid, within its viewport
        var contentPos = (Vector3)(_gridSettings.content.sizeDelta / 2 - _gridSettings.cellSize / 2);
        contentPos.z = 0;
        contentPos.x = (_gridSettings.orientation == GridSelectorUtility.Orientation.Horizontal) ? -contentPos.x : 0;
        contentPos.y = ((_gridSettings.orientation == GridSelectorUtility.Orientation.Vertical) ? contentPos.y : 0);
        _gridSettings.content.localPosition = -contentPos;
    }

    /// <summary>
    /// Clears the drivers.
    /// Note: clearing the driven rect transform properties does NOT reset any changes made to the transform's values.
    /// These properties must be reset to edit the properties in the editor again.
    /// </summary>
    void ClearDrivenIfDisabled()
    {
        if (!isActiveAndEnabled)
        {
            drtt.Clear();
        }
    }

    void OnDrawGizmosSelected()
    {
    }

    public override void ResetSelection()
    {
        Select(_gridBehaviourSettings.startingIndex);
        ForceCompleteTransition();
    }

    public GridSelectorUtility.GridContentBounds CurrentContentBounds()
    {
        return _currentContentBounds;
    }

    public Rect CurrentSelectableBounds()
    {
        return GridSelectorUtility.ComputeGridBounds(_items.Count, _gridSettings);
    }

    public Vector3 CurrentSelectionPosition()
    {
        // Throws if nothing has been selected yet, which is the case for a grid with no items.
        return selectedPiece.transform.position;
    }
}
