/*
 * Defines a collection asset: a list of items to gather and a list of rewards, each tied to a
 * completion fraction and optional dialogue. In the editor, OnValidate adds four default reward
 * tiers when there are none. It turns any absolute item-count threshold into a fraction of the
 * item list size and keeps rewards sorted by fraction, ascending. An empty display name is copied
 * from the category.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CollectionReward
{
    /// <summary>
    /// Fraction of the collection, from 0 to 1, at which this reward applies; the default tiers use
    /// .25, .5, .75 and 1.
    /// </summary>
    public float completionPercentage;

    [Tooltip("If not 0, will calculate percentage from value / itemToCollect count")]
    public float completionQuantity;
    public ItemStack reward;
    public Conversation conversation;

    public CollectionReward() {

    }

    /// <summary>
    /// Leaves completionQuantity at 0, so OnValidate keeps the given percentage instead of
    /// recomputing it.
    /// </summary>
    public CollectionReward(float completionPercentage, ItemStack reward, Conversation conversation) {
        this.completionPercentage = completionPercentage;
        this.reward = reward;
        this.conversation = conversation;
        this.completionQuantity = 0;
    }
}

[CreateAssetMenu(fileName = "CollectionData", menuName = "Cylevo/Data/CollectionData", order = 1)]
public class CollectionData : ScriptableObject {

    public List<CollectionReward> _rewards = new List<CollectionReward>();

    public List<ItemData> _itemsNeededToCompleteCollection = new List<ItemData>();

    public LocalizedString _displayName;

    public Category _category;

    ItemDataLookupTable _itemDataLookupTable;

    public void FillItemListWithAllItemsInCategory() {
        FillItemList();
    }

    public void FillItemList() {
    }

    void OnValidate() {
        if (GameUtil.ShouldCancelOnValidate(this, null)) {
            return;
        }

        if (_itemsNeededToCompleteCollection.Count == 0 && _category != null) {
            FillItemList();
        }

        if (_rewards.Count == 0) {
            _rewards.Add(new CollectionReward(.25f, null, null));
            _rewards.Add(new CollectionReward(.5f, null, null));
            _rewards.Add(new CollectionReward(.75f, null, null));
            _rewards.Add(new CollectionReward(1f, null, null));
        } else {
            foreach (CollectionReward r in _rewards) {
                if (r.completionQuantity != 0) {
                    // Example: a quantity of 3 with 12 needed items gives 3 / 12 = 0.25.
                    r.completionPercentage = r.completionQuantity / (float)_itemsNeededToCompleteCollection.Count;
                }
            }

            // Sorted ascending so tiers are listed in the order they are reached; entries with
            // equal fractions may swap places, since List.Sort is not stable.
            _rewards.Sort((CollectionReward a, CollectionReward b) => { return a.completionPercentage.CompareTo(b.completionPercentage); });
        }

        if (string.IsNullOrEmpty((string)_displayName) && _category != null) {
            _displayName = _category.displayNameLOC;
        }

    }
}
