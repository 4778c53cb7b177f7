/*
 * Shows two inventories as side-by-side grids of item components and lets the player move a
 * selection inside the active grid, switch grids with tab inputs and scroll the active grid
 * vertically with the look stick. The "current" fields are shared state: UpdateActiveInventory
 * points them all at one grid's inventory, zone, holder and component list. Each refresh then runs
 * UpdateActiveInventory, UpdateElements, UpdateScrollingZoneBounds, UpdateDescription and
 * UpdateGridSize in that order. The selection is kept as a position among active components and
 * mapped to a list position by GetSelectedElementIndex. A coroutine started on open and stopped on
 * close does the scrolling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DualGridInventoryDisplay : BaseInventoryDisplay
{
    [Range(0.01f, 4f)]
    public float _scrollingSpeed = 1f;
    public BoxCollider2D _firstVisibleZone;
    public BoxCollider2D _secondVisibleZone;
    public TMP_Text _elementName;
    public TMP_Text _elementDescription;
    public TMP_Text _elementCost;
    public TMP_Text _currencyText;
    public InventoryItemComponent _inventoryItemComponentTemplate;
    public Transform _firstInventoryItemsHolder;
    public Transform _secondInventoryItemsHolder;
    public InputType _acceptInput = InputType.ACTION_ACCEPT;
    public InputType _cancelInput = InputType.ACTION_CANCEL;
    public InputType _leftSwitchInventory = InputType.CHANGE_TAB_LEFT;
    public InputType _rightSwitchInventory = InputType.CHANGE_TAB_RIGHT;

    private Inventory _firstInventory;
    private Inventory _secondInventory;
    private List<InventoryItemComponent> _firstInventoryItemComponents = new List<InventoryItemComponent>();
    private List<InventoryItemComponent> _secondInventoryItemComponents = new List<InventoryItemComponent>();
    private bool _isFirstInventoryActive = true;
    /// <summary>
    /// Counts active components only, not list positions; GetSelectedElementIndex turns it into a
    /// list position.
    /// </summary>
    private int _currentElementIndex = 0;
    /// <summary>
    /// Set by UpdateGridSize; UpdateWithDirection divides by it, so it must be non-zero, which
    /// holds once OnDisplayOpened has run UpdateGridSize.
    /// </summary>
    private int _columnCount;
    private int _rowCount;
    private Bounds _firstVisibleZoneBounds;
    private Bounds _secondVisibleZoneBounds;

    private Inventory _currentInventory;
    private BoxCollider2D _currentVisibleZone;
    private Bounds _currentVisibleZoneBounds;
    private Transform _currentInventoryitemsHolder;
    private List<InventoryItemComponent> _currentInventoryItemsComponents;
    /// <summary>
    /// Reset to the visible zone by UpdateActiveInventory, then grown by UpdateScrollingZoneBounds
    /// to cover every component; its extra height is the scrollable range.
    /// </summary>
    private Bounds _currentComponentsZoneBounds;
    private Coroutine _scrollingCoroutine;

    public override void Initialize(params Inventory[] inventories)
    {
        // With fewer than two inventories the earlier first and second inventories stay, while the
        // base class still receives all of them.
        if (inventories.Length > 1)
        {
            _firstInventory = inventories[0];
            _secondInventory = inventories[1];
        }

        base.Initialize(inventories);
    }

    protected override void OnDisplayOpened()
    {
        // The box sizes are scaled to world units by lossy scale so they compare with the
        // component bounds. They must be computed before UpdateActiveInventory copies them into
        // the current fields.
        _firstVisibleZoneBounds = new Bounds(_firstVisibleZone.transform.position, new Vector3(_firstVisibleZone.size.x * _firstVisibleZone.transform.lossyScale.x, _firstVisibleZone.size.y * _firstVisibleZone.transform.lossyScale.y, 0f));
        _secondVisibleZoneBounds = new Bounds(_secondVisibleZone.transform.position, new Vector3(_secondVisibleZone.size.x * _secondVisibleZone.transform.lossyScale.x, _secondVisibleZone.size.y * _secondVisibleZone.transform.lossyScale.y, 0f));
        UpdateActiveInventory();
        UpdateElements();
        UpdateScrollingZoneBounds();
        UpdateDescription();
        UpdateGridSize();
        // Stops the previous loop so reopening does not leave two coroutines scrolling the holder.
        if (_scrollingCoroutine != null)
        {
            StopCoroutine(_scrollingCoroutine);
        }
        _scrollingCoroutine = StartCoroutine(UpdateScrollingZoneAsync());

        base.OnDisplayOpened();
    }

    protected override void OnDisplayClosed()
    {
        if (_scrollingCoroutine != null)
        {
            StopCoroutine(_scrollingCoroutine);
            _scrollingCoroutine = null;
        }

        base.OnDisplayClosed();
    }

    protected override void InitializeDisplay()
    {
        _currentElementIndex = 0;

        base.InitializeDisplay();
    }

    private void Update()
    {
        // Tab switches are polled here every frame and sent through UpdateDisplay, apart from
        // direction input; at most one switch is handled per frame.
        if (GameUtil.MainPlayerController.GetActionStart(_leftSwitchInventory))
        {
            UpdateDisplay(_leftSwitchInventory);
            return;
        }

        if (GameUtil.MainPlayerController.GetActionStart(_rightSwitchInventory))
        {
            UpdateDisplay(_rightSwitchInventory);
            return;
        }
    }

    protected override void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
        // A zero vector gives NONE, so the input is handled as a button (tab switch); otherwise it
        // is a grid move.
        InputDirection direction = GetInputDirection(inputDirection);

        if (direction == InputDirection.NONE)
        {
            UpdateWithInput(input);
            UpdateActiveInventory();
            UpdateElements();
            UpdateScrollingZoneBounds();
            UpdateDescription();
            UpdateGridSize();
        }
        else
        {
            // The move uses the column and row counts from the previous refresh, because
            // UpdateGridSize runs only after it.
            UpdateWithDirection(direction);
            UpdateActiveInventory();
            UpdateElements();
            UpdateScrollingZoneBounds();
            UpdateDescription();
            UpdateGridSize();

        }

        base.UpdateDisplay( inputDirection, input);
    }

    private void UpdateWithInput(InputType input)
    {
        switch (input)
        {
            case InputType.CHANGE_TAB_LEFT:
                // Switching grids resets the selection to the first element; pressing the tab
                // toward the grid already active changes nothing.
                if (!_isFirstInventoryActive)
                {
                    _currentElementIndex = 0;
                    _isFirstInventoryActive = true;
                }
                break;
            case InputType.CHANGE_TAB_RIGHT:
                if (_isFirstInventoryActive)
                {
                    _currentElementIndex = 0;
                    _isFirstInventoryActive = false;
                }
                break;
        }

        UpdateActiveInventory();
    }

    private void UpdateWithDirection(InputDirection direction)
    {
        // Example with 4 columns and index 6: column 2, row 1.
        int columnIndex = _currentElementIndex % _columnCount;
        int rowIndex = Mathf.FloorToInt((float) _currentElementIndex / _columnCount);

        int newElementIndex = _currentElementIndex;
        switch (direction)
        {
            case InputDirection.DOWN:
                // Moves one row down while the new row is at most _rowCount: with 4 columns, 6
                // becomes 10 (row 2). Indexes past the element count are rejected after the
                // switch.
                newElementIndex = Mathf.FloorToInt((float) (_currentElementIndex + _columnCount) / _columnCount) <= _rowCount ? _currentElementIndex + _columnCount : _currentElementIndex;
                break;
            case InputDirection.LEFT:
                // Moves only within the same row: with 4 columns, index 4 going left gives 3,
                // which is row 0 rather than 1, so the selection stays; index 0 gives floor(-0.25)
                // = -1 and also stays.
                newElementIndex = Mathf.FloorToInt((float) (_currentElementIndex - 1) / _columnCount) == rowIndex ? _currentElementIndex - 1 : _currentElementIndex;
                break;
            case InputDirection.RIGHT:
                // With 4 columns, index 3 going right gives 4, which is row 1 rather than 0, so
                // the selection stays at the row's end.
                newElementIndex = Mathf.FloorToInt((float) (_currentElementIndex + 1) / _columnCount) == rowIndex ? _currentElementIndex + 1 : _currentElementIndex;
                break;
            case InputDirection.UP:
                // Index 2 with 4 columns gives floor(-0.5) = -1, so the first row cannot move up.
                newElementIndex = Mathf.FloorToInt((float) (_currentElementIndex - _columnCount) / _columnCount) >= 0 ? _currentElementIndex - _columnCount : _currentElementIndex;
                break;
        }

        // Last guard: the result must fall inside the active components of the current grid, or
        // the old index is kept.
        _currentElementIndex = newElementIndex >= 0 && newElementIndex < GetElementsCount() ? newElementIndex : _currentElementIndex;
    }

    private void UpdateActiveInventory()
    {
        // All current references switch together; anything that reads them (bounds, elements, grid
        // size) must run after this.
        _currentInventory = _isFirstInventoryActive ? _firstInventory : _secondInventory;
        _currentVisibleZone = _isFirstInventoryActive ? _firstVisibleZone : _secondVisibleZone;
        _currentVisibleZoneBounds = _isFirstInventoryActive ? _firstVisibleZoneBounds : _secondVisibleZoneBounds;
        _currentComponentsZoneBounds = _currentVisibleZoneBounds;
        _currentInventoryitemsHolder = _isFirstInventoryActive ? _firstInventoryItemsHolder : _secondInventoryItemsHolder;
        _currentInventoryItemsComponents = _isFirstInventoryActive ? _firstInventoryItemComponents : _secondInventoryItemComponents;
    }

    public override void ActivateSelectedItem()
    {
        base.ActivateSelectedItem();
    }

    public override ItemStack GetSelectedItem()
    {
        // The data is null when the selected slot holds no stack.
        return _currentInventoryItemsComponents[GetSelectedElementIndex()]._data;
    }

    private void UpdateElements()
    {
        // Both grids are refreshed each time, so the inactive grid also shows up-to-date contents
        // in the normal state.
        for (int i = 0; i < 2; i++)
        {
            Transform itemsHolder;
            List<InventoryItemComponent> itemComponents;
            Inventory inventory;

            if (i == 0)
            {
                itemsHolder = _firstInventoryItemsHolder;
                itemComponents = _firstInventoryItemComponents;
                inventory = _firstInventory;
            }
            else
            {
                itemsHolder = _secondInventoryItemsHolder;
                itemComponents = _secondInventoryItemComponents;
                inventory = _secondInventory;
            }

            int currrentComponentCount = itemComponents.Count;
            int maxItemsCount = inventory.GetMaxItemCount();

            // Components are only ever added, up to the inventory's maximum; surplus ones are
            // hidden below rather than destroyed. Local z is reset to 0 on each new one.
            if (currrentComponentCount < maxItemsCount)
            {
                for (int j = 0; j < maxItemsCount - currrentComponentCount; j++)
                {
                    var component = Instantiate(_inventoryItemComponentTemplate, itemsHolder);
                    itemComponents.Add(component);
                    Vector3 localPos = component.transform.localPosition;
                    component.transform.localPosition = new Vector3(localPos.x, localPos.y, 0f);
                }
            }

            currrentComponentCount = itemComponents.Count;
            for (int j = 0; j < itemComponents.Count; j++)
            {
                InventoryItemComponent itemComponent = itemComponents[j];

                // Hidden components drop out of GetElementsCount and of the selection mapping.
                if (j >= maxItemsCount)
                {
                    itemComponent.gameObject.SetActive(false);
                    continue;
                }

                ItemStack invData = inventory.GetItemAtIndex(j);
                // Slots without a stack are shown blank with null data but stay active, so they
                // can still be selected.
                if (invData)
                {
                    itemComponent._data = invData;
                    itemComponent._quantity.text = invData.Quantity.ToString();
                    itemComponent._sprite.sprite = invData.Item.sprite;
                }
                else
                {
                    itemComponent._data = null;
                    itemComponent._quantity.text = string.Empty;
                    itemComponent._sprite.sprite = null;
                }
                itemComponent.gameObject.SetActive(true);
            }

            // Computed from the current grid's components; the check below applies the selected
            // state only in the active grid, and every other component gets the normal state.
            int selectedElementIndex = GetSelectedElementIndex();
            for (int j = 0; j < itemComponents.Count; j++)
            {
                if (j == selectedElementIndex)
                {
                    if ((i == 0 && _isFirstInventoryActive) || (i == 1 && !_isFirstInventoryActive))
                    {
                        itemComponents[j]._selected.Invoke();
                        continue;
                    }
                }

                itemComponents[j]._normal.Invoke();
            }

        }
    }

    private void UpdateDescription()
    {
        _currencyText.text = GameUtil.CurrencyManager.currency.ToString() + "g";
    }

    private void UpdateGridSize()
    {
        RectTransform template = _inventoryItemComponentTemplate.GetComponent<RectTransform>();
        // Columns are how many template widths fit in the zone's local width, e.g. a 300-wide zone
        // and a 64-wide template give 4.
        _columnCount = Mathf.FloorToInt(_currentVisibleZone.size.x / template.sizeDelta.x);
        // The division is integer division done before CeilToInt, e.g. 10 elements over 4 columns
        // gives 2.
        _rowCount = Mathf.CeilToInt(GetElementsCount() / _columnCount);
    }

    private void UpdateScrollingZoneBounds()
    {

        // Loops over every component in the list, hidden ones included, growing the bounds to
        // contain each one in world space.
        for (int j = 0; j < _currentInventoryItemsComponents.Count; j++)
        {
            InventoryItemComponent itemComponent = _currentInventoryItemsComponents[j];
            RectTransform rectTransform = itemComponent.GetComponent<RectTransform>();
            _currentComponentsZoneBounds.Encapsulate(new Bounds(itemComponent.transform.position, new Vector3(rectTransform.rect.width * itemComponent.transform.lossyScale.x, rectTransform.rect.height * itemComponent.transform.lossyScale.y, 0f)));
        }
    }

    private IEnumerator UpdateScrollingZoneAsync()
    {
        while (true)
        {
            Vector3 upperBoundsPoint = Vector3.zero;
            // The overflow height is converted back to the holder's local units by the zone's
            // lossy y scale; it is positive only when the content is taller than the visible zone.
            float heightDifference = (_currentComponentsZoneBounds.size.y - _currentVisibleZoneBounds.size.y) / _currentVisibleZone.transform.lossyScale.y;
            Vector3 lowerBoundsPoint = upperBoundsPoint + heightDifference * Vector3.up;

            if (heightDifference > 0)
            {
                Vector2 lookDirection = GameUtil.MainPlayerController.GetNormalizedDirection(InputType.LOOK_HORIZONTAL, InputType.LOOK_VERTICAL);
                // Dead zone: vertical look input of 0.3 or less does nothing.
                if (Mathf.Abs(lookDirection.y) > 0.3f)
                {
                    // Pushing up lowers the holder and pushing down raises it, by _scrollingSpeed
                    // per frame. The holder is clamped between 0 and the overflow, so scrolling
                    // stops when the last row reaches the zone's bottom.
                    var y = Mathf.Clamp(_currentInventoryitemsHolder.transform.localPosition.y - (lookDirection.y * _scrollingSpeed), upperBoundsPoint.y, lowerBoundsPoint.y);
                    _currentInventoryitemsHolder.localPosition = new Vector3(_currentInventoryitemsHolder.localPosition.x, y, 0f);
                }
            }

            yield return null;
        }
    }

    private int GetElementsCount()
    {
        int count = 0;
        foreach(InventoryItemComponent component in _currentInventoryItemsComponents)
        {
            if (component.gameObject.activeSelf)
            {
                count++;
            }
        }

        return count;
    }

    private int GetSelectedElementIndex()
    {
        int count = 0;
        // Counts active components while walking the list and returns the list position of the
        // active component at _currentElementIndex. Example: active flags [on, off, on] and index
        // 1 give 2. Returns -1 when there are too few active components.
        for (int j = 0; j < _currentInventoryItemsComponents.Count; j++)
        {
            if(_currentInventoryItemsComponents[j].gameObject.activeSelf)
            {
                count++;
            }

            if(_currentElementIndex == count - 1)
            {
                return j;
            }
        }

        return -1;
    }

    private InputDirection GetInputDirection(Vector2 input)
    {
        InputDirection direction = InputDirection.NONE;

        if (input != Vector2.zero)
        {

            // Ties go to the vertical axis, e.g. (1, 1) gives UP.
            if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
            {
                direction = input.x > 0 ? InputDirection.RIGHT : InputDirection.LEFT;
            }
            else
            {
                direction = input.y > 0 ? InputDirection.UP : InputDirection.DOWN;
            }
        }

        return direction;
    }
}
