/*
 * Holds the text data for a spirit's mood panel: a favourite food, lists of liked and disliked
 * food info that each carry a discovery condition, and perk texts for each mood state, which may
 * include conditional variants.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[System.Serializable]
public class MoodPerkText
{
    public MoodState mood;
    [LocalizedTextArea(50)]
    public List<LocalizedString> perkStrings;

    /// <summary>
    /// Marks whether conditionalPerkTexts should be used for this mood.
    /// </summary>
    public bool hasConditionalPerkTexts;
    public List<ConditionalPerkText> conditionalPerkTexts = new List<ConditionalPerkText>();

    public MoodPerkText(MoodState mood)
    {
        this.mood = mood;
    }
}

[System.Serializable]
public class ConditionalPerkText
{
    public List<EventCondition> conditions;
    [LocalizedTextArea(50)]
    public List<LocalizedString> perkStrings;
}

[System.Serializable]
public class ConditionalFoodInfo
{
    public EventCondition discoveredCondition;
    public LocalizedString foodInfo;
}

[System.Serializable]
public class ConditionalFavoriteFoodInfo
{
    public EventCondition discoveredCondition;
    public ItemData favoriteFood;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Spirit/SpiritMoodPanelData", order = 1)]
public class SpiritMoodPanelData : ScriptableObject
{
    

    public ConditionalFavoriteFoodInfo favouriteFood;
    public List<ConditionalFoodInfo> likes = new List<ConditionalFoodInfo>();
    public List<ConditionalFoodInfo> dislikes = new List<ConditionalFoodInfo>();

    /// <summary>
    /// New assets start with one empty perk entry for each of the five mood states, from very sad
    /// to ecstatic.
    /// </summary>
    public List<MoodPerkText> moodPerkTexts = new List<MoodPerkText>
    {
        new MoodPerkText(MoodState.MOOD_VERY_SAD),
        new MoodPerkText(MoodState.MOOD_SAD),
        new MoodPerkText(MoodState.MOOD_CONTENT),
        new MoodPerkText(MoodState.MOOD_HAPPY),
        new MoodPerkText(MoodState.MOOD_ECSTATIC)
    };
}
