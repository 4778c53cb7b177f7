using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CollectionState
{
    public Category category;
    public float completionPercentage;
    public bool hasBeenRewarded;

    public CollectionState(Category category, float completionPercentage, bool hasBeenRewarded)
    {
        this.category = category;
        this.completionPercentage = completionPercentage;
        this.hasBeenRewarded = hasBeenRewarded;
    }

    /// <summary>
    /// hasBeenRewarded keeps its default of false.
    /// </summary>
    public CollectionState(Category category, float completionPercentage)
    {
        this.category = category;
        this.completionPercentage = completionPercentage;
    }
}

/// <summary>
/// This class makes sure that behaviors mark the correct collections as completed when items are added to the 
/// inventory. 
/// 
/// All items are marked as seen once when added to the inventory and stay marked even if the player loses them.
/// </summary>
public class CollectionsManager : SerializableObject
{
    public List<CollectionData> _collections = new List<CollectionData>();

    public struct SaveCollectionState
    {
        public string category;
        public float completion;
        public bool hasBeenRewarded;

        public SaveCollectionState(string category, float completion, bool hasBeenRewarded)
        {
            this.category = category;
            this.completion = completion;
            this.hasBeenRewarded = hasBeenRewarded;
        }
    }

    public struct SaveCollection
    {
        public List<string> itemsToString;
        public List<SaveCollectionState> statesOfCollections;
    }

    [NonSerialized]
    public ActionDelegate<Action<ItemData, int>> ItemAddedToInventory = new ActionDelegate<Action<ItemData, int>>();

    [NonSerialized]
    public ActionDelegate<Action<Category>> CollectionRewarded = new ActionDelegate<Action<Category>>();

    [NonSerialized]
    public ActionDelegate<Action<ItemData, Category>> ItemAddedToCollection = new ActionDelegate<Action<ItemData, Category>>();

    [TooltipAttribute("All the items that have been in inventory once")]
    List<ItemData> _allItemsSeenOnce = new List<ItemData>();
    public List<ItemData> AllItemsInCollectionsSeenOnce { get => _allItemsInCollectionsSeenOnce; set => _allItemsInCollectionsSeenOnce = value; }

    [TooltipAttribute("All the items that belong to collections that have been in inventory once")]
    List<ItemData> _allItemsInCollectionsSeenOnce = new List<ItemData>();
    List<CollectionState> _statesOfCollections = new List<CollectionState>();
    public List<CollectionState> StatesOfCollections { get => _statesOfCollections; set => _statesOfCollections = value; }

    CollectionsManager.SaveCollection _save;
    private List<CollectionsManager.SaveCollectionState> _saveCollectionStates = new List<CollectionsManager.SaveCollectionState>();
    List<string> _itemsToString = new List<string>();

    /// <summary>
    /// base.Awake runs before this instance registers itself as the global
    /// GameUtil.CollectionsManager.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        GameUtil.CollectionsManager = this;
    }

    private void OnEnable()
    {
        // Both the main inventory and ItemAddedToInventory route into AddItemToCollection.
        GameUtil.MainInventory.ItemAdded += AddItemToCollection;
        ItemAddedToInventory += AddItemToCollection;
    }

    private void OnDisable()
    {
        // MainInventory can be null by the time this is disabled.
        if(GameUtil.MainInventory != null)
        {
            GameUtil.MainInventory.ItemAdded -= AddItemToCollection;
        }
     
        ItemAddedToInventory -= AddItemToCollection;
    }

    /// <summary>
    /// Add the item to the list of all the items we've collected, we determine if the item is part of belongs to a collection
    /// and add it to the collection
    /// </summary>
    public void AddItemToCollection(ItemData item, int quantity = 1)
    {
        // Duplicates are ignored, so each item is recorded once and stays recorded even after it
        // leaves the inventory.
        if (!_allItemsSeenOnce.Contains(item))
        {
            _allItemsSeenOnce.Add(item);
        }

        // An item belongs to a collection when its primaryCategory matches that collection's
        // category.
        CollectionData collection = _collections.Find(delegate (CollectionData p) { return p._category == item.primaryCategory; });

        // ItemAddedToCollection fires only the first time an item joins a collection.
        if (collection != null && !_allItemsInCollectionsSeenOnce.Contains(item))
        {
            _allItemsInCollectionsSeenOnce.Add(item);
            ActionDelegateOverride.Invoke(ItemAddedToCollection, item, collection._category);
        }
    }

    /// Gets the collected items that the collection of the category needs
    /// <param name="category"> collection category</param>
    public List<ItemData> GetCollectedItemsInCategory(Category category)
    {
        // Keeps only seen items listed in the collection's needed items. The loop runs backwards
        // so removals do not skip entries.
        List<ItemData> list = _allItemsInCollectionsSeenOnce.FindAll(delegate (ItemData p) { return p.primaryCategory == category; });

        if (list != null)
        {
            CollectionData data = _collections.Find(delegate (CollectionData p) { return p._category == category; });

            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!data._itemsNeededToCompleteCollection.Contains(list[i]))
                {
                    list.Remove(list[i]);
                }
            }
        }

        return list;
    }

    /// Gets how many items the specified category needs
    /// <param name="category"> collection category</param>
    public int GetItemCountToCompleteCollection(Category category)
    {
        CollectionData collection = _collections.Find(delegate (CollectionData p) { return p._category == category; });

        if (collection != null)
        {
            return collection._itemsNeededToCompleteCollection.Count;
        }

        // Unknown categories report 0.
        return 0;
    }

    /// Gets the completion percentage for a given category
    /// <param name="category">collection category</param>
    public float GetCompletionPercentage(Category category)
    {
        float itemsNeededInCategory = GetItemCountToCompleteCollection(category);

        List<ItemData> itemsWithinCategory = GetCollectedItemsInCategory(category);

        if (itemsWithinCategory != null)
        {
            // Float division: 3 collected of 4 needed gives 0.75.
            return itemsWithinCategory.Count / itemsNeededInCategory;
        }

        return 0.0f;
    }

    /// Has the reward for the given completion of the category been given
    /// <param name="category">collection category</param>
    /// <param name="completionPercentage">completion % for the specific category</param>
    public bool HasBeenRewarded(Category category, float completionPercentage)
    {
        CollectionState collection = _statesOfCollections.Find(delegate (CollectionState p) { return p.category == category && p.completionPercentage == completionPercentage; });//finds the collectoin we're looking for

        if (collection != null)
        {
            return collection.hasBeenRewarded;
        }
        return false;
    }

    /// <summary>
    /// Finds the next reward for the category that the player is not done with
    /// <param name="category">The Category with the stats to check</param>
    /// </summary>
    public CollectionReward FindNextRewardForCategory(Category category)
    {
        CollectionReward nextReward = new CollectionReward();

        CollectionData collectionData = _collections.Find(delegate (CollectionData p) { return p._category == category; });//finds the collectoin we're looking for

        if (collectionData != null)
        {
            float categoryCompletionPercentage = GetCompletionPercentage(category);

            for (int i = 0; i < collectionData._rewards.Count; i++)
            {
                if (CanGetReward(categoryCompletionPercentage, collectionData._rewards[i].completionPercentage))
                {
                    if (!HasBeenRewarded(category, collectionData._rewards[i].completionPercentage))
                    {
                        nextReward = collectionData._rewards[i];
                        break;
                    }
                    else
                    {
                        if (i != collectionData._rewards.Count - 1)
                        {//if it's not the last one
                            // Taking i + 1 as the next tier treats _rewards as ordered by
                            // ascending completionPercentage.
                            nextReward = collectionData._rewards[i + 1];
                        }
                        else
                        {
                            nextReward = collectionData._rewards[i];
                        }
                    }
                }
            }

            if (nextReward.reward == null)
            {
                nextReward = collectionData._rewards[0];
            }
        }

        return nextReward;
    }

    /// used to see if the current completion is enough for a reward
    /// <param name="currentCompletion">the current completion %</param>
    /// <param name="necessaryCompletionPercentage">the completion % the reward needs</param>
    public bool CanGetReward(float currentCompletion, float necessaryCompletionPercentage)
    {
        // The 0.002 tolerance absorbs float rounding: 0.6665 against a 0.667 tier counts as
        // reached.
        return currentCompletion >= necessaryCompletionPercentage || Mathf.Abs(currentCompletion - necessaryCompletionPercentage) < 0.002f;
    }

    /// <summary>
    /// Add reward to the game inventory. 
    /// </summary>
    /// <param name="category">the category you're checking for</param>
    public void AddReward(Category category)
    {
        // The tier is marked rewarded by an exact percentage match. Without a matching state the
        // item is still granted.
        CollectionReward collectionReward = FindNextRewardForCategory(category);

        CollectionState stateOfCategory = _statesOfCollections.Find(
            delegate
            (CollectionState p)
            {
                return p.category == category && p.completionPercentage == collectionReward.completionPercentage;

            });

        if (stateOfCategory != null)
        {
            stateOfCategory.hasBeenRewarded = true;
        }

        // CollectionRewarded fires before the reward item is added to the inventory.
        ActionDelegateOverride.Invoke(CollectionRewarded, category);

        GameUtil.MainInventory.AddItem(collectionReward.reward.Item, collectionReward.reward.Quantity, false);
        GameUtil.ActivityLog.SendItemCollectMessage(collectionReward.reward.Item, collectionReward.reward.Quantity);
    }

    /// Has the player gotten the sticker rewards
    /// <param name="category">collection category</param>
    /// <param name="completionPercentage">completion % for the specific category</param>
    /// <param name="hasBeenRewarded">testing positive or negative</param>
    public bool HasBeenRewarded(Category category, float completionPercentage, bool hasBeenRewarded = true)
    {
        CollectionState collection = _statesOfCollections.Find(delegate (CollectionState p) { return p.category == category && p.completionPercentage == completionPercentage; });//finds the collectoin we're looking for

        if (collection != null)
        {
            if (hasBeenRewarded)
            {
                return collection.hasBeenRewarded;
            }
            else
            {
                return !collection.hasBeenRewarded;
            }
        }
        return false;
    }

    /// did this player ever earn a collection state
    /// <param name="collectionState">the state you're looking for</param>
    /// <param name="testIfRewarded">is this a collectoin state the player got, or is it one that can still be gotten</param>
    public bool HasCollectionState(CollectionState collectionState, bool testIfRewarded = true)
    {
        // Without testIfRewarded, any state in the category at or above the requested percentage
        // (within 0.002) counts.
        List<CollectionState> collectionList = _statesOfCollections.FindAll(delegate (CollectionState p) { return p.category == collectionState.category; });//finds the collectoin we're looking for

        if (collectionList != null)
        {
            for (int i = 0; i < collectionList.Count; i++)
            {
                if (CanGetReward(collectionList[i].completionPercentage, collectionState.completionPercentage))
                {
                    if (testIfRewarded && collectionList[i].hasBeenRewarded == collectionState.hasBeenRewarded)
                    {
                        return true;
                    }
                    else if (!testIfRewarded)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// Are there any rewards still available
    public bool HasRewardsAvailable()
    {
        foreach (CollectionState state in _statesOfCollections)
        {
            // True when any tier is reached but not yet rewarded.
            if (CanGetReward(GetCompletionPercentage(state.category), state.completionPercentage) && !state.hasBeenRewarded)
            {
                return true;
            }
        }

        return false;
    }

    /// Has the player ever had this item in one of their inventories before
    /// <param name="item">the item to look for</param>
    public bool HasItemBeenInInventory(ItemData item)
    {
        return _allItemsSeenOnce.Contains(item);
    }

    public bool HasItemBeenCollected(ItemData item)
    {
        return _allItemsInCollectionsSeenOnce.Contains(item);
    }

    /// make sure the collections states we're looking for are there
    public void CheckStateOfCollections()
    {
        foreach (CollectionData data in _collections)
        {
            foreach (CollectionReward reward in data._rewards)
            {
                CollectionState state = new CollectionState(data._category, reward.completionPercentage);

                if (!HasCollectionState(state, false))
                {
                    _statesOfCollections.Add(state);
                }
            }
        }
    }

    public Category GetCategoryFromString(string categoryString)
    {
        // Category names resolve only through _collections, so categories without a collection
        // return null.
        CollectionData data = _collections.Find(delegate (CollectionData p) { return p._category.name == categoryString; });//finds the collectoin we're looking for

        if (data != null)
        {
            return data._category;
        }

        return null;
    }

    /// Produces a byte array representing the current state of this serialized behaviour, which can be used later to restore it to the current state using Deserlialize
    public override byte[] Serialize()
    {
        _itemsToString.Clear();

        // Null items are saved as empty strings so the list keeps its length and order.
        foreach (ItemData data in _allItemsSeenOnce)
        {
            if (data == null)
            {
                _itemsToString.Add(string.Empty);
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(data.name);
                _itemsToString.Add(sb.ToString());
            }
        }

        _save.itemsToString = _itemsToString;

        _saveCollectionStates.Clear();

        foreach (CollectionState state in _statesOfCollections)
        {
            if (state != null && state.category != null)
            {
                _saveCollectionStates.Add(new SaveCollectionState(state.category.name, state.completionPercentage, state.hasBeenRewarded));
            }
            else
            {
                Debug.Log("Can't save collection because category is null: " + state, this);
            }
        }

        _save.statesOfCollections = _saveCollectionStates;

        return DataSerializer.Serialize(_save);
    }

    /// Takes a byte array, produced by Serialze, and restores the state of this serialized behaviour
    public override void Deserialize(byte[] data)
    {
        // Lists are reset first, so a null or empty buffer leaves everything empty without
        // rebuilding default states.
        _allItemsSeenOnce = new List<ItemData>();
        _allItemsInCollectionsSeenOnce = new List<ItemData>();
        _statesOfCollections = new List<CollectionState>();

        if (data != null && data.Length > 0)
        {
            _save = DataSerializer.Deserialize<CollectionsManager.SaveCollection>(data);

            if (_save.itemsToString != null)
            {
                for (int i = 0; i < _save.itemsToString.Count; i++)
                {
                    if (_save.itemsToString[i] != string.Empty)
                    {
                        _allItemsSeenOnce.Add(GameUtil.DataManager.GetItemData(_save.itemsToString[i]));
                    }
                    else
                    {
                        // Empty names come back as null entries, mirroring Serialize.
                        _allItemsSeenOnce.Add(null);
                    }
                }
            }

            // Collection membership is not saved; it is rebuilt from each item's primaryCategory.
            foreach (ItemData item in _allItemsSeenOnce)
            {
                CollectionData collection = _collections.Find(
                                            delegate (CollectionData p)
                                            {
                                                return item != null && item.primaryCategory != null && p._category == item.primaryCategory;
                                            });

                if (collection != null && !_allItemsInCollectionsSeenOnce.Contains(item))
                {
                    _allItemsInCollectionsSeenOnce.Add(item);
                }
            }

            if (_save.statesOfCollections != null && _save.statesOfCollections.Count > 0)
            {
                for (int i = 0; i < _save.statesOfCollections.Count; i++)
                {
                    Category category = GetCategoryFromString(_save.statesOfCollections[i].category);

                    // States whose category name no longer matches a collection are dropped.
                    if (category != null)
                    {
                        _statesOfCollections.Add(new CollectionState(category, _save.statesOfCollections[i].completion, _save.statesOfCollections[i].hasBeenRewarded));
                    }
                }
            }
            else
            {
                Debug.Log("Saved states of collections was null or empty so refilling it");
                _statesOfCollections = new List<CollectionState>();
                _save.statesOfCollections = new List<SaveCollectionState>();
                CheckStateOfCollections();
            }

            // If every saved state was dropped, default unrewarded tiers are rebuilt.
            if (_statesOfCollections.Count == 0)
            {
                Debug.Log("States of collections was empty so refilling it");
                _statesOfCollections = new List<CollectionState>();
                _save.statesOfCollections = new List<SaveCollectionState>();
                CheckStateOfCollections();
            }
        }
    }

    public override void NewSerializable()
    {
        _allItemsSeenOnce = new List<ItemData>();
        _allItemsInCollectionsSeenOnce = new List<ItemData>();
        List<ItemStack> startingItems = new List<ItemStack>();

        // Starting items come from the inventory data asset when properties are set from data and
        // one is assigned; otherwise they come from the inline list.
        if (!GameUtil.MainInventory._setPropertiesFromData || GameUtil.MainInventory._inventoryData == null)
        {
            startingItems = GameUtil.MainInventory._startingItems;
        }
        else
        {
            startingItems = GameUtil.MainInventory._inventoryData.startingItems;
        }

        foreach(ItemStack stack in startingItems)
        {
            // Starting items count as seen and fire ItemAddedToCollection like any other addition.
            AddItemToCollection(stack.Item, 1);
        }

        // States are reset after the items are added; the two are independent.
        _statesOfCollections = new List<CollectionState>();
        CheckStateOfCollections();

        _save.itemsToString = new List<string>();
        _save.statesOfCollections = new List<SaveCollectionState>();
    }
}
