/*
 * Runs a two-panel item exchange driven by a controller. Awake spawns one display per inventory.
 * InitiateTrade stores the inventories and controller, and TerminateTrade clears them, which stops
 * Update. Each frame, Update feeds stick input to both displays and trades the selected item when
 * accept is pressed. Holding accept repeats the trade at an interval that shrinks with each
 * repeat.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Trade : MonoBehaviour
{
    public GameObject _inventoryItemDisplayTemplate;

    private Inventory _firstInventory;
    private Inventory _secondInventory;

    public GameObject _display1Template;
    public GameObject _display2Template;

    private BaseInventoryDisplay _display1;
    private BaseInventoryDisplay _display2;

    private BaseController _controller;
    private GameObject _lastSelectedGameObject;
    private float _holdingTimer;
    /// <summary>
    /// Interval between repeated trades while accept is held. It shrinks as the hold goes on and is
    /// reset when the button is released.
    /// </summary>
    float _timeBetweenTrades = .4f;

    void Awake()
    {
        _display1 = Instantiate(_display1Template, this.transform).GetComponent<BaseInventoryDisplay>();
        _display2 = Instantiate(_display2Template, this.transform).GetComponent<BaseInventoryDisplay>();
    }

    public void InitiateTrade(Inventory firstInventory, Inventory secondInventory, BaseController controller)
    {
        _firstInventory = firstInventory;
        _secondInventory = secondInventory;
        _controller = controller;

        // A zero direction redraws both displays without moving their selection.
        UpdateTradeDisplay(Vector2.zero);
    }

    public void TerminateTrade()
    {
        _firstInventory = null;
        _secondInventory = null;
        _controller = null;

        // Clears the UI selection so no trade slot stays focused after the trade closes.
        if(EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
        
        UpdateTradeDisplay(Vector2.zero);
    }

    private void UpdateTradeDisplay(Vector2 inputDirection)
    {
        _display1.UpdateDisplay(inputDirection);
        _display2.UpdateDisplay(inputDirection);
    }

    /// <summary>
    /// Moves one unit of the selected stack into the opposite inventory and returns whether the
    /// store succeeded. A selection in the first display takes priority. If the first display has
    /// none, the item flows from the second inventory into the first.
    /// </summary>
    public bool TradeSelectedItem()
    {
        bool tradeSucceeded = false;
        if(_secondInventory != null)
        {
            bool isFirst = _display1.GetSelectedItem() != null;
            ItemStack selectedItem = isFirst ? _display1.GetSelectedItem() : _display2.GetSelectedItem();
            Inventory fromInventory = isFirst ? _firstInventory : _secondInventory;
            Inventory toInventory = isFirst ? _secondInventory : _firstInventory;

            // The receiving inventory can refuse trades outright. The call returns false without
            // touching either display.
            if (!toInventory._canTradeTo)
                return false;

            // Mathf.Min(1, quantity) caps the amount at one, so each call moves at most a single
            // unit.
            if (selectedItem != null)
                tradeSucceeded = toInventory.StoreItem(isFirst ? selectedItem.Item : selectedItem.Item, Mathf.Min(1, isFirst ? selectedItem.Quantity : selectedItem.Quantity), fromInventory);
        }

        if (tradeSucceeded)
            UpdateTradeDisplay(Vector2.zero);

        return tradeSucceeded;
    }

    /// <summary>
    /// Adds the second inventory's size only when one is set. Otherwise only the first counts.
    /// </summary>
    private int GetTradeSize()
    {
        if(_secondInventory)
        {
            return _firstInventory.GetSize() + _secondInventory.GetSize();
        }

        return _firstInventory.GetSize();
    }

    private ItemStack GetTradeItem(int index)
    {
        ItemStack itemStack = _display1.GetSelectedItem();

        if (itemStack == null)
            itemStack = _display2.GetSelectedItem();

        return itemStack;
    }

    /// <summary>
    /// Hold timing example: the press frame trades once. Time then builds up until it exceeds 0.4s
    /// and another trade runs. The interval then drops by 30% each repeat, to 0.28, then 0.196 and
    /// so on.
    /// </summary>
    private void Update()
    {
        if(_controller != null)
        {
            if(_firstInventory != null)
            {
                UpdateTradeDisplay(_controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL));
                
                if (_controller.GetActionStart(InputType.ACTION_ACCEPT))
                {
                    TradeSelectedItem();
                }
                else if (_controller.GetAction(InputType.ACTION_ACCEPT))
                {
                    if (_holdingTimer > _timeBetweenTrades)
                    {
                        TradeSelectedItem();
                        _holdingTimer = 0;
                        _timeBetweenTrades -= _timeBetweenTrades * .3f;
                    }
                    else
                    {
                        _holdingTimer += Time.deltaTime;
                    }
                }
                else
                {
                    // Releasing accept restores the starting interval, so the next hold begins
                    // slowly again.
                    _holdingTimer = 0;
                    _timeBetweenTrades = .4f;
                }
            }
        }
    }
}
