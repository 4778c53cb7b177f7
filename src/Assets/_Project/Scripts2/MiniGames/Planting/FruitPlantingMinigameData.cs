using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Minigame/FruitPlantingData", order = 1)]
public class FruitPlantingMinigameData : ScriptableObject
{
    [Header("Growing")]
    public ItemData fruit;
    /// <summary>
    /// Compared against elapsed DayScheduleManager._currentTime.
    /// </summary>
    public float growTime;
    public TimeMode timeMode;
    /// <summary>
    /// With at most two sprites, fruit appears only once grown. Otherwise the last sprite is the
    /// grown fruit and index 0 never shows.
    /// </summary>
    public List<Sprite> progressSprites;
    public int fruitQuantity;
    public Vector2 spawnAreaCenter;
    public float spawnAreaRadius;

    public List<PlantGrowthMultiplier> growthModifiers = new List<PlantGrowthMultiplier>();
    [Header("Fruit variations")]

    /// <summary>
    /// Pre-computed local positions of the fruits, used when not spawning at random positions.
    /// </summary>
    public List<Vector2> allfruitPositions = new List<Vector2>();

    /// <summary>
    /// List of colors that we can get randomly to set to the fruit to get variant.
    /// </summary>
    public List<Color> _colorVariations = new List<Color>();
    /// <summary>
    /// Degree range for each fruit's random Z rotation.
    /// </summary>
    public float minZRotation = -20;
    public float maxZRotation = 20;

    [Tooltip("Will spawn x number of fruit in a circle defined by spawn area")]
    public bool spawnRandomPositions = true;
}
