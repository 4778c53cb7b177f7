/*
 * Produces honey into an output inventory every set number of game hours while enough cereal crops
 * with the required properties are growing with enough progress. It also switches scene objects to
 * show whether production is active. Production starts only once the beehive game flag is held,
 * either at enable or later through FlagChanged. Starting subscribes to hourly ticks and runs a
 * coroutine that waits for each crop to load before listening to harvest and growth events. While
 * enabled, it hides chosen cereal-field objects and blocks the beehive planting spot, then
 * restores both on disable. The countdown to the next yield is the only saved state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeehiveManager : SerializableObject, IFlagListener
{
    [Tooltip("Min number of crops that need to be currently growing for honey to be produced")] public int _minNumberCropsPlanted=2;

    [Tooltip("Min growth progress of each crop for honey to be produced")] public float _minCropProgress = 0.5f;

    public ItemCreator _honey;

    public Inventory _outputInventory;

    public float _timeToYield = 24f;

    public PlantingMinigameGrower _beehivePlantingLocation;

    public List<ItemProperty> _growingCropRequiredProperties = new List<ItemProperty>();

    public List<PlantingMinigameGrower> _cerealPlants = new List<PlantingMinigameGrower>();
    public List<GameObject> _currentCerealFieldItemsToDisable = new List<GameObject>();
    public List<GameObject> _enableWhenProducingHoney = new List<GameObject>();
    public List<GameObject> _disableWhenProducingHoney = new List<GameObject>();
    private GameFlag _beehiveFlag = GameFlag.STATION_BEEHIVE_DECORATION1_UPGRADE;
    /// <summary>
    /// Records which field items were active at enable, so OnDisable reactivates only those.
    /// </summary>
    private List<GameObject> _currentCerealFieldItemsEnabledAtStart = new List<GameObject>();

    /// <summary>
    /// Hours left until the next yield. OnHourChanged counts it down, Serialize and Deserialize
    /// save and restore it, and NewSerializable sets it to _timeToYield.
    /// </summary>
    private float _nextYieldWaitTime;

    void OnEnable()
    {
        // Cleared so a repeated enable doesn't keep items from an earlier cycle.
        this._currentCerealFieldItemsEnabledAtStart.Clear();
        foreach (var item in this._currentCerealFieldItemsToDisable)
        {
            if (item.activeSelf)
                this._currentCerealFieldItemsEnabledAtStart.Add(item);
            
            item.SetActive(false);
        }

        this._beehivePlantingLocation.IsDisabledByBeehive = true;

        GameFlagManager.GetInstance().AddFlagListener(this);

        // If the flag is already held, production starts now; otherwise FlagChanged starts it when
        // the flag is gained.
        if (GameFlagManager.GetInstance().HasFlag(this._beehiveFlag))
        {
            this.StartBeehive();
        }
    }

    void StartBeehive()
    {
        StartCoroutine(this.WaitForCropsLoaded());
        GameUtil.DayScheduleManager.OnHourElapsed += this.OnHourChanged;
    }

    IEnumerator WaitForCropsLoaded()
    {
        foreach (var crop in this._cerealPlants)
        {
            // Crops are awaited one at a time, so each crop's events are hooked only after that
            // crop reports loaded.
            yield return new WaitUntil(() => crop.isLoaded);
            
            crop._pullPlantResponse.GetComponent<BaseHarvestInteractionResponse>().PlantHarvested += this.UpdateGameObjects;
            crop.GrowthFinished += this.UpdateGameObjects;
        }
        yield return new WaitUntil(() => this._beehivePlantingLocation.isLoaded);
        
        // Hides again any remembered item that is active by the time loading has finished.
        foreach (var item in this._currentCerealFieldItemsEnabledAtStart)
        {
            if (item.activeSelf)
                item.SetActive(false);
        }

        if (CanProduceHoney())
        {
            this.ToggleWhileProductingHoneyGameObjects(true);
        }
        else
        {
            this.ToggleWhileProductingHoneyGameObjects(false);
        }
        yield return null;
    }

    
    private void UpdateGameObjects()
    {
        if (CanProduceHoney())
        {
            this.ToggleWhileProductingHoneyGameObjects(true);
        }
        else
        {
            this.ToggleWhileProductingHoneyGameObjects(false);
        }
    }

    private void OnHourChanged(int time)
    {
        bool produceHoney = this.CanProduceHoney();
        
        if (produceHoney)
        {
            // Counts down only in hours when production conditions hold, so idle hours pause the
            // countdown. With _timeToYield 24, the 24th qualifying hour brings it to 0, adds the
            // honey and resets it to 24.
            this._nextYieldWaitTime--;
            
            if (this._nextYieldWaitTime == 0)
            {
                // Adds one of each item the honey creator returns.
                foreach (var i in this._honey.GetItemDatas())
                {
                    this._outputInventory.AddItem(i, 1, false);
                }
                this._nextYieldWaitTime = this._timeToYield;
            }
            
            this.ToggleWhileProductingHoneyGameObjects(true);
        }
        else
        {
            this.ToggleWhileProductingHoneyGameObjects(false);
        }
    }

    private void ToggleWhileProductingHoneyGameObjects(bool isProducingHoney)
    {
        foreach (var gameobject in this._enableWhenProducingHoney)
        {
            gameobject.SetActive(isProducingHoney);
        }
        foreach (var gameobject in this._disableWhenProducingHoney)
        {
            gameobject.SetActive(!isProducingHoney);
        }
    }

    private bool CanProduceHoney()
    {
        // Counts crops that have a seed with planting data whose grown item has every required
        // property; an empty property list lets any such crop count. Of those, it also counts
        // crops at or above _minCropProgress. Both counts must reach _minNumberCropsPlanted.
        // Example with a minimum of 2: three suitable crops at 0.6, 0.3 and 0.7 give 3 and 2, so
        // the result is true.
        int numOfSuitablePlants = 0;
        int numOfSuitablePlantsWithEnoughProgress = 0;
        
        foreach (var plant in this._cerealPlants)
        {
            if (plant.growingSeed != null && plant.growingSeed.plantingData != null)
            {
                bool plantHasRequiredProperties = true;
                foreach (var property in this._growingCropRequiredProperties)
                {
                    if (!plant.growingSeed.plantingData.growsInto.properties.Contains(property))
                    {
                        plantHasRequiredProperties = false;
                        break;
                    }
                }

                if (plantHasRequiredProperties)
                {
                    numOfSuitablePlants++;
                    if (plant.growingSeed.progress >= this._minCropProgress)
                    {
                        numOfSuitablePlantsWithEnoughProgress++;
                    }
                }
            }
        }

        if (numOfSuitablePlants >= this._minNumberCropsPlanted && numOfSuitablePlantsWithEnoughProgress >= this._minNumberCropsPlanted)
            return true;

        return false;
    }

    void OnDisable()
    {
        // Unhooks only when the flag is held, which matches the hooks added by StartBeehive.
        if (GameFlagManager.GetInstance().HasFlag(this._beehiveFlag))
        {
            GameUtil.DayScheduleManager.OnHourElapsed -= this.OnHourChanged;
            foreach (var crop in this._cerealPlants)
            {
                crop._pullPlantResponse.GetComponent<BaseHarvestInteractionResponse>().PlantHarvested -= this.UpdateGameObjects;
                crop.GrowthFinished -= this.UpdateGameObjects;
            }
        }
        
        foreach (var item in this._currentCerealFieldItemsEnabledAtStart)
        {
            item.SetActive(true);
        }

        this._beehivePlantingLocation.IsDisabledByBeehive = false;

        // Leaves the production visuals in their not-producing state.
        this.ToggleWhileProductingHoneyGameObjects(false);
        
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(this._nextYieldWaitTime);
    }

    public override void Deserialize(byte[] data)
    {
        this._nextYieldWaitTime = DataSerializer.Deserialize<float>(data);
    }

    public override void NewSerializable()
    {
        // A new save starts with the full wait before the first yield.
        this._nextYieldWaitTime = this._timeToYield;
    }

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // Only gaining the beehive flag matters here; losing it is ignored.
        if (flag == this._beehiveFlag && hasFlag == true)
        {
            this.StartBeehive();
        }
    }

    public bool IsTemporary()
    {
        return false;
    }
}
