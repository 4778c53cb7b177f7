using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPCShopInteraction : InteractionResponse
{
    /// <summary>
    /// What should a NPC do when you press 'Shop' over them
    /// </summary>
    [System.Serializable]
    public struct ShopperToItemDefine
    {
        public StatusFlag flag;
        public BaseItemFilter itemFilter;

        [Tooltip("If true, will only shop items seen by player (if none seen, will shop from default items)")]
        public bool onlyShopItemsSeenByPlayer;
        public List<ItemData> defaultItems;
    }
    public List<ShopperToItemDefine> _shopperToItemDefines = new List<ShopperToItemDefine>();
    public List<ItemData> _purchasableItems = new List<ItemData>();
    private List<ItemData> _availableItems = new List<ItemData>();
    private List<ItemData> _defaultItems = new List<ItemData>();

    public string _animation;
    private CurrencyAccumulator _npcCurrency;
    private SpiritManager _spiritManager;

    ShopperToItemDefine selectedShopperToItem;


    private void Awake()
    {
        // An unset or empty inspector list means every item in the data table can be bought.
        if(_purchasableItems == null || _purchasableItems.Count == 0)
        {
            _availableItems = GameUtil.DataManager._itemDataTable.GetDatas();
        }
        else
        {
            _availableItems = _purchasableItems;
        }
    }


    protected override void OnInteractionStart()
    {
        // Both components are looked up on the interacting character, not on this object, and
        // shopping happens only when both exist.
        _npcCurrency = interactingCharacter.GetComponentInChildren<CurrencyAccumulator>();
        _spiritManager = interactingCharacter.GetComponentInChildren<SpiritManager>();

        if(!string.IsNullOrEmpty(_animation))
        {
            interactingCharacter._animator.Play(_animation);
        }

        // if the npc character has a currency accumulator and a spirit manager
        if(_npcCurrency != null && _spiritManager != null)
        {
            List<BaseItemFilter> itemFilterToUse = new List<BaseItemFilter>();
            // Only the first define whose flag the spirit has is used, so itemFilterToUse holds at
            // most one filter.
            foreach (var define in _shopperToItemDefines) {
                if (_spiritManager._state.HasStatusFlag(define.flag))
                {
                    selectedShopperToItem = define;
                    itemFilterToUse.Add(selectedShopperToItem.itemFilter);
                    break;
                }
            }

            if(itemFilterToUse.Count > 0)
            {
                List<ItemData> buyableItems = new List<ItemData>();

                // Create a list of purchasable item data based on npc itemFilter (passing list of items that can be purchased and that the npc has glim equal or superior)
                foreach (var filter in itemFilterToUse)
                {
                    // Affordability is checked against the balance at the start of the
                    // interaction, with cost <= currency. BuyItems later needs currency strictly
                    // above the cost.
                    var itemList = _availableItems.FindAll(p =>
                      filter.Pass(new ItemStack(p, 1)) &&
                      p.glimValue <= _npcCurrency.Currency);

                    // if onlyShopItemsSeenByPlayer is true, filter the list to contain items that are seen by Player in his collection
                    if(selectedShopperToItem.onlyShopItemsSeenByPlayer)
                    {
                        itemList = itemList.FindAll(p => GameUtil.CollectionsManager.HasItemBeenInInventory(p));
                        if(itemList.Count == 0)
                        {
                            // Default items are used as they are, without the filter or the price
                            // check.
                            itemList = new List<ItemData>(selectedShopperToItem.defaultItems);
                        }
                    }

                    // if there are item in the filtered list, purchase a random item
                    if (itemList != null && itemList.Count > 0)
                    {
                        // when _purchasableItems is set in inspector list, npc should buy all food items in the list
                        if (_purchasableItems != null && _purchasableItems.Count > 0)
                        {
                            buyableItems.AddRange(itemList);
                        }
                        else
                        {
                            int randomIndex = Random.Range(0, itemList.Count);
                            buyableItems.Add(itemList[randomIndex]);
                        }

                    }
                }
                if (buyableItems.Count > 0)
                {
                    StartCoroutine(BuyItems(buyableItems));
                }
            }
            
        }

    }
   
    /// <summary>
    /// Purchase item routine
    /// </summary>
    IEnumerator BuyItems(List<ItemData> items)
    {
        // Each pass tries every item once and then waits a second. The routine ends only when the
        // balance is no longer above zero or when its coroutines are stopped at interaction end or
        // destroy.
        while (_npcCurrency.Currency > 0f)
        {

            foreach (ItemData itemToBuy in items)
            {
                // The check is strictly greater: with 10 currency, an item costing 10 is not
                // bought.
                if (_npcCurrency.Currency > itemToBuy.glimValue)
                {
                    Debug.Log("Purchased " + itemToBuy.name);
                    interactingCharacter._inventory.AddItem(itemToBuy, 1, false);
                    _npcCurrency.Currency -= itemToBuy.glimValue;
                }
            }
            yield return new WaitForSeconds(1);
        }
        yield return null;
    }

    protected override void OnInteractionEnd()
    {
        // Stops the purchase loop so buying does not continue after the interaction.
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
