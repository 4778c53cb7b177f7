/*
 * When enabled, it picks one random item that passes the item filter and costs no more than the
 * held currency, optionally narrowed to items the player has had in inventory. It then buys that
 * same item into the target inventory once a minute while the currency stays above its price.
 * Disabling stops the buying and clears the spirit's shopping flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopItem : MonoBehaviour
{
    public bool _useAutoInventory;
    public Inventory _targetInventory;
    public BaseItemFilter _itemFilter;

    [Tooltip("If true, will only shop items seen by player (if none seen, will shop from default items)")]
    public bool _onlyShopItemsSeenByPlayer;
    public List<ItemData> _defaultItems;

    public CurrencyAccumulator _currency;

    ItemData _purchasableItem;
    SpiritType _spiritType;

    private List<ItemData> _availableItems = new List<ItemData>();

    private void Awake()
    {
        if(_useAutoInventory)
        {
            // With auto inventory on, the parent Character's inventory replaces any inventory
            // assigned in the inspector.
            _targetInventory = GetComponentInParent<Character>()._inventory;
        }

        // The parent SpiritManager's type is cached so OnDisable can clear the shopping flag on
        // that spirit.
        _spiritType = GetComponentInParent<SpiritManager>()._type;

        _availableItems = GameUtil.DataManager._itemDataTable.GetDatas();       
    }

    private void OnEnable()
    {
        var itemList = _availableItems.FindAll(p =>
          _itemFilter.Pass(new ItemStack(p, 1)) &&
          p.glimValue <= _currency.Currency);

        // if _onlyShopItemsSeenByPlayer is true, filter the list to contain items that are seen by Player in his collection ONLY 
        if (_onlyShopItemsSeenByPlayer)
        {
            itemList = itemList.FindAll(p => GameUtil.CollectionsManager.HasItemBeenInInventory(p));
            // The default items replace an empty seen-item list without the price filter, so
            // BuyItems' own price check decides whether one is bought.
            if (itemList.Count == 0)
            {
                itemList = new List<ItemData>(_defaultItems);
            }

        }

        // if there are item in the filtered list, purchase a random item
        if (itemList != null && itemList.Count > 0)
        {
            int randomIndex = Random.Range(0, itemList.Count);
            _purchasableItem = itemList[randomIndex];
        }

        StartCoroutine(BuyItems());
    }

    
    IEnumerator BuyItems()
    {
        while (_currency.Currency > 0f)
        {
            if (_purchasableItem == null)
            {
                break;
            }

            // A purchase needs strictly more than the price: holding 10 with a price of 10 ends
            // the loop without buying.
            if (!(_currency.Currency > _purchasableItem.glimValue))
            {
                break;
            }

            Debug.Log("Purchased " + _purchasableItem.name);
            _targetInventory.AddItem(_purchasableItem, 1, false);
            _currency.Currency -= _purchasableItem.glimValue;

            yield return new WaitForSeconds(60f);
        }
        yield return null;
    }

    void OnDisable ()
    {
        SpiritsStateManager.GetInstance().RemoveFlag(_spiritType, StatusFlag.IS_SHOPPING);
        StopAllCoroutines();
    }
}
