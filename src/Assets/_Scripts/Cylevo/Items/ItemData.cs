/*
 * SerializableItemData saves an ItemData reference as a long hash of the asset name. On first
 * access it resolves the hash back to the asset through GameUtil.DataManager, and its implicit
 * conversions carry null through in both directions. ItemData is the asset for one item type. As
 * an ItemCreator it yields only itself, gives odds only for itself and counts as one item. Its
 * Validate methods check that the property list agrees with the components stored in
 * AdditionalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class SerializableItemData
{
    [SerializeField] 
    private long _savedItemNameHash;
    
    private ItemData _item;
    public ItemData item 
    {
        get 
        {
            // `is null` checks the plain reference and does not use Unity's overloaded equality.
            if (_item is null)
            {
                _item = GameUtil.DataManager.GetItemData(_savedItemNameHash);
            }
            return _item;
        }
        set 
        {
            _item = value;
            // The setter updates the saved hash together with the reference, so the two stay in
            // step.
            _savedItemNameHash = HashUtility.LongHash(_item.name);
        }
    }

    public SerializableItemData(ItemData item)
    {
        _item = item;
        _savedItemNameHash = HashUtility.LongHash(item.name);
    }

    public static implicit operator ItemData(SerializableItemData b)
    {
        if (b == null)
        {
            return null;
        }
        return b.item;
    }

    public static implicit operator SerializableItemData(ItemData b)
    {
        if (b is null)
        {
            return null;
        }
        return new SerializableItemData(b);
    }
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/ItemData", order = 1)]
public class ItemData : ItemCreator, ICategorizable
{
    public Sprite sprite;
    [FormerlySerializedAs("_isConsumable")]
    public bool isConsumable = false;
    public ColorData itemBackgroundColor;
    public bool hideLogMessage = false;
    public CurveData slurpCurve;
    public List<ItemProperty> properties = new List<ItemProperty>();
    public GlimValueReference glimValueReference;

    [FormerlySerializedAs("glimValue")]
    public int relativeGlimValue = 1;
    public float itemValue = 1.0f;
    [NecessaryString]
    public LocalizedString displayName;
    [LocalizedTextArea(80), NecessaryString]
    public LocalizedString description;
    public Category primaryCategory;
    public List<LocalizedString> additionalDescriptors = new List<LocalizedString>();
    public bool canBeSold = true;
    public KnowledgeChange[] _knowledges;

    public ScriptableObject[] AdditionalData;

    /// <summary>
    /// The DISTANCE reference doubles the value, so a relativeGlimValue of 3 gives 6. Any other
    /// reference returns it unchanged.
    /// </summary>
    public int glimValue => glimValueReference == GlimValueReference.DISTANCE ? (int)(2.0f * relativeGlimValue) : relativeGlimValue;
    public string descriptionWithDescriptors 
    {
        get
        {
            if (additionalDescriptors.Count == 0) return description;
            string output = description;
            for (int i = 0; i < additionalDescriptors.Count; i++)
            {
                // With description "A" and descriptors "B" and "C", the result is "A\nB\nC".
                output += "\n" + (string)additionalDescriptors[i];
            }
            return output;
        }
    }

    public override List<ItemData> GetItemDatas()
    {
        return new List<ItemData>() { this };
    }

    public override List<ItemData> GetAllCurrentlyPossibleItems()
    {
        return new List<ItemData>() { this };
    }

    public bool ValidateCookingData(List<ItemProperty> aProperties)
    {
        bool aHasProperty = aProperties.Contains(ItemProperty.COOKING_INGREDIENT);
        bool aHasComponent = AdditionalData.Any(p => p is CookingProperties);
        // The result is true when the COOKING_INGREDIENT property and a CookingProperties entry
        // are both present or both absent. Listing only one of them fails.
        return aHasProperty == aHasComponent;
    }
    public bool ValidateEdibleData(List<ItemProperty> aProperties)
    {
        // Any one of the three edible properties counts as edible.
        bool aHasProperty = aProperties.Contains(ItemProperty.EDIBLE)
                          | aProperties.Contains(ItemProperty.EDIBLE_CROP)
                          | aProperties.Contains(ItemProperty.ANIMAL_RAW_EDIBLE);
        bool aHasComponent = AdditionalData.Any(p => p is FoodItemProperties);
        return aHasProperty == aHasComponent;
    }

    public override float GetItemDataOdds(ItemData item, float baseOdds)
    {
        if (item == this)
        {
            return baseOdds;
        }
        return 0.0f;
    }

    /// <summary>
    /// Returns the first AdditionalData entry of type T or a subclass of it, or null if there is
    /// none.
    /// </summary>
    public T GetData<T>() where T : ScriptableObject
    {
        foreach (ScriptableObject obj in AdditionalData)
        {
            if (obj is T)
            {
                return obj as T;
            }
        }
        return null;
    }

    public bool IsProperty(ItemProperty property)
    {
        // ALL matches every item and NONE matches no item. Any other value must appear in the
        // properties list.
        if (property == ItemProperty.ALL)
        {
            return true;
        }
        if (property == ItemProperty.NONE)
        {
            return false;
        }
        foreach (ItemProperty itemProperty in properties)
        {
            if (itemProperty == property)
            {
                return true;
            }
        }
        return false;
    }

    public Category GetCategory() => primaryCategory;

    public override float GetAverageGlimValue()
    {
        // Returns relativeGlimValue, not the doubled glimValue.
        return relativeGlimValue;
    }

    public override float GetAverageItemCount()
    {
        return 1.0f;
    }
}


public enum Taste
{
    NONE, SWEET, SALTY, SOUR, SPICY, BITTER,
}
