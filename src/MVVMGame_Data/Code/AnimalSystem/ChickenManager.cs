/*
 * Runs the chicken coop. It keeps a ChickenData record of incubator occupancy, each chicken's
 * saved parameters and when eggs were last laid, and it spawns chicken prefabs under
 * _chickensHolder. New chickens come from SpawnChicken; on load, Deserialize restores the record
 * and a coroutine respawns every saved chicken once the level transition ends. Every hour
 * LayEggsAndFeed lets adult chickens lay eggs into _layedEggContainer, paid for with seeds from
 * the feeding box. Serialize first rebuilds the record from the live chicken objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;


public class ChickenManager : SerializableObject
{
    /// <summary>
    /// Replaced as a whole by Deserialize and NewSerializable; SaveChickenStates rebuilds its
    /// chicken list.
    /// </summary>
    private ChickenData chickenData = new ChickenData();

    public GameObject _chickenPrefabTemplate;

    public int _maxNbChickens = 5;
    public float _seedQuantityForOneEgg = 1.5f;
    public float _upgradedSeedQuantityForOneEgg = 0.5f;
    public Transform _chickensHolder;
    public ChickenFeedingBox _feedingBox;
    public GameObject _getEggInteraction;
    public Container _layedEggContainer;
    public ItemData _egg;
    public BalanceDataProperty _chickenLayEggTime;
    public int _timeOfDayToLay = 4;
    public Transform _loadPosition;

    public GameObject _eggIncubatorInteraction;
    public GameObject _chickenCoopFullInteraction;

    /// <summary>
    /// Set by UpgradeChickenCoop; switches the seed cost per egg from _seedQuantityForOneEgg to
    /// _upgradedSeedQuantityForOneEgg.
    /// </summary>
    private bool _isUpgraded = false;
    /// <summary>
    /// True once the saved chickens have been spawned, or at once for a new save.
    /// </summary>
    private bool _chickensLoaded = false;

    public ActionDelegate<Action<AnimalStateManager>> ChickenAddedToCoop = new ActionDelegate<Action<AnimalStateManager>>();

    public UnityEvent OnEggIncubating;
    public UnityEvent OnIncubatorAvailable;

    public bool ChickensLoaded => _chickensLoaded;

    public ChickenData GetChickenData => chickenData;


    private void OnEnable()
    {
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourChange;
    }



    private void OnDisable()
    {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourChange;
    }




    public void SetIncubatorOccupied(bool occupied)
    {
        chickenData.incubatorOccupied = occupied;

        ToggleIncubator();
    }     

    public void UpgradeChickenCoop()
    {
        _isUpgraded = true;
    }

    public void RemoveChickenCoopUpgrade()
    {
        _isUpgraded = false;
    }

    public void ToggleIncubator()
    {
        // A full coop shows only the full interaction. Otherwise a free incubator shows only the
        // incubator interaction, and an occupied one hides both. The events then report occupancy
        // whatever the coop size.
        if (chickenData.chickensInCoop.Count >= _maxNbChickens)
        {
            _eggIncubatorInteraction.SetActive(false);
            _chickenCoopFullInteraction.SetActive(true);
        }
        else if (!chickenData.incubatorOccupied)
        {
            _eggIncubatorInteraction.SetActive(true);
            _chickenCoopFullInteraction.SetActive(false);
        }
        else
        {
            _eggIncubatorInteraction.SetActive(false);
            _chickenCoopFullInteraction.SetActive(false);
        }

        if (chickenData.incubatorOccupied)
            OnEggIncubating.Invoke();
        else
            OnIncubatorAvailable.Invoke();
    }

    public void SpawnChicken()
    {
        // Does nothing once the recorded count reaches _maxNbChickens.
        if (chickenData.chickensInCoop.Count < _maxNbChickens)
        {
            GameObject go = Instantiate(_chickenPrefabTemplate, _loadPosition.position, Quaternion.identity, _chickensHolder);
            RenderingLayerMaskUpdater.SetupFor(go, true);

            // Set chickens params
            AnimalStateManager manager = go.GetComponent<AnimalStateManager>();
            manager._chickToChickenTimeCooldownEnabler.StartCooldown();
            manager._chickToChickenTimeCooldownEnabler.gameObject.SetActive(true);

            // Sorting order equals the count before this chicken is added, so the first chicken
            // gets 0 and the second gets 1.
            go.GetComponent<SortingGroup>().sortingOrder = chickenData.chickensInCoop.Count;

            AnimalParams chicken = new AnimalParams(manager._animalID, manager._state.hunger, manager._state.GetStatusFlags(), manager._chickToChickenTimeCooldownEnabler.CooldownSave, go.GetComponent<SerializationID>().GetSubID());

            // Recording the chicken here keeps the count, and so the max check, current before the
            // next save.
            chickenData.chickensInCoop.Add(chicken);

            ActionDelegateOverride.Invoke(ChickenAddedToCoop, manager);

            go.SetActive(true);

            // Loading runs after activation and after listeners have received the manager.
            manager.CheckDependenciesThenLoad();
        }
    }



    public void SaveChickenStates()
    {
        // With no spawned chickens, the existing record is kept rather than cleared.
        if (_chickensHolder.childCount != 0)
        {
            chickenData.chickensInCoop.Clear();
            foreach (Transform chicken in _chickensHolder)
            {
                AnimalStateManager manager = chicken.GetComponent<AnimalStateManager>();
                StoppableTimeCooldownEnabler chickCooldownEnabler = null;

                AnimalParams animalParam;

                // For an adult chicken when no egg time is recorded yet, the egg clock starts now
                // and an empty cooldown is saved in place of the growth cooldown. This sets
                // timeLastLayedEgg, so later adults in the same pass take the other branch
                // whenever the current time is non-zero.
                if (manager._state.HasStatusFlag(StatusFlag.ADULT_CHICKEN) && chickenData.timeLastLayedEgg == 0)
                {
                    chickenData.timeLastLayedEgg = GameUtil.DayScheduleManager._currentTime;

                    chickCooldownEnabler = new StoppableTimeCooldownEnabler();
                    chickCooldownEnabler.CooldownSave = new SaveCooldown();

                    animalParam = new AnimalParams(manager._animalID, manager._state.hunger, manager._state.GetStatusFlags(), chickCooldownEnabler.CooldownSave, chicken.GetComponent<SerializationID>().GetSubID());
                }
                else
                {
                    chickCooldownEnabler = manager._chickToChickenTimeCooldownEnabler;

                    animalParam = new AnimalParams(manager._animalID, manager._state.hunger, manager._state.GetStatusFlags(), chickCooldownEnabler.CooldownSave, chicken.GetComponent<SerializationID>().GetSubID());
                }

                chickenData.chickensInCoop.Add(animalParam);
            }
        }
    }



    public IEnumerator LoadChickens()
    {
        // Waits until the level transition has finished before spawning.
        while (LevelTransitioner.GetInstance().isLoading)
        {
            yield return null;
        }

        SpawnAllSavedChickens();
    }


    private void SpawnAllSavedChickens()
    {
        // DestroyImmediate removes the child at once, so childCount drops and the loop ends; a
        // deferred Destroy would leave the child in place.
        while(_chickensHolder.childCount > 0)
        {
            DestroyImmediate(_chickensHolder.GetChild(0).gameObject);
        }

        int chickenIndex = 0;

        foreach (AnimalParams chickenParams in chickenData.chickensInCoop)
        {
            GameObject go = Instantiate(_chickenPrefabTemplate, _chickensHolder.transform.position, Quaternion.identity, _chickensHolder);

            // The saved sub-id is restored before the manager loads.
            go.GetComponent<SerializationID>().SetSubID(chickenParams.serializationId);

            RenderingLayerMaskUpdater.SetupFor(go, true);

            go.GetComponent<SortingGroup>().sortingOrder = chickenIndex++;

            AnimalStateManager manager = go.GetComponent<AnimalStateManager>();

            // The saved hunger, flags and cooldown from the record are applied after this call, so
            // they are the values the chicken ends up with.
            manager.CheckDependenciesThenLoad();
            manager.SetAnimalStateValues(manager._animalID, AnimalType.CHICKEN, chickenParams.hunger, chickenParams.statusFlags, chickenParams.cooldownSave);

            manager._chickToChickenTimeCooldownEnabler.gameObject.SetActive(true);

            go.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
        }

        _chickensLoaded = true;
    }


    private void OnHourChange(int hour)
    {
        LayEggsAndFeed();
    }

    public void LayEggsAndFeed()
    {
        float timeAfterLastLayedEgg = GameUtil.DayScheduleManager._currentTime - chickenData.timeLastLayedEgg;

        // Eggs come only at or after _timeOfDayToLay in the looping day. They also need
        // _chickenLayEggTime to have passed since the last laying, or no laying recorded yet.
        if (GameUtil.DayScheduleManager.loopingTime >= _timeOfDayToLay)
        {
            if (timeAfterLastLayedEgg >= (float)_chickenLayEggTime || chickenData.timeLastLayedEgg == 0)
            {
                List<AnimalStateManager> chickenInCoop = new List<AnimalStateManager>();

                foreach (Transform chicken in _chickensHolder)
                {
                    AnimalStateManager manager = chicken.GetComponent<AnimalStateManager>();

                    // Only adult chickens lay; chicks are skipped.
                    if (manager && manager._state.HasStatusFlag(StatusFlag.ADULT_CHICKEN))
                    {
                        chickenInCoop.Add(manager);
                    }
                }
                if (chickenInCoop.Count > 0)
                {
                    List<ItemStack> itemStacks = _feedingBox._container.GetItems();

                    int countFoodItem = 0;
                    foreach (ItemStack itemStack in itemStacks)
                    {
                        countFoodItem += itemStack.Quantity;
                    }

                    // Eggs per chicken are the elapsed time over 24, rounded; for example, 50
                    // gives 2.08, so 2 eggs.
                    int countEgg = Mathf.RoundToInt(timeAfterLastLayedEgg / 24);

                    float countFoodItemClone = countFoodItem;

                    float countFoodCost = 0;

                    // Seeds needed per laying chicken; for example, 2 eggs cost 3 seeds normally
                    // or 1 when upgraded.
                    float foodNeededCount = _isUpgraded ? _upgradedSeedQuantityForOneEgg * countEgg : _seedQuantityForOneEgg * countEgg;

                    for (int i = 0; i < chickenInCoop.Count; i++)
                    {
                        float value = UnityEngine.Random.value;
                        // The odds use the recorded chicken count, chicks included: with more than
                        // two, each adult lays with probability 0.8, otherwise always.
                        float prob = chickenData.chickensInCoop.Count > 2 ? 0.8f : 1;

                        if (value <= prob)
                        {
                            countFoodItemClone -= foodNeededCount;

                            // The first chicken the remaining seeds cannot cover stops the loop,
                            // so later chickens lay nothing. For example, with 3 adults, 7 seeds
                            // and a cost of 3, two lay and the third would leave -2, which stops
                            // it.
                            if (countFoodItemClone < 0)
                            {
                                break;
                            }

                            _layedEggContainer.AddItem(_egg, countEgg);

                            countFoodCost += foodNeededCount;
                        }
                    }

                    // The clock resets even when no egg was laid.
                    chickenData.timeLastLayedEgg = GameUtil.DayScheduleManager._currentTime;

                    if (countFoodCost > 0)
                    {
                        _getEggInteraction.SetActive(true);
                        if (countFoodCost <= countFoodItem)
                        {
                            int foodCostToCheck = 0;
                            for (int i = 0; i < itemStacks.Count; i++)
                            {
                                ItemStack itemStack = itemStacks[i];
                                // Removes one unit at a time until the cost is met. Counting with
                                // an integer against a float cost rounds up, so a cost of 1.5
                                // removes 2 seeds.
                                for (int j = 0; j < itemStack.Quantity; j++)
                                {
                                    if (foodCostToCheck < countFoodCost)
                                    {
                                        _feedingBox._container.RemoveItem(itemStack.Item, 1);

                                        foodCostToCheck++;
                                    }
                                    else
                                        break;

                                }
                            }
                        }
                        else
                        {
                            _feedingBox._container.Clear();
                        }

                    }
                }
            }
        }
    }



    public override byte[] Serialize()
    {
        // Rebuilds the record from the live chickens so the saved list matches the scene.
        SaveChickenStates();
        return DataSerializer.Serialize(chickenData);
    }

    public override void Deserialize(byte[] data)
    {
        chickenData = DataSerializer.Deserialize<ChickenData>(data);

        // A null result falls back to an empty record.
        if (chickenData == null)
            chickenData = new ChickenData();

        StartCoroutine(LoadChickens());
        
        ToggleIncubator();

        // Eggs still in the container keep the collect interaction visible.
        if(_layedEggContainer.GetStackCount() > 0)
        {
            _getEggInteraction.SetActive(true);
        }

        // Runs an egg pass at once instead of waiting for the next hour.
        LayEggsAndFeed();
    }

    public override void NewSerializable()
    {
        chickenData = new ChickenData();
        // There are no saved chickens to spawn, so loading is marked complete right away.
        _chickensLoaded = true;
        ToggleIncubator();
    }

    [Serializable]
    public class ChickenData
    {
        [SerializeField]
        public bool incubatorOccupied = false;
        [SerializeField]
        public List<AnimalParams> chickensInCoop = new List<AnimalParams>();
        [SerializeField]
        public float timeLastLayedEgg;
    }
}
