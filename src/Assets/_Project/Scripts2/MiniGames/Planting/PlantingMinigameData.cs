/*
 * Describes one plantable crop: its growth timing and sprites, and the fruit data that
 * FruitGrower.Initialize reads through the growing seed. It also holds the ItemCreator whose items
 * harvests hand out, and the growth modifiers.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Minigame/PlantingData", order = 1)]
public class PlantingMinigameData : ScriptableObject
{
    public Type type;

    [Header("Growing")]
    public ItemData growsInto;
    public float growTime;
    public TimeMode timeMode;
    public Sprite plantCardSprite;
    public List<Sprite> progressSprites;
    public List<Sprite> backgroundProgressSprites;
    public List<Sprite> foregroundProgressSprites;
    public List<Material> particleMaterials;

    public FruitPlantingMinigameData fruitData;

    [Header("Rewards")]
    public ItemCreator yield;

    /// <summary>
    /// Both checks return true on a mismatch, meaning a background or foreground list whose count
    /// differs from progressSprites.
    /// </summary>
    bool BackgroundSpritesCount()
    {
        return backgroundProgressSprites.Count != progressSprites.Count;
    }

    bool ForegroundSpritesCount()
    {
        return foregroundProgressSprites.Count != progressSprites.Count;
    }

    public float realtimeToPick = 1;

    public List<PlantGrowthMultiplier> growthModifiers = new List<PlantGrowthMultiplier>();

    public enum Type
    {
        Garden = 0,
        Field = 1,
        Orchard = 2,
    }
}
