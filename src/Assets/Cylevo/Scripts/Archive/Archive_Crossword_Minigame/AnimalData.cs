/*
 * Inspector-editable asset holding an animal's hunger tuning: starting hunger (0 to 100), hourly
 * change, food-acceptance and starving thresholds, and a fill multiplier.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Minigame/AnimalData", order = 1)]
public class AnimalData : ScriptableObject
{
    [Range(0, 100)]
    public float _defaultHunger = 50;
    public float _hungerChangePerHour = 2;
    public float _acceptFoodThreshold = 20;
    [FormerlySerializedAs("_hungryThreshold")] public float _starvingThreshold = 100;
    public float _fillValueMultiplier = 10;
}
