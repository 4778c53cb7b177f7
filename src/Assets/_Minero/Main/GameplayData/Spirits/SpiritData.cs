/*
 * A ScriptableObject asset that gathers everything defined for one spirit, grouped into inspector
 * tabs by Odin attributes. SpiritManager reads its general, mood, food and emotional sections.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Spirit/SpiritData", order = 1)]
public class SpiritData : ScriptableObject
{
    [Title("General")]
    public GeneralSpiritData general;

    [TabGroup("Mood and Ecstatic"), Title("Mood Data")]
    public MoodData mood;

    /// <summary>
    /// Added as a game flag the first time this spirit's mood reaches the ecstatic band.
    /// </summary>
    [TabGroup("Mood and Ecstatic"), Title("Mood Ecstatic"), GameFlagQuery]
    public GameFlag flagWhenEcstatic;

    [TabGroup("Mood and Ecstatic"), Title("Mood Panel Data")]
    public SpiritMoodPanelData moodPanelData;

    [TabGroup("Food"), HideLabel]
    public FoodData food;

    [TabGroup("Emotional"), HideLabel]
    public SocialData emotional;

    [TabGroup("Info"), HideLabel]
    public SimpleKnowledge[] likes;

    [TabGroup("Info"), HideLabel]
    public List<ConditionalLocString> conditionalInfo = new List<ConditionalLocString>();
}
