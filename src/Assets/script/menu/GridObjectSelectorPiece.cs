/*
 * A generic Unity UI grid that lays out one instantiated template piece per item, or a fixed
 * buffer of pieces when the Streaming optimization is selected, and keeps a single selected item
 * highlighted. Items live in _items, and piece i always shows item _displayOffest + i. In
 * streaming mode, UpdateStreamedContent moves that window by whole rows or columns as the content
 * scrolls past the viewport center, then rebinds the pieces. Select only changes the selection and
 * recomputes the content bounds, while ForceSelect also moves the content straight to the target.
 * Every item-list mutator ends by resizing or rebinding the pieces and refreshing the bounds, so
 * pieces, selection and scroll range stay consistent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridObjectSelectorPiece<T> : ObjectSelectorPiece<T>, GridSelectorUtility.IGridSelectorBehaviour
{
    /// <summary>
    /// Index of the selected item in _items, or -1 once the list has been emptied through Select or
    /// ForceSelect.
    /// </summary>
    public int currentIndex { get; private set; }

    public GridObjectSelectorSettings _selectorSettings = null;

    public GridSelectorUtility.GridSettings _gridSettings = null;
    public GridSelectorUtility.GridControls _gridControls = null;
    public GridSelectorUtility.BehaviourSettings _gridBehaviourSettings = null;

    public GridSelectorUtility.GridSettings gridSettings => _gridSettings;
    public GridSelectorUtility.BehaviourSettings behaviourSettings => _gridBehaviourSettings;

    /// <summary>
    /// Set to true only for the duration of the initial, on-show and on-focus selection calls, then
    /// reset to false. Because it is public, other code can read it while those calls run.
    /// </summary>
    [HideInInspector]
    public bool _firstSelect = false;

    protected List<SelectableObjectPiece<T>> _displayPieces = new List<SelectableObjectPiece<T>>();
    protected List<T> _items = new List<T>();
    protected HashSet<T> _disabledItems = new HashSet<T>();

    /// <summary>
    /// Index of the item shown by the first display piece. It only changes in ShiftUp and
    /// ShiftDown, always in steps of orientationConstraint, so it stays 0 outside streaming mode.
    /// </summary>
    private int _displayOffest = 0;
    private IEnumerator _behaviourCoroutine = null;

    /// <summary>
    /// Marks the content pivot and the piece anchored positions as driven by this component, so the
    /// editor shows them as not editable. Clear releases them.
    /// </summary>
    private DrivenRectTransformTracker drtt; 

    private SelectableObjectPiece<T> _typeCastTemplate = null;

    /// <summary>
    /// World position of this rect at the last bounds computation. UpdateVisible compares against
    /// it to detect a moved selector; the infinite start value never matches a real position.
    /// </summary>
    private Vector2 _lastBoundsUpdatePosition = Vector2.positiveInfinity;

    /// <summary>
    /// Makes Add, InsertRange and Set apply the configured starting index only the first time items
    /// arrive after initialization.
    /// </summary>
    private bool startingIndexSelected = false;
    private GridSelectorUtility.GridContentBounds _currentContentBounds;


    /// <summary>
    /// Selection behaviour captured at Init. Hover and click switch the shared settings to
    /// ScrollWheel, and keyboard or controller navigation restores this value.
    /// </summary>
    private GridSelectorUtility.SelectionBehaviour initBehaviour;
    private Vector2 lastMousePosition;

    /// <summary>
    /// Order matters here: the template cast, clearing of old children and piece spawning must
    /// happen before the bounds can be computed, and the bounds must exist before ForceSelect uses
    /// them.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        lastMousePosition = Input.mousePosition;
        initBehaviour = _gridBehaviourSettings.selectionBehaviour;

        _firstSelect = true;

        _typeCastTemplate = _selectorSettings.selectableTemplate as SelectableObjectPiece<T>;
        if (_typeCastTemplate == null)
        {
            Debug.LogError("Template must be SelectableObjectPiece<T>", gameObject);
        }

        // InitLayout below clears the tracker again, so once the layout is initialized this entry
        // is replaced by the pivot entry.
        drtt.Add(this, _gridSettings.content, DrivenTransformProperties.AnchoredPosition);

        // Removes any pieces left under the content, for example ones placed in the editor by
        // OnValidate, so only spawned pieces remain.
        ClearExistingChildItems();

        InitLayout();

        UpdateContentBounds();

        // With no items yet, the starting selection is deferred to the first Add, InsertRange or
        // Set after initialization.
        if (_items.Count > 0 && !startingIndexSelected)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }

        _firstSelect =  false;
    }

    /// <summary>
    /// Starts the selection behaviour coroutine supplied by GridSelectorUtility and resyncs the
    /// piece count with the items, which may have changed while hidden, because the list mutators
    /// only touch pieces while visible.
    /// </summary>
    protected override void OnShown()
    {
        base.OnShown();
        _firstSelect = true;
        if (_gridBehaviourSettings.resetIndexOnShow)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
        }

        // The coroutine is kept in a field. OnHidden stops it, together with every other coroutine
        // on this component.
        _behaviourCoroutine = GridSelectorUtility.GetBehaviourForSelector(this);
        if (_behaviourCoroutine != null)
        {
            StartCoroutine(_behaviourCoroutine);
        }

        UpdateItemCount();

        // Puts the selected piece into the Normal state without the flag that OnFocused passes
        // when it sets Hovered.
        if (selectedObject != null && focused)
        {
            var selectablePiece = GetCurrentPieceForItem(selectedObject);
            if (selectablePiece != null)
            {
                selectablePiece.SetState(SelectablePiece.SelectionState.Normal, false);
            }
        }

        _firstSelect = false;
    }

    /// <summary>
    /// Releases all driven rect properties and stops the behaviour coroutine started in OnShown.
    /// </summary>
    protected override void OnHidden()
    {
        base.OnHidden();
        drtt.Clear();
        StopAllCoroutines();
    }

    /// <summary>
    /// Puts the piece of the already selected item into Hovered. The item has no piece if it sits
    /// outside the streaming window, in which case nothing is highlighted.
    /// </summary>
    protected override void OnFocused()
    {
        base.OnFocused();
        if(selectedObject != null)
        {
            _firstSelect = true;
            var selectablePiece = GetCurrentPieceForItem(selectedObject);
            if (selectablePiece != null)
            {
                selectablePiece.SetState(SelectablePiece.SelectionState.Hovered, true);
            }
            _firstSelect = false;
        }

    }

    /// <summary>
    /// Drops the highlight of the selected piece back to Normal. The selection itself is kept, so
    /// OnFocused can restore it.
    /// </summary>
    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        if (selectedObject != null)
        {
            var selectablePiece = GetCurrentPieceForItem(selectedObject);
            if (selectablePiece != null)
            {
                selectablePiece.SetState(SelectablePiece.SelectionState.Normal, false);
            }
        }
    }

    /// <summary>
    /// Runs every focused frame. Mouse hover or click selects a piece and switches to ScrollWheel
    /// behaviour, while grid navigation selects by index and restores the initial behaviour. The
    /// bounds are recomputed whenever the behaviour changed this frame.
    /// </summary>
    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        Vector2 mouseDelta = new Vector2(Input.mousePosition.x - lastMousePosition.x, Input.mousePosition.y - lastMousePosition.y);

        // Snapshot taken before any input is handled, so the end of the method can tell whether
        // the behaviour was switched this frame.
        var cachedSelectionBehaviour = _gridBehaviourSettings.selectionBehaviour;

        if (_gridSettings.mouseRaycaster != null)
        {
            if (activeController.IsUsingKeyboardAndMouse() && mouseDelta.sqrMagnitude > 0.1f) //This check because we need to know if the mouse is actually doing something
            {
                var targetedSelectable = activeController.GetMousedOverComponent<SelectableObjectPiece<T>>(_gridSettings.mouseRaycaster);
                if (targetedSelectable != null)
                {
                    if (_displayPieces.Contains(targetedSelectable) && selectedPiece != targetedSelectable)
                    {
                        if (_gridBehaviourSettings.mouseBehaviour == MouseBehaviour.SelectOnHover)
                        {
                            Select(targetedSelectable.target);
                        }

                        // This mutates the shared behaviour settings object, which
                        // UpdateContentBounds reads to choose how the streaming center is
                        // computed.
                        _gridBehaviourSettings.selectionBehaviour = GridSelectorUtility.SelectionBehaviour.ScrollWheel;
                    }
                }
            }

            if (Input.GetMouseButtonDown(0)  && _gridBehaviourSettings.mouseBehaviour == MouseBehaviour.SelectOnClick)
            {
                var targetedSelectable = activeController.GetMousedOverComponent<SelectableObjectPiece<T>>(_gridSettings.mouseRaycaster);
                if (targetedSelectable != null)
                {
                    if (_displayPieces.Contains(targetedSelectable) && selectedPiece != targetedSelectable)
                    {
                        Select(targetedSelectable.target);
                        _gridBehaviourSettings.selectionBehaviour = GridSelectorUtility.SelectionBehaviour.ScrollWheel;
                    }
                }
            }
        }

        // SelectNextGridIndex may return an index past the last item, for example when moving into
        // an incomplete last row, so the bound check skips such moves.
        var newIndex = _gridControls.SelectNextGridIndex(activeController, _gridSettings, currentIndex, _items.Count);
        if (newIndex != currentIndex && newIndex < _items.Count)
        {
            Select(newIndex);
            _gridBehaviourSettings.selectionBehaviour = initBehaviour;
        }

        lastMousePosition = Input.mousePosition;

        // UpdateContentBounds depends on selectionBehaviour in streaming mode, so a switch made
        // above would otherwise leave stale bounds until the next selection or move.
        if (cachedSelectionBehaviour != _gridBehaviourSettings.selectionBehaviour)
        {
            UpdateContentBounds();
        }
    }

    /// <summary>
    /// Runs every visible frame. In streaming mode it rebinds the buffer whenever the content has
    /// scrolled past a cell, and it recomputes the bounds whenever the selector itself has moved in
    /// the world.
    /// </summary>
    protected override void UpdateVisible()
    {
        base.UpdateVisible();

        if (_selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateStreamedContent();
        }

        //Make sure everything is up to date
        if (_lastBoundsUpdatePosition != (Vector2)rectTransform.position)
        {
            // This keeps the viewport-based bounds in sync when a parent layout or animation moves
            // the selector without any selection change.
            UpdateContentBounds();
        }
    }

    /// <summary>
    /// Returns without spawning anything when the viewport or content is unassigned, leaving the
    /// grid empty.
    /// </summary>
    protected virtual void InitLayout()
    {
        if (_gridSettings.viewport == null || _gridSettings.content == null)
        {
            //Not initialized
            return;
        }

        // Drops the anchored-position entry added in Init, so the content pivot and the piece
        // positions become the tracked properties.
        drtt.Clear();
        drtt.Add(this, _gridSettings.content, DrivenTransformProperties.Pivot);

        if (_selectorSettings.optimization == GridOptimization.Streaming)
        {
            // The buffer holds whole rows or columns. With a buffer size of 5 and an orientation
            // constraint of 3, 15 pieces are spawned regardless of the item count.
            int bufferSize = _selectorSettings.streamingBufferSize * _gridSettings.orientationConstraint;
            SpawnDisplayPieces(bufferSize);
        }
        else
        {
            SpawnDisplayPieces(_items.Count);
        }

        // Resizes the content to the spawned pieces and places each piece at its slot before any
        // item is bound to it.
        UpdateLayout(true);

        UpdateDisplayPieceObjects();
    }

    /// <summary>
    /// Binds piece i to item _displayOffest + i and applies its disabled state. For example, with
    /// offset 6, 15 pieces and 18 items, pieces 0 to 11 show items 6 to 17, and pieces 12 to 14 get
    /// default(T) and are hidden.
    /// </summary>
    public void UpdateDisplayPieceObjects()
    {
        for (int i = 0; i < _displayPieces.Count; i++)
        {
            int offset = _displayOffest + i;
            if (offset >= 0 && offset < _items.Count)
            {
                _displayPieces[i].SetObject(_items[offset]);
                _displayPieces[i].Show();

                //Set disabled
                if (_disabledItems.Contains(_items[offset]))
                {
                    _displayPieces[i].DisableSelectable();
                }
                else
                {
                    _displayPieces[i].EnableSelectable();
                }
            }
            else
            {
                _displayPieces[i].SetObject(default(T));
                _displayPieces[i].Hide();
            }
        }

    }

    /// <summary>
    /// Positions are computed from the piece slot index, not the item index, so in streaming mode
    /// the pieces stay in fixed slots and scrolling is done by moving the content and rebinding.
    /// </summary>
    public virtual void UpdateLayout(bool resizeContent)
    {
        if(resizeContent)
        {
            ResizeContent();
        }

        for (int i = 0; i < _displayPieces.Count; i++)
        {
            drtt.Add(this, _displayPieces[i].rectTransform, DrivenTransformProperties.AnchoredPosition);

            // Only x and y come from the grid calculation. z is copied from the content so every
            // piece sits in the content plane.
            Vector3 newPos = GridSelectorUtility.GetItemPosition(i, _gridSettings);
            newPos.z = _gridSettings.content.position.z;

            _displayPieces[i].transform.position = newPos;
        }
    }

    /// <summary>
    /// New pieces are appended after existing ones under the content and start bound to default(T)
    /// until UpdateDisplayPieceObjects assigns items.
    /// </summary>
    private void SpawnDisplayPieces(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var newItem = Instantiate(_typeCastTemplate, _gridSettings.content);
            // Clears whatever object the cloned template carried.
            newItem.SetObject(default);
            _displayPieces.Add(newItem);
        }
    }

    /// <summary>
    /// Removes pieces from the end of the list, stopping early if the list empties before count
    /// pieces are removed.
    /// </summary>
    private void RemoveDisplayPieces(int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (_displayPieces.Count <= 0)
            {
                break;
            }

            var itemToRemove = _displayPieces[_displayPieces.Count - 1];
            _displayPieces.RemoveAt(_displayPieces.Count - 1);

            // Destroy only takes effect at the end of the frame, so unparenting first removes the
            // piece from the content immediately, before any layout or child count that follows.
            itemToRemove.rectTransform.SetParent(null);
            Destroy(itemToRemove.gameObject);
        }
    }

    /// <summary>
    /// Brings the pieces in line with _items and then rebinds them. If the selected item is gone,
    /// the selection is reapplied at the same index, which clamps to the new range or clears it
    /// when the list is empty.
    /// </summary>
    private void UpdateItemCount()
    {
        if (_selectorSettings.optimization != GridOptimization.Streaming)
        {
            // The first cell position is sampled before and after the relayout, and the content is
            // moved by the difference. This keeps the first cell at the same world position while
            // the content is resized.
            var oldPos = GridSelectorUtility.GetItemPosition(0, _gridSettings);

            int diff = _items.Count - _displayPieces.Count;
            if (diff > 0)
            {
                SpawnDisplayPieces(diff);
            }
            if (diff < 0)
            {
                RemoveDisplayPieces(-1 * diff);
            }

            UpdateLayout(true);

            if (_displayPieces.Count > 0)
            {
                var newPos = GridSelectorUtility.GetItemPosition(0, _gridSettings);
                Vector3 diffPos = oldPos - newPos;
                _gridSettings.content.position += diffPos;
            }
            else
            {
                // With no pieces there is no first cell to anchor to, so the content is simply
                // centered on its parent.
                _gridSettings.content.localPosition = Vector3.zero;
            }
        }
        else
        {
            UpdateStreamedContent();
        }

        UpdateDisplayPieceObjects();

        // Select(int) is used here rather than ForceSelect, so the content is not moved; only the
        // highlight and bounds change.
        if (!_items.Contains(selectedObject))
        {
            Select(currentIndex);
        }
    }

    /// <summary>
    /// The loop relies on SetParent(null) lowering childCount at once. Destroy is deferred, so
    /// without the unparenting the loop would never end.
    /// </summary>
    private void ClearExistingChildItems()
    {
        while (_gridSettings.content.childCount > 0)
        {
            var itemToKill = _gridSettings.content.GetChild(0);
            itemToKill.SetParent(null);
            Destroy(itemToKill.gameObject);
        }
    }

    /// <summary>
    /// Returns the piece currently showing the item, or null when the item is absent, not yet
    /// spawned or outside the streaming window. Duplicate items resolve to their first index.
    /// </summary>
    public SelectableObjectPiece<T> GetCurrentPieceForItem(T item)
    {
        if (!_items.Contains(item))
        {
            return null;
        }

        // Contains followed by IndexOf scans the list twice, so the cost grows with the item count
        // on every lookup.
        int itemIndex = _items.IndexOf(item);

        if (_selectorSettings.optimization != GridOptimization.Streaming)
        {
            // Without streaming, piece index equals item index. The range check covers items added
            // while hidden, whose pieces are only spawned later by UpdateItemCount.
            return itemIndex < _displayPieces.Count ? _displayPieces[itemIndex] : null;
        }
        else
        {
            // The window is [offset, offset + constraint × buffer). With offset 6, constraint 3
            // and buffer 5, items 6 to 20 map to pieces 0 to 14, and item 21 returns null.
            if (itemIndex < _displayOffest || itemIndex >= _displayOffest + (_gridSettings.orientationConstraint * _selectorSettings.streamingBufferSize))
            {
                return null;
            }
            else
            {
                return _displayPieces[itemIndex - _displayOffest];
            }
        }
    }

    /// <summary>
    /// Computes, in world units, the range the content may scroll through, as a size and a center.
    /// The bounds object is created lazily and then reused, so callers of CurrentContentBounds keep
    /// the same instance.
    /// </summary>
    private void UpdateContentBounds()
    {
        if (_currentContentBounds == null)
        {
            _currentContentBounds = new GridSelectorUtility.GridContentBounds();
        }

        var viewportBottomLeft = (Vector2)_gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.min);
        var viewportTopRight = (Vector2)_gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.max);
        var viewportCenter = (Vector2)_gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.center);

        var completeGridBounds = GridSelectorUtility.ComputeGridBounds(_items.Count, _gridSettings);
        // ComputeGridBounds works in content-local units. TransformVector converts the size to
        // world scale so it can be compared with the viewport corners, which are already in world
        // space.
        completeGridBounds.size = _gridSettings.content.TransformVector(completeGridBounds.size);

        // Scroll range equals grid size minus viewport size. It is negative on an axis where the
        // whole grid fits inside the viewport.
        _currentContentBounds.size = completeGridBounds.size - (viewportTopRight - viewportBottomLeft);

        if (_selectorSettings.optimization != GridOptimization.Streaming)
        {
            _currentContentBounds.center = viewportCenter;
        }
        else
        {
            //Iterate down the displayed pieces to ensure we calculate the right center
            int visiblePieces = 0;
            foreach (var piece in _displayPieces)
            {
                if (piece.visible)
                {
                    visiblePieces += 1;
                }
            }

            // Outside ScrollWheel behaviour, every piece counts as visible, so the hidden trailing
            // pieces of a partly filled buffer do not shrink the range.
            if (_gridBehaviourSettings.selectionBehaviour != GridSelectorUtility.SelectionBehaviour.ScrollWheel)
            {
                visiblePieces = _displayPieces.Count;
            }

            var visibleBounds = GridSelectorUtility.ComputeGridBounds(visiblePieces, _gridSettings);
            var totalBounds = GridSelectorUtility.ComputeGridBounds(_displayPieces.Count, _gridSettings);

            visibleBounds.size = _gridSettings.content.TransformVector(visibleBounds.size);
            totalBounds.size = _gridSettings.content.TransformVector(totalBounds.size);

            var boundsDiff = totalBounds.size - visibleBounds.size;

            // When the pieces counted as visible would span more than the full item grid along the
            // main axis, the range is taken from that span instead.
            if ((_gridSettings.orientation == GridSelectorUtility.Orientation.Horizontal && visibleBounds.width > completeGridBounds.width) ||
                (_gridSettings.orientation == GridSelectorUtility.Orientation.Vertical && visibleBounds.height > completeGridBounds.height))
            {
                _currentContentBounds.size = visibleBounds.size - (viewportTopRight - viewportBottomLeft);
            }

            // Corner of the content range, placed so that the visible pieces are centered on the
            // viewport center.
            var topLeftContent = viewportCenter - (visibleBounds.size / 2f) + (viewportTopRight - viewportBottomLeft) / 2f;

            _currentContentBounds.center = topLeftContent + _currentContentBounds.size / 2f;


            // Half the extent of the pieces not counted as visible, positive on x and negated on
            // y, so the center moves toward the filled part of the grid.
            var visibleCenter = new Vector2(Mathf.Max(0f, (boundsDiff.x / 2f)), -1f * Mathf.Max(0f, (boundsDiff.y / 2f)));
            if (_gridBehaviourSettings.selectionBehaviour == GridSelectorUtility.SelectionBehaviour.ScrollWheel)
            {
                _currentContentBounds.center += visibleCenter;
            }

            // Offsets the center by the world distance from item 0 to the first item of the
            // window, so the bounds follow the window as it shifts.
            var positionDiff = GridSelectorUtility.GetItemPosition(_displayOffest, _gridSettings) - GridSelectorUtility.GetItemPosition(0, _gridSettings);
            _currentContentBounds.center += (Vector2)positionDiff;

        }

        // Recorded so UpdateVisible only recomputes when this rect has actually moved.
        _lastBoundsUpdatePosition = (Vector2)rectTransform.position;
    }

    /// <summary>
    /// Items not in the list are ignored, and duplicates select their first occurrence.
    /// </summary>
    public void Select(T item)
    {
        if (!_items.Contains(item))
        {
            return;
        }

        Select(_items.IndexOf(item));
    }
    /// <summary>
    /// Changes the selection and highlight and recomputes the content bounds, but never moves the
    /// content itself; ForceSelect is the variant that does.
    /// </summary>
    public void Select(int index)
    {
        //First set selected piece back to normal state
        if (selectedPiece != null)
        {
            selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
        }

        // An empty list clears the selection and sets the index to -1. Set, Clear and
        // UpdateItemCount depend on this.
        if (_items.Count == 0)
        {
            selectedPiece = null;
            selectedObject = default;
            currentIndex = -1;
            return;
        }

        if (_selectorSettings.optimization != GridOptimization.Streaming)
        {
            // Without streaming the offset is 0, so this clamps to the full item range [0, Count -
            // 1].
            index = Mathf.Clamp(index, _displayOffest, _items.Count - 1);
        }
        else
        {
            // The index may go one step beyond the window on either side. With offset 6,
            // constraint 3, buffer 5 and 30 items, the range is [5, 21] while pieces show items 6
            // to 20, so the new selection has no piece until UpdateStreamedContent shifts the
            // window and reassigns it.
            int bufferEnd = _displayOffest + (_gridSettings.orientationConstraint * _selectorSettings.streamingBufferSize);
            int itemsEnd = Mathf.Min(_items.Count - 1, bufferEnd);

            int bufferIndex = Mathf.Max(0, _displayOffest - 1);
            index = Mathf.Clamp(index, bufferIndex, itemsEnd);
        }

        currentIndex = index;

        // May be null for an index just outside the streaming window, leaving selectedPiece null
        // for now.
        var newSelectablePiece = GetCurrentPieceForItem(_items[index]);
        if (newSelectablePiece != null)
        {
            newSelectablePiece.SetState(SelectablePiece.SelectionState.Hovered, false);
        }

        selectedPiece = newSelectablePiece;
        selectedObject = _items[index];

        UpdateContentBounds();
    }
    /// <summary>
    /// Selects by index and also moves the content at once by the delta from ComputeContentDeltas,
    /// using the current content bounds. The index is clamped to [0, Count - 1] over all items, not
    /// limited to the window.
    /// </summary>
    public void ForceSelect(int index)
    {
        //First set selected piece back to normal state
        if (selectedPiece != null)
        {
            selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
        }

        if (_items.Count == 0)
        {
            selectedPiece = null;
            selectedObject = default;
            currentIndex = -1;
            return;
        }

        // A selection previously cleared to -1 becomes 0 here, provided items exist.
        index = Mathf.Clamp(index, 0, _items.Count - 1);

        Vector3 objectLocation = GridSelectorUtility.GetItemPosition(index, _gridSettings);

        // Pieces sit in slots relative to the window, so the target is moved back by the distance
        // from item 0 to the first windowed item, measuring it against the slot layout.
        if (_selectorSettings.optimization == GridOptimization.Streaming)
        {
            Vector3 indexOriginOffset = GridSelectorUtility.GetItemPosition(0, _gridSettings);
            Vector3 displayedOriginOffset = GridSelectorUtility.GetItemPosition(_displayOffest, _gridSettings);
            objectLocation += (indexOriginOffset - displayedOriginOffset);
        }

        // Only x and y are applied, so the content never moves in depth.
        Vector3 delta = GridSelectorUtility.ComputeContentDeltas(objectLocation, _gridSettings, _gridBehaviourSettings, _currentContentBounds);
        delta.z = 0f;
        _gridSettings.content.position += delta;

        currentIndex = index;
        selectedObject = _items[index];

        // Moving the content may push it more than a cell from the viewport center, so the window
        // is shifted and rebound before the piece lookup below.
        if (_selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateStreamedContent();
        }

        var newSelectablePiece = GetCurrentPieceForItem(selectedObject);
        if (newSelectablePiece != null)
        {
            newSelectablePiece.SetState(SelectablePiece.SelectionState.Hovered, false);
        }

        selectedPiece = newSelectablePiece;
    }

    /// <summary>
    /// Keeps the content within one cell of the viewport center on each axis by moving the window.
    /// Each shift moves the content one cell back and changes the offset by one row or column,
    /// stopping when the window reaches either end of the list.
    /// </summary>
    private void UpdateStreamedContent()
    {
        if (_selectorSettings.optimization != GridOptimization.Streaming)
        {
            return;
        }

        var viewportCenter = (Vector2)_gridSettings.viewport.TransformPoint(_gridSettings.viewport.rect.center);

        // One cell plus padding in world units. x is negated because moving right is the opposite
        // scroll direction to moving down.
        var cellDiff = _gridSettings.cellSize + _gridSettings.cellPadding;
        cellDiff = _gridSettings.content.TransformVector(cellDiff);
        cellDiff.x *= -1f;

        var shiftDiff = viewportCenter - (Vector2)cellDiff;
        var shiftDiffOpposite = viewportCenter + (Vector2)cellDiff;

        bool shifted = false;

        // Example with unit scale, vertical layout, 110-unit cells and the viewport center at y 0:
        // content at y 250 is above 110, so the second loop shifts up twice, to 140 and then 30,
        // and the offset grows by two constraints.
        while(_gridSettings.content.position.x > shiftDiff.x || _gridSettings.content.position.y < shiftDiff.y)
        {
            if(!CanShiftDown())
            {
                //Cant shift anymore
                break;
            }

            ShiftDown();
            shifted = true;
        }
        while (_gridSettings.content.position.x < shiftDiffOpposite.x || _gridSettings.content.position.y > shiftDiffOpposite.y)
        {
            if (!CanShiftUp())
            {
                //Cant shift anymore
                break;
            }

            ShiftUp();
            shifted = true;
        }

        // Shifting changed which item each piece shows, so the bounds, the bindings and the
        // highlighted piece all have to be refreshed together.
        if(shifted)
        {
            //Invalidate Positions of objects
            UpdateContentBounds();
            UpdateDisplayPieceObjects();

            // The previous piece object now shows a different item, so its highlight is cleared
            // before the new lookup.
            if (selectedPiece != null)
            {
                selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
            }
            var newSelectablePiece = GetCurrentPieceForItem(selectedObject);
            if (newSelectablePiece != null)
            {
                newSelectablePiece.SetState(SelectablePiece.SelectionState.Hovered, false);
            }

            selectedPiece = newSelectablePiece;

        }
    }

    /// <summary>
    /// Moves the window back by one row or column and moves the content one cell along the
    /// orientation axis to compensate.
    /// </summary>
    private void ShiftDown()
    {
        if(!CanShiftDown())
        {
            return;
        }

        // CanShiftDown guarantees offset ≥ constraint, so the offset never becomes negative.
        _displayOffest -= _gridSettings.orientationConstraint;

        Vector3 cellSize = _gridSettings.cellSize + _gridSettings.cellPadding;
        cellSize = _gridSettings.content.TransformVector(cellSize);

        // Only the main axis is kept, so a shift never moves the content across the other axis.
        cellSize.x = _gridSettings.orientation == GridSelectorUtility.Orientation.Horizontal ? cellSize.x : 0f;
        cellSize.y = _gridSettings.orientation == GridSelectorUtility.Orientation.Vertical ? cellSize.y : 0f;
        cellSize.z = 0f;

        _gridSettings.content.position += cellSize;
    }
    /// <summary>
    /// Mirror of ShiftDown: moves the window forward by one row or column and moves the content
    /// back by one cell.
    /// </summary>
    private void ShiftUp()
    {
        if (!CanShiftUp())
        {
            return;
        }

        _displayOffest += _gridSettings.orientationConstraint;

        Vector3 cellSize = _gridSettings.cellSize + _gridSettings.cellPadding;
        cellSize = _gridSettings.content.TransformVector(cellSize);

        cellSize.x = _gridSettings.orientation == GridSelectorUtility.Orientation.Horizontal ? cellSize.x : 0f;
        cellSize.y = _gridSettings.orientation == GridSelectorUtility.Orientation.Vertical ? cellSize.y : 0f;
        cellSize.z = 0f;

        _gridSettings.content.position -= cellSize;
    }

    /// <summary>
    /// True only when a whole row or column exists before the window.
    /// </summary>
    private bool CanShiftDown()
    {
        return _displayOffest >= _gridSettings.orientationConstraint;
    }

    /// <summary>
    /// True while at least one item lies beyond the window. With offset 6, 15 pieces and 22 items,
    /// 21 &lt; 22 allows one more shift, after which the unused pieces are hidden.
    /// </summary>
    private bool CanShiftUp()
    {
        return (_displayOffest + _selectorSettings.streamingBufferSize * _gridSettings.orientationConstraint) < _items.Count;
    }

    /// <summary>
    /// The size comes from the piece count, not the item count, so in streaming mode the content
    /// only covers the buffer.
    /// </summary>
    private void ResizeContent()
    {
        var bounds = GridSelectorUtility.ComputeGridBounds(_displayPieces.Count, _gridSettings);
        _gridSettings.content.sizeDelta = bounds.size;
    }



    /// <summary>
    /// Editor validation. A template of the wrong type is rejected by nulling it. In edit mode,
    /// existing child pieces are also gathered and laid out as a preview without spawning anything.
    /// </summary>
    protected override void OnValidate()
    {
        if(GameUtil.ShouldCancelOnValidate(this, gameObject))
        {
            return;
        }

        base.OnValidate();

        // The error is only logged when no cast template is cached, which in edit mode is always
        // the case, since only Init sets it.
        if (_selectorSettings.selectableTemplate != null && !(_selectorSettings.selectableTemplate is SelectableObjectPiece<T>))
        {
            _selectorSettings.selectableTemplate = null;
            if (_typeCastTemplate == null)
            {
                Debug.LogError("Template must be SelectableObjectPiece<T>", gameObject);
            }
        }

        // At runtime the pieces are owned by Init and the list mutators, so the preview layout
        // below must not replace them.
        if (Application.isPlaying)
        {
            return;
        }

        if (_gridSettings.viewport == null || _gridSettings.content == null)
        {
            //Not initialized
            return;
        }

        drtt.Clear();

        drtt.Add(this, _gridSettings.content, DrivenTransformProperties.Pivot);

        // Collects pieces already placed under the content, including those on inactive objects,
        // since GetComponentsInChildren is called without the inactive flag.
        _displayPieces.Clear();
        _displayPieces.AddRange(_gridSettings.content.GetComponentsInChildren<SelectableObjectPiece<T>>());

        UpdateLayout(false);

        //Adjust content pos
        Vector3 newPos = _gridSettings.content.sizeDelta / 2f - _gridSettings.cellSize / 2f;
        newPos.z = 0;

        //We calculate newPos
        newPos.x = _gridSettings.orientation == GridSelectorUtility.Orientation.Horizontal ? -1f * newPos.x : 0f;
        newPos.y = _gridSettings.orientation == GridSelectorUtility.Orientation.Vertical ? newPos.y : 0f;

        // Sets the content offset from its center by half its size minus half a cell along the
        // main axis. For example, with a vertical layout, content height 500 and cell height 100,
        // the local y becomes -200 and x becomes 0.
        _gridSettings.content.localPosition = -1f * newPos;
    }

    /// <summary>
    /// Releases the driven properties only while the component is inactive or disabled.
    /// </summary>
    private void ClearDrivenIfDisabled()
    {
        if(!isActiveAndEnabled)
        {
            drtt.Clear();
        }
    }

    /// <summary>
    /// Order matters here: without streaming, pieces are spawned before the bounds and first
    /// selection, so ForceSelect can find the new piece. With streaming, the rebind runs after
    /// ForceSelect has moved the content.
    /// </summary>
    public override void Add(T newObject)
    {
        _items.Add(newObject);

        // While hidden, no pieces are spawned. OnShown calls UpdateItemCount to catch up.
        if (visible && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        // The starting index is applied once. Later adds leave the current selection unchanged.
        if (!startingIndexSelected && initialized)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }

        // Running last lets the window shift and rebind after any content move made by ForceSelect
        // above.
        if (visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }
    }

    /// <summary>
    /// Valid indices are 0 to Count inclusive, so inserting at Count appends. An invalid index logs
    /// an error and leaves the list unchanged.
    /// </summary>
    public override void Insert(int index, T newObject)
    {
        if (index < 0 || index > _items.Count)
        {
            Debug.LogError("Tried to insert at invalid index");
            return;
        }

        _items.Insert(index, newObject);

        if (visible && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        // Unlike Add and InsertRange, this resets the selection to the starting index on every
        // insert once initialized.
        if (initialized)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }

        if (visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }
    }

    /// <summary>
    /// Like Insert, this resets the selection to the starting index every time it is called after
    /// initialization.
    /// </summary>
    public override void AddRange(IEnumerable<T> newObjects)
    {
        _items.AddRange(newObjects);

        if (visible && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        if (initialized)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }

        if (visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }
    }

    /// <summary>
    /// Same bounds check and ordering as Insert, but the starting index is only applied the first
    /// time, as in Add.
    /// </summary>
    public override void InsertRange(int index, IEnumerable<T> newObjects)
    {
        if (index < 0 || index > _items.Count)
        {
            Debug.LogError("Tried to insert at invalid index");
            return;
        }

        _items.InsertRange(index, newObjects);

        if (visible && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        if (!startingIndexSelected && initialized)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }

        if (visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }
    }

    /// <summary>
    /// Replaces the whole list. The first time after initialization the starting index is selected;
    /// later calls keep the current index, clamped to the new count, or cleared to -1 when the list
    /// is empty.
    /// </summary>
    public override void Set(IEnumerable<T> objects)
    {
        _items.Clear();
        _items.AddRange(objects);

        // Gated on initialized rather than visible, so pieces are resized even while hidden once
        // Init has run.
        if (initialized && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        if (!startingIndexSelected && initialized)
        {
            ForceSelect(_gridBehaviourSettings.startingIndex);
            startingIndexSelected = true;
        }
        else if (initialized)
        {
            // Keeps the same position. After replacing 10 items with 4 while index 7 is selected,
            // the selection moves to index 3.
            ForceSelect(currentIndex);
        }

        if (visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }
    }

    /// <summary>
    /// Removes only the first matching item. When the item is absent the list is left unchanged,
    /// but pieces and bounds are still refreshed.
    /// </summary>
    public override void Remove(T removeObject)
    {
        _items.Remove(removeObject);

        if (visible && _selectorSettings.optimization != GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        UpdateContentBounds();

        if(visible && _selectorSettings.optimization == GridOptimization.Streaming)
        {
            UpdateItemCount();
        }

        // While visible, UpdateItemCount already reselects when the selected item disappears.
        // While hidden it does not run, so the same index is forced here, which now points at the
        // following item or at the last one if the tail was removed.
        if (!visible)
        {
            if (EqualityComparer<T>.Default.Equals(selectedObject, removeObject))
            {
                ForceSelect(currentIndex);
            }
        }
    }

    /// <summary>
    /// Both branches end in a selection call on an empty list, which clears the selection and sets
    /// the index to -1.
    /// </summary>
    public override void Clear()
    {
        _items.Clear();

        if (visible)
        {
            UpdateItemCount();
        }
        else
        {
            // While hidden, the pieces are left untouched until OnShown, but the selection is
            // still cleared.
            ForceSelect(currentIndex);
        }
    }

    private void OnDrawGizmosSelected()
    {

    }

    /// <summary>
    /// The disabled state is stored by value in a set, so duplicates are ignored. A piece is only
    /// updated if it currently shows the item; otherwise the state applies when
    /// UpdateDisplayPieceObjects next binds it.
    /// </summary>
    public override void DisableOption(T disableObject)
    {
        _disabledItems.Add(disableObject);

        var currentPieceForItem = GetCurrentPieceForItem(disableObject);
        if(currentPieceForItem != null)
        {
            currentPieceForItem.DisableSelectable();
        }
    }

    /// <summary>
    /// Mirror of DisableOption. Removing an item that was never disabled has no effect on the set.
    /// </summary>
    public override void EnableOption(T enableObject)
    {
        _disabledItems.Remove(enableObject);

        var currentPieceForItem = GetCurrentPieceForItem(enableObject);
        if (currentPieceForItem != null)
        {
            currentPieceForItem.EnableSelectable();
        }
    }

    /// <summary>
    /// Empties the set and rebinds every piece, which enables each displayed piece.
    /// </summary>
    public override void EnableAll()
    {
        _disabledItems.Clear();
        UpdateDisplayPieceObjects();
    }

    /// <summary>
    /// Disables each item one by one, so every displayed piece is updated along the way.
    /// </summary>
    public override void DisableAll()
    {
        foreach(var item in _items)
        {
            DisableOption(item);
        }
    }

    /// <summary>
    /// Returns false when the item is absent. Immediate selection moves the content at once, while
    /// the default only selects and recomputes the bounds.
    /// </summary>
    public override bool TrySelectObject(T obj, bool immediate = false)
    {
        if(!_items.Contains(obj))
        {
            return false;
        }

        int objIdx = _items.IndexOf(obj);
        if(immediate)
        {
            ForceSelect(objIdx);
        }
        else
        {
            Select(objIdx);
        }

        return true;
    }

    /// <summary>
    /// The starting index is clamped to the item range, and an empty list clears the selection.
    /// </summary>
    public override void ResetSelection()
    {
        ForceSelect(_gridBehaviourSettings.startingIndex);
    }

    /// <summary>
    /// Null until UpdateContentBounds has run for the first time.
    /// </summary>
    public GridSelectorUtility.GridContentBounds CurrentContentBounds()
    {
        return _currentContentBounds;
    }

    /// <summary>
    /// Covers every item in content-local units, unlike the world-space range in
    /// CurrentContentBounds.
    /// </summary>
    public Rect CurrentSelectableBounds()
    {
        return GridSelectorUtility.ComputeGridBounds(_items.Count, _gridSettings);
    }

    /// <summary>
    /// Falls back to the content position when no piece shows the selection, such as with no items
    /// or while the selection lies outside the streaming window.
    /// </summary>
    public Vector3 CurrentSelectionPosition()
    {
        if(selectedPiece == null)
        {
            return _gridSettings.content.position;
        }

        return selectedPiece.transform.position;
    }
}
