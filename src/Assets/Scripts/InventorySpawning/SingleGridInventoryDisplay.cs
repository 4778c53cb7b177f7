/*
 * Shows one inventory as a navigable grid of item components, with a name, cost and currency panel
 * and a vertically scrolling holder. UpdateElements keeps one active component per inventory slot
 * up to the maximum count. It creates missing components and hides extras. UpdateGridSize derives
 * columns from the visible zone's width, and UpdateWithDirection moves the selection inside that
 * grid. The selection is a position among active components, and GetSelectedElementIndex maps it
 * to the list. Every input refreshes elements, description and grid size in that order, and a
 * coroutine started on open scrolls the holder with look input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SingleGridInventoryDisplay : BaseInventoryDisplay
{
    [Range(0.01f, 4f)]
    public float _scrollingSpeed = 1f;

    public InputType _acceptInput = InputType.ACTION_ACCEPT;
    public InputType _cancelInput = InputType.ACTION_CANCEL;

    public BoxCollider2D _visibleZone;

    public TMP_Text _elementName;
    public TMP_Text _elementDescription;
    public TMP_Text _elementCost;
    public TMP_Text _currencyText;

    public InventoryItemComponent _inventoryItemComponentTemplate;
    public Transform _itemsHolder;

    private Inventory _inventory;
    /// <summary>
    /// Position counted among active components only, not an index into _itemComponents.
    /// </summary>
    private int _currentElementIndex;
    private int _columnCount;
    private int _rowCount;
    private Bounds _visibleZoneBounds;
    /// <summary>
    /// Union of the visible zone and every active component. Its height beyond the visible zone
    /// sets the scroll range.
    /// </summary>
    private Bounds _componentsBounds;
    private List<InventoryItemComponent> _itemComponents = new List<InventoryItemComponent>();
    private Coroutine _scrollingCoroutine;

    #region Overrides
    public override void Initialize(params Inventory[] inventories)
    {
        // An empty array keeps the previously set inventory.
        if(inventories.Length > 0)
        {
            _inventory = inventories[0];
        }

        base.Initialize(inventories);
    }

    protected override void OnDisplayOpened()
    {
        _visibleZoneBounds = new Bounds(_visibleZone.transform.position, new Vector3(_visibleZone.size.x * _visibleZone.transform.lossyScale.x, _visibleZone.size.y * _visibleZone.transform.lossyScale.y, 0f));
        
        UpdateElements();
        UpdateDescription();
        // Grid size is computed after elements, because it counts the active components.
        // Navigation then reads these counts on the next input.
        UpdateGridSize();
        
        // Stored so OnDisplayClosed can stop this coroutine.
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

    protected override void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
        var inputDir = GetInputDirection(inputDirection);

        // Both branches refresh the same views and differ only in which input is applied.
        if (inputDir != InputDirection.NONE)
        {
            UpdateWithDirection(inputDir);
            UpdateElements();
            UpdateDescription();
            UpdateGridSize();
        }
        else
        {
            UpdateWithInput(input);
            UpdateElements();
            UpdateDescription();
            UpdateGridSize();
        }

        base.UpdateDisplay(inputDirection, input);
    }
    #endregion

    #region SubUpdate
    void UpdateWithInput(InputType input)
    {

    }

    void UpdateWithDirection(InputDirection direction)
    {
        var col = _currentElementIndex % _columnCount;
        var row = Mathf.FloorToInt((float)_currentElementIndex / (float)_columnCount);
        var futureElement = _currentElementIndex;

        switch (direction)
        {
            case InputDirection.DOWN:
                // Moves down one row if that row is within _rowCount. The range check below still
                // rejects targets past the end: with 4 columns and 10 elements, index 7 would
                // become 11, so the selection stays at 7.
                futureElement = Mathf.FloorToInt((float)(_currentElementIndex + _columnCount) / (float)_columnCount) <= _rowCount ? _currentElementIndex + _columnCount : _currentElementIndex;
                break;

            case InputDirection.LEFT:
                // Moves left only within the same row. Index 4 with 4 columns would land on row 0,
                // so it stays; index 0 gives row -1 and also stays.
                futureElement = Mathf.FloorToInt((float)(_currentElementIndex - 1) / (float)_columnCount) == row ? _currentElementIndex - 1 : _currentElementIndex;
                break;

            case InputDirection.RIGHT:
                // Moves right only within the same row: index 3 with 4 columns would reach row 1,
                // so it stays.
                futureElement = Mathf.FloorToInt((float)(_currentElementIndex + 1) / (float)_columnCount) == row ? _currentElementIndex + 1 : _currentElementIndex;
                break;

            case InputDirection.UP:
                // Moves up only when the target row is not negative: index 2 with 4 columns gives
                // row -1, so it stays.
                futureElement = Mathf.FloorToInt((float)(_currentElementIndex - _columnCount) / (float)_columnCount) >= 0 ? _currentElementIndex - _columnCount : _currentElementIndex;
                break;
        }
        // Any target outside the active components leaves the selection unchanged.
        _currentElementIndex = futureElement >= 0 && futureElement < GetElementsCount() ? futureElement : _currentElementIndex;
    }

    public override void ActivateSelectedItem()
    {
        base.ActivateSelectedItem();
    }

    public override ItemStack GetSelectedItem()
    {
        // Requires the selection to match an active component, since the index lookup returns -1
        // otherwise.
        return _itemComponents[GetSelectedElementIndex()]._data; ;
    }

    void UpdateElements()
    {
        var componentsTotal = _itemComponents.Count;
        var inventoryMax = _inventory.GetMaxItemCount();
        // Components are only ever created and reused, never destroyed.
        if (componentsTotal < inventoryMax)
        {
            for (int i = 0; i < inventoryMax - componentsTotal; i++)
            {
                var newComponent = Instantiate(_inventoryItemComponentTemplate, _itemsHolder);
                _itemComponents.Add(newComponent);

                var pos = newComponent.transform.localPosition;
                newComponent.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
            }
        }

        componentsTotal = _itemComponents.Count;
        // Bounds restart from the visible zone on each update and then grow to fit the active
        // components.
        _componentsBounds = _visibleZoneBounds;
        for (int i = 0; i < _itemComponents.Count; i++)
        {
            var component = _itemComponents[i];
            // Components beyond the inventory's maximum are hidden. They are not counted by
            // GetElementsCount or by selection mapping.
            if (i >= inventoryMax)
            {
                component.gameObject.SetActive(false);
                continue;
            }

            var invItem = _inventory.GetItemAtIndex(i);

            if (invItem)
            {
                component._data = invItem;
                component._quantity.text = invItem.Quantity.ToString();
                component._sprite.sprite = invItem.Item.sprite;
            }
            else
            {
                // An empty slot clears the data, quantity and sprite, so a reused component does
                // not show the previous item.
                component._data = null;
                component._quantity.text = string.Empty;
                component._sprite.sprite = null;
            }

            component.gameObject.SetActive(true);
            var rectTransform = component.GetComponent<RectTransform>();

            _componentsBounds.Encapsulate(new Bounds(component.transform.position,new Vector3(rectTransform.rect.width * component.transform.lossyScale.x, rectTransform.rect.height * component.transform.lossyScale.y, 0f)));
        }

        // Every component receives either its selected or its normal event on each update.
        var activeIndex = GetSelectedElementIndex();

        for (int i = 0; i < _itemComponents.Count; i++)
        {
            if (i == activeIndex)
            {
                _itemComponents[i]._selected.Invoke();
            }
            else
            {
                _itemComponents[i]._normal.Invoke();
            }
        }
    }

    void UpdateDescription()
    {
        var item = _itemComponents[GetSelectedElementIndex()]._data;

        if (item != null)
        {
            _elementName.text = item.Item.name;
            _elementDescription.text = item.Item.name;
            _elementCost.text = item.Item.glimValue.ToString() + "g";
        }
        else
        {
            _elementName.text = string.Empty;
            _elementDescription.text = string.Empty;
            _elementCost.text = "0g";
        }
        // The currency line is refreshed even when the selected slot is empty.
        _currencyText.text = GameUtil.CurrencyManager.currency.ToString()+ "g";
    }

    void UpdateGridSize()
    {
        var rectTransform = _inventoryItemComponentTemplate.GetComponent<RectTransform>();

        // Columns are the zone width divided by one scaled cell width, rounded down: a width of 5
        // and a cell of 1.2 give 4. The zone must be at least one cell wide, since this value is a
        // divisor next.
        _columnCount = Mathf.FloorToInt(_visibleZoneBounds.size.x / (rectTransform.sizeDelta.x * _visibleZone.transform.lossyScale.x));
        // Both operands are ints, so the division truncates before rounding up: 10 elements over 4
        // columns gives 2.
        _rowCount = Mathf.CeilToInt(GetElementsCount() / _columnCount);
    }

    IEnumerator UpdateScrollingZoneAsync()
    {
        while (true)
        {
            var contentBoundsMin = Vector3.zero;
            // The scroll range is converted to holder local units. A content height of 9 against a
            // zone of 6 with scale 0.5 gives 6.
            var visibleZoneExtend = (_componentsBounds.size.y - _visibleZoneBounds.size.y) / _visibleZone.transform.lossyScale.y;
            var contentBoundsMax = contentBoundsMin + visibleZoneExtend * Vector3.up;

            if (visibleZoneExtend > 0)
            {
                var lookInput = GameUtil.MainPlayerController.GetNormalizedDirection(InputType.LOOK_HORIZONTAL, InputType.LOOK_VERTICAL);
                // Look input of 0.3 or less on the y axis is ignored.
                if (Mathf.Abs(lookInput.y) > 0.3f)
                {
                    // Pushing up lowers the holder's y, and the result is clamped between 0 and
                    // the scroll range.
                    var targetYPos = Mathf.Clamp(_itemsHolder.transform.localPosition.y - lookInput.y * _scrollingSpeed, contentBoundsMin.y, contentBoundsMax.y);
                    _itemsHolder.localPosition = new Vector3(_itemsHolder.localPosition.x, targetYPos, 0f);
                }
            }

            yield return null;
        }
    }
    #endregion

    #region Utility
    int GetElementsCount()
    {
        var count = 0;
        foreach (var component in _itemComponents)
        {
            if (component.gameObject.activeSelf)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Returns the list index of the active component at the selection position. With active flags
    /// true, false, true and a selection of 1, it returns 2.
    /// </summary>
    int GetSelectedElementIndex()
    {
        var idx = 0;
        for (int i = 0; i < _itemComponents.Count; i++)
        {
            if (_itemComponents[i].gameObject.activeSelf)
                idx++;

            if (_currentElementIndex == idx - 1)
            {
                return i;
            }
        }
        return -1;
    }

    InputDirection GetInputDirection(Vector2 input)
    {
        var retValue = InputDirection.NONE;

        if (input != Vector2.zero)
        {
            // The larger axis wins, and equal magnitudes count as vertical.
            if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
            {
                retValue = input.x > 0 ? InputDirection.RIGHT : InputDirection.LEFT;
            }
            else
            {
                retValue = input.y > 0 ? InputDirection.UP : InputDirection.DOWN;
            }
        }

        return retValue;
    }
    #endregion
}
