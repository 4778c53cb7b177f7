/*
 * Defines how a spirit reacts to food it receives and how hungry it is. GetItemReaction walks the
 * reaction list in order. It returns the first entry whose condition holds and whose property test
 * or meal list matches the item, and repeat-eating rules evaluated against the spirit state can
 * add extra properties to that test. GetHungerState turns the last meal's fill value and eat time
 * into a hunger state, optionally clamped by a conditional cap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class FoodReactionDefine {
    [StringConversationQuery]
    public string conversation = "Give Food Accept";

    public ItemProperty foodType;

    [Tooltip("If false, bonus will be given only if item received DOESN'T HAVE property foodType. If true, bonus is given if item received HAS property foodType.")]
    public bool checkProperty = true;
    public ItemData[] meals;
    public EventCondition condition;
    public MoodChange bonusMoodChange;
    public bool refuseFood;

    public Conversation manualConversation;
}

[System.Serializable]
public class DynamicFoodProperty
{
    public ItemProperty dynamicProperty;
    public int repeatCount = 1;
    public int repeatRangeCheck = 10;
}

[System.Serializable]
public class ConditionalFoodStateCap
{
    public List<EventCondition> conditions = new List<EventCondition>();
    [Tooltip("Hunger state will never go below this state when condition is true")]
    public HungerState minHungerState = HungerState.HUNGER_STARVING;

    public bool EvaluateConditions()
    {
        bool result = false;
        // The loop stops at the first true condition, so this is an OR over the list; an empty
        // list gives false and leaves the cap unused.
        for(int i = 0; i < conditions.Count && !result; ++i)
        {
            result = conditions[i].Evaluate();
        }
        return result;
    }
}

/// <summary>
/// Transient data storing Hunger data
/// </summary>
[System.Serializable]
public class FoodData
{
    [Tooltip("A higher value will make Spirits consume food fill value")]
    public float _hungerChangePerHour = 1f;
    [SerializeField, Tooltip("Hours after having consumed all the last food item fill value")]
    private float _timeToHungry = 6f;
    [SerializeField, Tooltip("Hours after having consumed all the last food item fill value")]
    private float _timeToStarving = 24f;

    [SerializeField]
    private ConditionalFoodStateCap _conditionalFoodStateCap = new ConditionalFoodStateCap();

    [StringConversationQuery]
    public string _defaultAcceptConversation = "Give Food Accept";
    [StringConversationQuery]
    public string _defaultRefuseConversation = "Give Food Refuse";
    public List<FoodReactionDefine> _reactions = new List<FoodReactionDefine>();

    public List<DynamicFoodProperty> _dynamicFoodProperties = new List<DynamicFoodProperty>();

    public FoodReactionDefine GetItemReaction(ItemData item, SpiritState state)
    {
        // get a list of all dynamic properties
        HashSet<ItemProperty> dynamicProperties = GetItemDynamicProperties(item, state);


        // The first matching reaction wins, and null means no entry matched.
        for (var i = 0; i < _reactions.Count; ++i)
        {
            if(_reactions[i].condition.Evaluate())
            {
                // A reaction with a food type only tests properties and ignores its meals array;
                // with NONE it matches only an item listed in meals.
                if (_reactions[i].foodType !=  ItemProperty.NONE)
                {
                    bool hasItemProperty = item.properties.Contains(_reactions[i].foodType) || dynamicProperties.Contains(_reactions[i].foodType); 
                    // The reaction is selected when hasItemProperty equals checkProperty.
                    if ((hasItemProperty && _reactions[i].checkProperty) || (!hasItemProperty && !_reactions[i].checkProperty))
                    {
                        return _reactions[i];
                    }
                }
                else
                {
                    for (var j = 0; j < _reactions[i].meals.Length; ++j)
                    {
                        if (_reactions[i].meals[j] == item)
                        {
                            return _reactions[i];
                        }
                    }
                }
            }
        }
        return null;
    }

    HashSet<ItemProperty> GetItemDynamicProperties(ItemData item, SpiritState state)
    {
        HashSet<ItemProperty> itemDynamicProperty = new HashSet<ItemProperty>();
        // Each rule whose repeat test passes adds its property, and the set keeps a property once
        // even if several rules add it.
        foreach (var dynamicProperty in _dynamicFoodProperties)
        {
            // if item has been repeated
            if(state.IsFoodRepeated(item, dynamicProperty.repeatCount, dynamicProperty.repeatRangeCheck))
            {
                itemDynamicProperty.Add(dynamicProperty.dynamicProperty);
            }
        }
        return itemDynamicProperty;
    }

    /// <summary>
    /// Returns the hunger state/level from last food eaten and how much time passed since it's consumption
    /// </summary>
    /// <returns>Hunger State</returns>
    public HungerState GetHungerState(ItemData lastFoodEaten, float lastEatTime)
    {
        var currentRealTime = GameUtil.DayScheduleManager._currentTime;

        // Get the real time when it's due to be eaten/starve
        var remainingFillValue = lastEatTime;
        // With no last food, the due time is the eat time itself, so elapsed is simply the time
        // since that moment.
        if (lastFoodEaten != null)
        {
            // Fill value divided by the hourly change gives how long the meal lasts: fill 12 at 2
            // per hour eaten at time 8 is due at 14, so at time 17 elapsed is 3.
            remainingFillValue += lastFoodEaten.GetData<FoodItemProperties>().fillValue / _hungerChangePerHour;
        }
        // A negative elapsed value means the meal still lasts. From zero up to _timeToHungry the
        // state is accept-food, then hungry until _timeToStarving, then starving.
        var elapsed = currentRealTime - remainingFillValue;

        if (_conditionalFoodStateCap.EvaluateConditions())
        {
            HungerState currentCondion = _conditionalFoodStateCap.minHungerState;
            if (elapsed < 0)
            {
                // Each branch returns the lower, by enum value, of the cap state and the state
                // computed for this elapsed time.
                return (currentCondion < HungerState.HUNGER_FULL) ? currentCondion : HungerState.HUNGER_FULL;
            }
            else if (elapsed < _timeToHungry)
            {
                return (currentCondion < HungerState.HUNGER_ACCEPT_FOOD) ? currentCondion : HungerState.HUNGER_ACCEPT_FOOD;
            }
            else if (elapsed < _timeToStarving)
            {
                return (currentCondion < HungerState.HUNGER_HUNGRY) ? currentCondion : HungerState.HUNGER_HUNGRY;
            }
            else
            {
                return (currentCondion < HungerState.HUNGER_STARVING) ? currentCondion : HungerState.HUNGER_STARVING;
            }
        }
        else
        {
            if (elapsed < 0)
            {
                return HungerState.HUNGER_FULL;
            }
            else if (elapsed < _timeToHungry)
            {
                return HungerState.HUNGER_ACCEPT_FOOD;
            }
            else if (elapsed < _timeToStarving)
            {
                return HungerState.HUNGER_HUNGRY;
            }
            else
            {
                return HungerState.HUNGER_STARVING;
            }
        }

    }
}
