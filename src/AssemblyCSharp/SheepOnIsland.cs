/*
 * Places saved sheep on an island and handles sheep entering its enclosure. On enable, it spawns
 * enclosure sheep at random enclosure targets and, when the condition holds, spawns following boat
 * sheep in a row beside the spawn point. On disable, it writes the live sheep's state back into
 * the manager's list and saves. A sheep touching the trigger is moved from the boat to the
 * enclosure in both its flags and its saved entry.
 */
using UnityEngine;

public class SheepOnIsland : MonoBehaviour
{
	public EventCondition _instanciateSheepFromBoatCondition;

	public Transform _sheepSpawnPosition;

	public Transform _enclosureTargets;

	public Transform _sheepParent;

	public float _xOffsetBetweenMultipleSheep = 5f;

	private void OnEnable()
	{
		InstanciateSheep();
	}

	private void OnDisable()
	{
		if (base.transform.childCount == 0)
		{
			return;
		}
		AnimalStateManager[] componentsInChildren = _sheepParent.GetComponentsInChildren<AnimalStateManager>();
		foreach (AnimalStateManager animalStateManager in componentsInChildren)
		{
			foreach (AnimalParams item in GameUtil.SheepManager.GetSheepOnBoat())
			{
				if (item.id == animalStateManager._animalID)
				{
					animalStateManager._sheepTimeCooldownEnabler.Save();
					item.SetValues(animalStateManager._state.hunger, animalStateManager._state.GetStatusFlags(), animalStateManager._sheepTimeCooldownEnabler.CooldownSave, animalStateManager.GetComponent<SerializationID>().GetSubID());
					break;
				}
			}
		}
		GameUtil.SheepManager.Save();
	}

	public void InstanciateSheep()
	{
		int nextSortingOrder = 0;
		float xOffset = _xOffsetBetweenMultipleSheep;
		foreach (AnimalParams item in GameUtil.SheepManager.GetSheepOnBoat())
		{
			AnimalStateManager animalStateManager = null;
			if (item.statusFlags.Contains(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				// A random enclosure target is picked for each sheep and raised by 10 on y, so
				// several sheep can land on the same target.
				Vector2 enclosurePoint = _enclosureTargets.GetChild(UnityEngine.Random.Range(0, _enclosureTargets.childCount)).position;
				enclosurePoint = new Vector2(enclosurePoint.x, enclosurePoint.y + 10f);
				animalStateManager = GameUtil.SheepManager.InstantiateSheep(item, enclosurePoint, _sheepParent, checkDisabledGameObjects: false);
			}
			else if (_instanciateSheepFromBoatCondition.Evaluate() && item.statusFlags.Contains(StatusFlag.ON_BOARD) && item.statusFlags.Contains(StatusFlag.FOLLOW_AFTER_FED) && !item.statusFlags.Contains(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				// Boat sheep line up to the left of the spawn point, each one
				// _xOffsetBetweenMultipleSheep further along; with the default of 5, they sit at
				// x-5, x-10, x-15.
				Vector2 spawnPoint = new Vector2(_sheepSpawnPosition.position.x - xOffset, _sheepSpawnPosition.position.y);
				animalStateManager = GameUtil.SheepManager.InstantiateSheep(item, spawnPoint, _sheepParent, checkDisabledGameObjects: false);
				// Followers from the boat get GO_FAST back after InstantiateSheep cleared it, so
				// their sprint behaviours are active.
				animalStateManager.RemoveFlag(StatusFlag.GO_FAST);
				animalStateManager.AddFlag(StatusFlag.GO_FAST);
				xOffset += _xOffsetBetweenMultipleSheep;
			}
			if (animalStateManager != null)
			{
				RenderingLayerMaskUpdater.SetupFor(animalStateManager.gameObject);
				animalStateManager.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = nextSortingOrder++;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Only bodies whose rigidbody carries both a Character and an AnimalStateManager are
		// treated as sheep.
		if (!(collision.attachedRigidbody == null))
		{
			Character character = collision.attachedRigidbody.GetComponent<Character>();
			if (!(character == null) && character.GetComponent<AnimalStateManager>() != null)
			{
				AnimalStateManager sheep = character.GetComponent<AnimalStateManager>();
				AddSheepToEnclosure(sheep);
			}
		}
	}

	public void AddSheepToEnclosure(AnimalStateManager animalState)
	{
		animalState.AddFlag(StatusFlag.IN_ISLAND_ENCLOSURE);
		animalState.RemoveFlag(StatusFlag.ON_BOARD);
		// When the boat list holds exactly one sheep, that sheep also gets
		// FOLLOW_END_OF_BULL_QUEST, which LoadSheep keeps only while IN_ISLAND_ENCLOSURE is set.
		if (GameUtil.SheepManager.GetSheepOnBoat().Count == 1)
		{
			animalState.AddFlag(StatusFlag.FOLLOW_END_OF_BULL_QUEST);
		}
		foreach (AnimalParams item in GameUtil.SheepManager.GetSheepOnBoat())
		{
			if (item.id == animalState._animalID)
			{
				// The matching entry is updated at once, so the manager's list reflects the
				// enclosure before the next save.
				item.SetValues(animalState._state.hunger, animalState._state.GetStatusFlags(), animalState._sheepTimeCooldownEnabler.CooldownSave, animalState.GetComponent<SerializationID>().GetSubID());
				break;
			}
		}
		GameUtil.SheepManager.SheepStatusChanged(StatusFlag.IN_ISLAND_ENCLOSURE, flagAdded: true);
		GameUtil.SheepManager.SheepStatusChanged(StatusFlag.ON_BOARD, flagAdded: false);
		GameUtil.EventManager.FireEvent(GameEventType.SHEEP_PLACED);
	}
}
