/*
 * Holds one planted seed's growth state: progress from 0 to 1, the game time at which the soil
 * counts as dry, the last tick time, a finished flag and the seed's item name. The item and its
 * planting data are not marked for serialization. The fromItem getter resolves them lazily from
 * the stored name. TickUntil turns elapsed game time into progress, at full rate before the dry
 * time and scaled by GameConst.PLANT_DRY_GROWTH_MULTIPLIER after it. Runtime modifiers and the
 * seed's own growth modifiers also scale that rate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlantingSaveData
{
    [SerializeField] private float _progress;
    [SerializeField] private float _nextDryTime;
    [SerializeField] private string _seed;
    [SerializeField] private float _lastTickTime;
    [SerializeField] private bool _finishedGrowing;

    /// <summary>
    /// Runtime multipliers added by other code. Every method that touches the list recreates it
    /// when it is null.
    /// </summary>
    private List<PlantingGrowthModifier> _plantGrowthModifiers = new List<PlantingGrowthModifier>();

    private ItemData _fromItem;
    private PlantingMinigameData _plantingData;

    public void AddGrowthModifier(PlantingGrowthModifier modifier)
    {
        if (_plantGrowthModifiers == null)
        {
            _plantGrowthModifiers = new List<PlantingGrowthModifier>();
        }

        _plantGrowthModifiers.Add(modifier);
    }
    
    public void RemoveGrowthModifier(PlantingGrowthModifier modifier)
    {
        if (_plantGrowthModifiers == null)
        {
            _plantGrowthModifiers = new List<PlantingGrowthModifier>();
        }

        if (_plantGrowthModifiers.Contains(modifier))
        {
            _plantGrowthModifiers.Remove(modifier);
        }
    }
    
    public bool HasGrowthModifier(PlantingGrowthModifier modifier)
    {
        if (_plantGrowthModifiers == null)
        {
            _plantGrowthModifiers = new List<PlantingGrowthModifier>();
        }

        return _plantGrowthModifiers.Contains(modifier);
    }

    /// <summary>
    /// Resets progress and sets the tick clock to now, so the first TickUntil counts only time
    /// after planting.
    /// </summary>
    public void PlantNewSeed(ItemData aFromItem)
    {
        fromItem = aFromItem;
        _progress = 0;
        _lastTickTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
    }

    public float progress { get { return _progress; } }
    public PlantingMinigameData plantingData { get { return _plantingData; } }

    public bool finishedGrowing { get { return _finishedGrowing; } set { _finishedGrowing = value; } }

    /// <summary>
    /// Dryness is 0 when the full drying window lies ahead and 1 once _nextDryTime has passed.
    /// Example: with a window of 100 and _nextDryTime 25 ahead, dryness is 1 - 0.25 = 0.75.
    /// </summary>
    public float GetDryness(float multiplier)
    {
        return 1f - Mathf.Clamp01(
            (_nextDryTime - GameUtil.GetCurrentTime(TimeMode.GAME_TIME)) / (GameConst.PLANT_DRY_TIME * multiplier));
    }

    /// <summary>
    /// The inverse of GetDryness. It places _nextDryTime so that GetDryness returns the given value
    /// now, and a dryness of 0 gives a full window.
    /// </summary>
    public void SetDryness(float dryness, float multiplier)
    {
        _nextDryTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) + (GameConst.PLANT_DRY_TIME * multiplier) * (1f - Mathf.Clamp01(dryness));
    }

    public ItemData fromItem
    {
        get
        {
            // After loading, only _seed holds the item. The first read looks the item up by name
            // and, through the setter, fills _plantingData as well.
            if(_fromItem == null && !string.IsNullOrEmpty(_seed))
                fromItem = GameUtil.DataManager.GetItemData(_seed);
            return _fromItem;
        }
        set
        {
            _fromItem = value;
            _plantingData = _fromItem != null ? _fromItem.GetData<PlantingMinigameData>() : null;
            // Keeps the saved name, the item and its planting data in step on every assignment,
            // and null clears all three.
            _seed = _fromItem != null ? fromItem.name : "";
        }
    }

    /// <summary>
    /// Splits the elapsed time at _nextDryTime. Example: last tick 10, dry time 15, now 20 and
    /// growTime 100 with multiplier 1 give 5 * 0.01 at full rate plus 5 * 0.01 *
    /// PLANT_DRY_GROWTH_MULTIPLIER.
    /// </summary>
    public void TickUntil(float time, GameObject plant)
    {
        float cycleDenominator = (1f / plantingData.growTime) * GetGrowthMultiplier(plant);
        _progress += Mathf.Max(0, Mathf.Min(time, _nextDryTime) - _lastTickTime) * cycleDenominator;
        _progress += Mathf.Max(0, time - Mathf.Max(_lastTickTime, _nextDryTime)) * cycleDenominator * GameConst.PLANT_DRY_GROWTH_MULTIPLIER;
        _lastTickTime = time;
    }

    private float GetGrowthMultiplier(GameObject plant)
    {
        float multiplier = 1f;
        // Outside play mode the multiplier stays at 1, so no modifier is evaluated.
        if (Application.isPlaying)
        {
            if (_plantGrowthModifiers == null)
            {
                _plantGrowthModifiers = new List<PlantingGrowthModifier>();
            }

            // All factors multiply together. For example, runtime modifiers of 2 and 0.5 cancel to
            // 1 before the seed's own modifiers are evaluated for this plant object.
            foreach (var modifier in _plantGrowthModifiers)
            {
                multiplier *= modifier.multiplier;
            }

            foreach (var plantGrowthMultiplier in plantingData.growthModifiers)
            {
                multiplier *= plantGrowthMultiplier.Evaluate(plant);
            }
        }
        return multiplier;
    }
}
