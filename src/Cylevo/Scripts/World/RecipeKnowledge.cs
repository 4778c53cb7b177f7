/*
 * Defines a recipe asset: ingredient slots, ordered output stages and spirit relations. Every
 * ingredient check goes through RecipeInput.CountsTowards: CanCraft tests a complete ingredient
 * set slot by slot, HasEnoughToCraft is a looser test that passes once two items have counted, and
 * CanItemBeUsed tests a single item. The remaining members feed display code and the unlock event,
 * mostly from the first stage's output.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Crafting/Recipe", order = 1)]
public class RecipeKnowledge : Knowledge
{
    public List<RecipeInput> _required;
    public List<RecipeStage> _stages;
    public List<RelatedKnowledges> _relatedKnowledges; 

    public enum SpiritLike
    {
        LOVES = 0,
        LIKES = 10,
        DISLIKES = 20,
        HATES = 30,
    }

    [System.Serializable]
    public struct RelatedKnowledges
    {
        public SimpleKnowledge knowledge;
        public SpiritType _spirit;
        public SpiritLike _relation;
    }

    private static ItemData _emptyItem;
    /// <summary>
    /// Reads the first stage, so at least one stage must exist; GetOutput instead returns null when
    /// there are none.
    /// </summary>
    public Sprite recipeSprite
    {
        get
        {
            return _stages[0].output.sprite;
        }
    }
    /// <summary>
    /// Built lazily once and shared by all recipes: an item whose only additional data is a cooking
    /// property set holding just NOTHING, used to pad short ingredient lists in CanCraft.
    /// </summary>
    private static ItemData EmptyItem
    {
        get
        {
            if (_emptyItem == null)
            {
                _emptyItem = new ItemData();
                CookingProperties cook = new CookingProperties();
                cook.properties = new List<CookingProperty>() { CookingProperty.NOTHING };
                _emptyItem.AdditionalData = new ScriptableObject[] { cook };
            }
            return _emptyItem;
        }
    }
    /// <summary>
    /// Walks the items against a copy of the slots: an item matching exactly one remaining slot
    /// removes it and counts, one matching exactly two counts without removing, others are skipped.
    /// Returns true once the count reaches 2. Example: the first item matches only slot A, removing
    /// A; the second matches only slot B, so the count hits 2.
    /// </summary>
    public bool HasEnoughToCraft(List<ItemData> items)
    {
        List<RecipeInput> requiredLeft = new List<RecipeInput>();
        foreach (RecipeInput recipe in this._required)
        {
            requiredLeft.Add(recipe);
        }
        int count = 0;
        foreach (ItemData item in items)
        {
            int possibleCount = 0;
            RecipeInput match = null;
            foreach (RecipeInput recipeItem in requiredLeft)
            {
                if (recipeItem.CountsTowards(item))
                {
                    possibleCount++;
                    match = recipeItem;
                }
            }
            switch (possibleCount)
            {
                case 0:
                    break;
                case 1:
                    requiredLeft.Remove(match);
                    count++;
                    break;
                case 2:
                    count++;
                    break;
            }
            if (count == 2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds one EmptyItem to the caller's list when it is short, then rejects lists longer than the
    /// slots. Each item must match a remaining slot; a unique match uses up that slot, a double
    /// match leaves both open. Example: two slots and one item become two items, so the padding
    /// item must itself match a slot allowing NOTHING.
    /// </summary>
    public bool CanCraft(List<ItemData> items)
    {
        if (items.Count < _required.Count)
        {
            items.Add(EmptyItem);
        }
        if (items.Count > _required.Count)
        {
            return false;
        }
        List<RecipeInput> requiredLeft = new List<RecipeInput>();
        foreach (RecipeInput recipe in this._required)
        {
            requiredLeft.Add(recipe);
        }
        foreach (ItemData item in items)
        {
            int count = 0;
            RecipeInput match = null;
            foreach (RecipeInput recipeItem in requiredLeft)
            {
                if (recipeItem.CountsTowards(item))
                {
                    count++;
                    match = recipeItem;
                }
            }
            switch (count)
            {
                case 0:
                    return false;
                case 1:
                    requiredLeft.Remove(match);
                    break;
                case 2:
                    break;
            }
        }

        return true;
    }

    public bool CanItemBeUsed(ItemData item)
    {
        foreach (RecipeInput recipeItem in this._required)
        {
            if (recipeItem.CountsTowards(item))
            {
                return true;
            }
        }
        return false;
    }

    public ItemData GetOutput()
    {
        if (_stages.Count <= 0)
        {
            return null;
        }
        else
        {
            return _stages[0].output;
        }
    }
    /// <summary>
    /// Collects the union of properties: specific-item slots give every property of their allowed
    /// ingredients, skipping those without cooking data, and other slots give their allowed list;
    /// the HashSet removes duplicates.
    /// </summary>
    public List<CookingProperty> GetPropertiesUsed()
    {
        HashSet<CookingProperty> propertiesUsed = new HashSet<CookingProperty>();
        foreach (RecipeInput input in this._required)
        {
            if (input.useSpecificItem)
            {
                foreach(ItemData item in input.allowedIngredients)
                {
                    CookingProperties properties = item.GetData<CookingProperties>();
                    if (properties == null)
                    {
                        continue;
                    }
                    foreach (CookingProperty property in properties.properties)
                    {
                        propertiesUsed.Add(property);
                    }
                }
                continue;
            }
            foreach (CookingProperty property in input.allowedProperties)
            {
                propertiesUsed.Add(property);
            }
        }
        return new List<CookingProperty>(propertiesUsed);
    }
    /// <summary>
    /// Undiscovered recipes get placeholders. Otherwise the recipe line joins slot descriptors, so
    /// descriptors A and B give (A) + (B), and likes lists spirit and relation enum names only for
    /// discovered related knowledge.
    /// </summary>
    public void GetDrawableElements(out Sprite icon, out string displayName, out string recipe, out string description, out List<string> likes)
    {
        if (this.Status != KnowledgeStatus.UNDISCOVERED)
        {
            icon = this.recipeSprite;
            displayName = this._stages[0].output.displayName;
            description = GameUtil.CylevoTextParser.Parse(this._stages[0].output.descriptionWithDescriptors);
            recipe = "";
            for(int i = 0; i < this._required.Count; i++)
            {
                recipe += "(" + this._required[i]._descriptor + ")";
                if (i != this._required.Count - 1)
                {
                    recipe += " + ";
                }
            }
            likes = new List<string>();
            for(int i = 0; i < this._relatedKnowledges.Count; i++)
            {
                if (this._relatedKnowledges[i].knowledge.Status != KnowledgeStatus.UNDISCOVERED)
                {
                    likes.Add($"{this._relatedKnowledges[i]._spirit.ToString()} {this._relatedKnowledges[i]._relation.ToString()}");
                }
            }
        }
        else
        {
            icon = null;
            displayName = "???";
            recipe = "";
            description = "";
            likes = new List<string>();
        }
    }

    protected override void FireSpecificGameEvent()
    {
        GameUtil.EventManager.FireEvent(GameEventType.RECIPE_UNLOCKED, new RecipeUnlockedEventParams(this));
    }
}
