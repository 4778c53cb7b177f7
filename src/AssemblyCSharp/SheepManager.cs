/*
 * Keeps the saved list of sheep that are on the boat or placed in island enclosures. The list is
 * persisted through Serialize and Deserialize, and sheep objects are rebuilt as children of this
 * manager. On level transitions, it either destroys on-board children when the boat flag is
 * absent, or, when a load request is pending, spawns on-board sheep that are not enclosed. Entries
 * are matched to live sheep by animal id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SheepManager : SerializableObject
{
	[Tooltip("All sheep currently on boat or that have been placed in enclosures on islands")]
	private List<AnimalParams> _sheepOnBoat = new List<AnimalParams>();

	public GameObject _sheepPrefab;

	public ActionDelegate<Action<StatusFlag, bool>> SheepStatusFlagChanged = new ActionDelegate<Action<StatusFlag, bool>>();

	private bool _shouldLoadSheeps;

	protected override void Awake()
	{
		base.Awake();
		// Registers itself as the global instance that sheep controllers and islands reach through
		// GameUtil.
		GameUtil.SheepManager = this;
	}

	private void OnEnable()
	{
		LevelTransitioner.GetInstance().LevelReady += OnNewLevelLoaded;
		LevelTransitioner.GetInstance().BeforeSecondAdditionalLevelLoad += LoadSheep;
		LevelTransitioner.GetInstance().LeavingLevel += ClearRequests;
	}

	private void OnDisable()
	{
		LevelTransitioner.GetInstance().LevelReady -= OnNewLevelLoaded;
		LevelTransitioner.GetInstance().BeforeSecondAdditionalLevelLoad -= LoadSheep;
		LevelTransitioner.GetInstance().LeavingLevel -= ClearRequests;
	}

	public void OnNewLevelLoaded()
	{
		if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT))
		{
			Load();
			if (_sheepOnBoat.Count <= 0 && base.transform.childCount <= 0)
			{
				return;
			}
			AnimalStateManager[] componentsInChildren = base.transform.GetComponentsInChildren<AnimalStateManager>(includeInactive: true);
			foreach (AnimalStateManager animalStateManager in componentsInChildren)
			{
				// Without the boat flag, on-board sheep children are destroyed while their saved
				// entries remain in the list.
				if (animalStateManager._state.HasStatusFlag(StatusFlag.ON_BOARD))
				{
					UnityEngine.Object.Destroy(animalStateManager.gameObject);
				}
			}
		}
	}

	public void SheepStatusChanged(StatusFlag flag, bool flagAdded)
	{
		ActionDelegateOverride.Invoke(SheepStatusFlagChanged, flag, flagAdded);
	}

	public List<AnimalParams> GetSheepOnBoat()
	{
		return _sheepOnBoat;
	}

	public void AddSheepToBoat(AnimalStateManager sheep)
	{
		// Updates the existing entry for this id instead of adding a duplicate; the cooldown
		// enabler is saved before its CooldownSave is read.
		bool alreadyOnBoat = false;
		foreach (AnimalParams item in _sheepOnBoat)
		{
			if (item.id == sheep._animalID)
			{
				sheep._sheepTimeCooldownEnabler.Save();
				item.SetValues(sheep._state.hunger, sheep._state.GetStatusFlags(), sheep._sheepTimeCooldownEnabler.CooldownSave, sheep.GetComponent<SerializationID>().GetSubID());
				alreadyOnBoat = true;
				break;
			}
		}
		if (!alreadyOnBoat)
		{
			_sheepOnBoat.Add(new AnimalParams(sheep._animalID, sheep._state.hunger, sheep._state.GetStatusFlags(), sheep._sheepTimeCooldownEnabler.CooldownSave, sheep.GetComponent<SerializationID>().GetSubID()));
		}
	}

	public void AddLoadSheepRequest()
	{
		// Stays set until ClearRequests runs on LeavingLevel; LoadSheep only reads it.
		_shouldLoadSheeps = true;
	}

	private void ClearRequests()
	{
		_shouldLoadSheeps = false;
	}

	public void LoadSheep()
	{
		if (!_shouldLoadSheeps)
		{
			return;
		}
		Load();
		AnimalStateManager[] componentsInChildren = base.transform.GetComponentsInChildren<AnimalStateManager>(includeInactive: true);
		foreach (AnimalStateManager animalStateManager in componentsInChildren)
		{
			// Children without ON_BOARD are destroyed first, so only boarding sheep are candidates
			// for reuse by InstantiateSheep below.
			if (!animalStateManager._state.HasStatusFlag(StatusFlag.ON_BOARD))
			{
				UnityEngine.Object.Destroy(animalStateManager.gameObject);
			}
		}
		int nextSortingOrder = 0;
		foreach (AnimalParams item in _sheepOnBoat)
		{
			// FOLLOW_END_OF_BULL_QUEST is dropped from entries that are not in an island
			// enclosure, which edits the saved list in place.
			if (item.statusFlags.Contains(StatusFlag.FOLLOW_END_OF_BULL_QUEST) && !item.statusFlags.Contains(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				item.statusFlags.Remove(StatusFlag.FOLLOW_END_OF_BULL_QUEST);
			}
			AnimalStateManager loadedSheep = null;
			// Only sheep that are on board and outside enclosures are spawned, at (0, 15) under
			// this manager; a failed spawn is logged and skipped.
			if (item.statusFlags.Contains(StatusFlag.ON_BOARD) && !item.statusFlags.Contains(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				try
				{
					loadedSheep = InstantiateSheep(item, new Vector2(0f, 15f), base.transform);
				}
				catch
				{
					Debug.Log("Error when loading a sheep");
				}
			}
			if (loadedSheep != null)
			{
				RenderingLayerMaskUpdater.SetupFor(loadedSheep.gameObject);
				// Spawned sheep get sorting orders 0, 1, 2 and so on, so each later sheep draws
				// above the ones before it.
				loadedSheep.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = nextSortingOrder++;
			}
		}
	}

	public AnimalStateManager InstantiateSheep(AnimalParams sheepParams, Vector2 spawnPoint, Transform objectParent, bool checkDisabledGameObjects = true)
	{
		bool noExistingSheep = true;
		AnimalStateManager animalStateManager = null;
		// Reuses an existing child with the same id and moves it to the spawn point. The prefab is
		// instantiated with the saved serialization id only when no match is found, and
		// checkDisabledGameObjects decides whether inactive children count.
		AnimalStateManager[] componentsInChildren = objectParent.GetComponentsInChildren<AnimalStateManager>(checkDisabledGameObjects);
		foreach (AnimalStateManager existingSheep in componentsInChildren)
		{
			if (existingSheep._animalID == sheepParams.id)
			{
				animalStateManager = existingSheep;
				animalStateManager.transform.position = spawnPoint;
				noExistingSheep = false;
				break;
			}
		}
		if (noExistingSheep)
		{
			GameObject obj = UnityEngine.Object.Instantiate(_sheepPrefab, spawnPoint, Quaternion.identity, objectParent);
			obj.GetComponent<SerializationID>().SetSubID(sheepParams.serializationId);
			animalStateManager = obj.GetComponent<AnimalStateManager>();
		}
		animalStateManager.CheckDependenciesThenLoad();
		animalStateManager.SetAnimalStateValues(sheepParams.id, AnimalType.SHEEP, sheepParams.hunger, sheepParams.statusFlags, sheepParams.cooldownSave);
		// GO_FAST is cleared after the saved flags are applied, so a loaded sheep does not keep it
		// from its saved state.
		animalStateManager.RemoveFlag(StatusFlag.GO_FAST);
		animalStateManager.gameObject.SetActive(value: true);
		return animalStateManager;
	}

	public void SaveSheep()
	{
		// With no children, the list is kept as is; otherwise each child with a matching entry
		// overwrites that entry.
		if (base.transform.childCount == 0)
		{
			return;
		}
		AnimalStateManager[] componentsInChildren = base.transform.GetComponentsInChildren<AnimalStateManager>(includeInactive: true);
		foreach (AnimalStateManager animalStateManager in componentsInChildren)
		{
			foreach (AnimalParams item in _sheepOnBoat)
			{
				if (item.id == animalStateManager._animalID)
				{
					animalStateManager._sheepTimeCooldownEnabler.Save();
					item.SetValues(animalStateManager._state.hunger, animalStateManager._state.GetStatusFlags(), animalStateManager._sheepTimeCooldownEnabler.CooldownSave, animalStateManager.GetComponent<SerializationID>().GetSubID());
					break;
				}
			}
		}
	}

	public override byte[] Serialize()
	{
		// Refreshing from live sheep first keeps the written data in step with their current
		// hunger, flags and cooldowns.
		SaveSheep();
		return DataSerializer.Serialize(_sheepOnBoat);
	}

	public override void Deserialize(byte[] data)
	{
		_sheepOnBoat = DataSerializer.Deserialize<List<AnimalParams>>(data);
	}

	public override void NewSerializable()
	{
		_sheepOnBoat = new List<AnimalParams>();
	}
}
