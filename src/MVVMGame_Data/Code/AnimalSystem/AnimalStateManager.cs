/*
 * Tracks one animal's hunger and status flags and advances them every frame. AnimalState holds the
 * clamped hunger value and the flag list, and raises HungerChanged only when hunger really
 * changes. AnimalStateManager owns one AnimalState and grows hunger for sheep and cows. It also
 * drives the sheep and chick cooldowns and raises OnStatusFlagChanged from AddFlag and RemoveFlag.
 * Saving copies hunger and flags into the nested SaveState; loading or starting a new save
 * replaces them and then raises OnStateLoaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimalState
{
	// field
	[SerializeField, Range(0, 100)]
	private float _hunger;

	[SerializeField]
	private List<StatusFlag> _statusFlags = new List<StatusFlag>();

	[NonSerialized]
	public ActionDelegate<Action<float>> HungerChanged = new ActionDelegate<Action<float>>();


	// constructor
	private AnimalState()
	{
	}



	/// <summary>
	/// Null data leaves hunger at 0 instead of failing.
	/// </summary>
	public AnimalState(AnimalData data)
	{
		if (data == null)
		{
			return;
		}


		_hunger = data._defaultHunger;
	}


	/// <summary>
	/// HungerChanged is excluded from serialization, so this recreates it when null and the hunger
	/// setter still has an event to invoke.
	/// </summary>
	public void Initialize()
	{
		if (HungerChanged == null)
		{
			HungerChanged = new ActionDelegate<Action<float>>();
		}
	}



	public float hunger
	{
		get
		{
			return _hunger;
		}
		set
		{
			float old = _hunger;
			// Clamped to 0..100. For example, 98 plus 5 stores 100 and fires the event; a further
			// plus 5 stays at 100, so the check below skips the event.
			_hunger = Mathf.Clamp(value, 0, 100.0f);

			if (_hunger != old)
			{
				ActionDelegateOverride.Invoke(HungerChanged, _hunger);
				return;
			}
		}
	}


	public bool HasStatusFlag(StatusFlag flag)
	{
		return _statusFlags.Contains(flag);
	}



	public List<StatusFlag> GetStatusFlags()
	{
		return _statusFlags;
	}



	/// <summary>
	/// Stores the given list itself, so the caller and this state share one list.
	/// </summary>
	public void SetStatusFlags(List<StatusFlag> flags)
	{
		_statusFlags = flags;
	}
}



public class AnimalStateManager : SerializableObject, IDelayedLoadingSerializableObject
{
	public AnimalType _animalType;
	public AnimalID _animalID;

	public AnimalData _data;

	public AnimalResourceState _resourceState;

	// actual state of animal
	public AnimalState _state;
	private SaveState _save;
	public SheepTimeCooldownEnabler _sheepTimeCooldownEnabler;
	public GameObject _furState;
	public GameObject _adultChicken;
	public StoppableTimeCooldownEnabler _chickToChickenTimeCooldownEnabler;

	private ScheduleManager _scheduleManager;


	/// <summary>
	/// Scales hunger growth in Update; 1 means no change, and AnimalUpgrader switches it.
	/// </summary>
	private float _hungerChangePerHourMultiplier = 1;

	public float HungerChangePerHourMultiplier
	{
		get
		{
			return _hungerChangePerHourMultiplier;
		}
		set
		{
			_hungerChangePerHourMultiplier = value;
		}
	}

	private bool _hasAppliedMultiplier => (_hungerChangePerHourMultiplier != 1);


	[NonSerialized]
	public ActionDelegate<Action<StatusFlag, bool>> OnStatusFlagChanged = new ActionDelegate<Action<StatusFlag, bool>>();
	[NonSerialized]
	public ActionDelegate<Action> OnStateLoaded = new ActionDelegate<Action>();


	void Start()
	{
		// Cached for Update, which reads elapsedTime from it every frame.
		_scheduleManager = GameUtil.DayScheduleManager;
	}

	public void LoadState()
	{
		Load();
    }




	/// <summary>
	/// Skips the base loading setup while the id is NONE.
	/// </summary>
	protected override void AwakeSetupLoading()
	{
		if (_animalID != AnimalID.NONE)
		{
			base.AwakeSetupLoading();
		}
	}






	void Update()
	{
		if (_animalType == AnimalType.SHEEP)
		{
			if (!_state.HasStatusFlag(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				// Sheep in an island enclosure do not get hungrier. Growth per frame is rate times
				// multiplier times elapsedTime, for example 2 × 0.5 × 0.1 = 0.1.
				_state.hunger += _data._hungerChangePerHour * HungerChangePerHourMultiplier * _scheduleManager.elapsedTime;
			}
			// Starving pauses the sheep cooldown, and dropping below the threshold resumes it.
			// Each branch also checks the stopped state, so each fires once per crossing.
			// StartCooldown receives _resourceState as set on the previous frame, because it is
			// refreshed only below.
			if (_state.hunger >= _data._starvingThreshold && !_sheepTimeCooldownEnabler.IsCooldownStopped())
			{
				_sheepTimeCooldownEnabler.StopCooldown();
			}
			else if (_state.hunger < _data._starvingThreshold && _sheepTimeCooldownEnabler.IsCooldownStopped())
			{
				_sheepTimeCooldownEnabler.StartCooldown(_resourceState);
			}

            // The resource state follows whether the fur object is shown.
            if (_furState.activeSelf)
            {
				_resourceState = AnimalResourceState.SHEEP_FUR;
            }
			else
            {
				_resourceState = AnimalResourceState.SHEEP_SHEARED;
            }
		}

		if (_animalType == AnimalType.CHICKEN)
		{
			// A chick's growth cooldown is paused while the feeder-empty flag is set and resumed
			// once it clears; ChickenFeedingBox sets and clears that flag.
			if (!_state.HasStatusFlag(StatusFlag.ADULT_CHICKEN))
			{
				if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_CHICKEN_FEEDER_EMPTY))
				{
					if (!_chickToChickenTimeCooldownEnabler.IsCooldownStopped())
					{
						_chickToChickenTimeCooldownEnabler.StopCooldown();
					}
				}
                else
                {
					if (_chickToChickenTimeCooldownEnabler.IsCooldownStopped())
                    {
						_chickToChickenTimeCooldownEnabler.StartCooldown();
                    }
                }

			}
			// Marks the chicken adult once the adult object is active; the flag check keeps
			// AddFlag from running every frame.
			if (_adultChicken.activeSelf && !_state.HasStatusFlag(StatusFlag.ADULT_CHICKEN))
			{
				AddFlag(StatusFlag.ADULT_CHICKEN);
			}

		}

		if (_animalType == AnimalType.COW)
		{			
			// Cows get hungrier every frame, with no enclosure exception.
			_state.hunger += _data._hungerChangePerHour * HungerChangePerHourMultiplier * _scheduleManager.elapsedTime;
        }
	}




	/// <summary>
	/// Hunger goes through the clamping setter and may raise HungerChanged. Cooldown values apply
	/// only to sheep and to chickens that are not yet adult, so an adult chicken's saved cooldown
	/// is ignored.
	/// </summary>
	public void SetAnimalStateValues(AnimalID id, AnimalType type, float hunger, List<StatusFlag> statusFlags, SaveCooldown cooldown)
	{
		_animalID = id;
		_animalType = type;
		_state.hunger = hunger;
		_state.SetStatusFlags(statusFlags);

		if (type == AnimalType.SHEEP)
		{
			_sheepTimeCooldownEnabler.SetSavedValues(cooldown);
		}

		if (type == AnimalType.CHICKEN)
		{
			if (!_state.HasStatusFlag(StatusFlag.ADULT_CHICKEN))
            {
				_chickToChickenTimeCooldownEnabler.SetSavedValues(cooldown);
			}
		}
	}


	public void FeedAnimal(ItemData item, ItemGiveCategory category)
	{
		// Food is accepted only in the FOOD category and only at or above the accept threshold.
		// For example, fillValue 20 with multiplier 1.5 lowers hunger by 30, clamped at 0. Missing
		// food properties leave fillValue at 0, so hunger stays the same.
		if (category == ItemGiveCategory.FOOD && _state.hunger >= _data._acceptFoodThreshold)
		{
			float fillValue = 0;

			FoodItemProperties foodItemProperties = item.GetData<FoodItemProperties>();

			if (foodItemProperties == null)
			{
				Debug.LogError("Trying to eat an item with no food properties, will no reduce target hunger", item);
			}
			else
			{
				fillValue = foodItemProperties.fillValue;
			}



			// animal state update
			_state.hunger -= (fillValue * _data._fillValueMultiplier);
		}
	}





	/// <summary>
	/// return the current hunger state
	/// </summary>
	public HungerState GetHungerState()
	{
		// A null state counts as full. For example, with an accept threshold of 30 and a starving
		// threshold of 70, hunger 20 is full, 50 is hungry, and 70 or more is starving.
		if(_state == null)
		{
			return HungerState.HUNGER_FULL;
		}

		// full see the hunger bar
		if (_data._acceptFoodThreshold > _state.hunger)
		{
			return HungerState.HUNGER_FULL;
		}
		// hongry ! he's hungry !
		else if (_data._starvingThreshold > _state.hunger)
		{
			return HungerState.HUNGER_HUNGRY;
		}

		// starving
		return HungerState.HUNGER_STARVING;
	}




	/// <summary>
	/// Ignores duplicates; the event fires and true is returned only when the flag was actually
	/// added.
	/// </summary>
	public bool AddFlag(StatusFlag flag)
	{
		if (!_state.GetStatusFlags().Contains(flag))
		{
			_state.GetStatusFlags().Add(flag);

			ActionDelegateOverride.Invoke(OnStatusFlagChanged, flag, true);

			return true;
		}
		return false;
	}



	/// <summary>
	/// Returns false and raises nothing when the flag is absent.
	/// </summary>
	public bool RemoveFlag(StatusFlag flag)
	{
		if (_state.GetStatusFlags().Contains(flag))
		{
			_state.GetStatusFlags().Remove(flag);

			ActionDelegateOverride.Invoke(OnStatusFlagChanged, flag, false);

			return true;
		}
		return false;
	}



	public override byte[] Serialize()
	{
		_save.hunger = _state.hunger;
		_save.statusFlags = _state.GetStatusFlags();

		return DataSerializer.Serialize(_save);
	}


	/// <summary>
	/// Sets hunger and flags directly, so OnStatusFlagChanged is not raised for the loaded flags;
	/// OnStateLoaded is raised last.
	/// </summary>
	public override void Deserialize(byte[] data)
	{
		_save = DataSerializer.Deserialize<SaveState>(data);


		_state.hunger = _save.hunger;
		_state.SetStatusFlags(_save.statusFlags);

		ActionDelegateOverride.Invoke(OnStateLoaded);
	}



	/// <summary>
	/// Starts from the data's default hunger and an empty flag list.
	/// </summary>
	public override void NewSerializable()
	{
		_state = new AnimalState(_data);

		ActionDelegateOverride.Invoke(OnStateLoaded);
	}


	public struct SaveState
	{
		public float hunger;
		public List<StatusFlag> statusFlags;
	}

}
