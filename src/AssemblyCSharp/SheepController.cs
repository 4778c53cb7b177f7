/*
 * Drives one sheep's behaviour objects from its status flags. GO_FAST toggles the sprint and walk
 * behaviour sets, ANIMAL_SLEEP toggles the sleep behaviours, and IN_BOAT_ENCLOSURE toggles the
 * interaction zoom. Every flag change is also forwarded to the shared sheep manager. OnEnable
 * applies the current GO_FAST state once and subscribes to flag and animation events, and
 * OnDisable unsubscribes. Growing fur adds the GROW behaviour, and when the matching clip
 * completes, that behaviour is removed and OnSheepFurGrown is raised.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SheepController : MonoBehaviour
{
	public Transform _sheep;

	public string growAnimationName;

	public List<GameObject> _sprintBehaviours = new List<GameObject>();

	public List<GameObject> _walkBehaviours = new List<GameObject>();

	public List<GameObject> _sleepBehaviours = new List<GameObject>();

	private bool _firstPass = true;

	private float _minDistance = 2f;

	private WorldAgendaTarget _sheepTarget;

	private Character _sheepCharacter;

	private AnimalStateManager _animalStateManager;

	private Vector2 _firstSheepPosition;

	private Vector2 _firstTargetPosition;

	private bool _sheepStopped;

	public float _minTimeSheepIdle;

	public float _maxTimeSheepIdle;

	public GameObject _interactionZoom;

	public UnityEvent OnSheepFurGrown;

	private void Awake()
	{
		// Awake caches the character and state manager that OnEnable, which runs after it, depends
		// on.
		_sheepCharacter = _sheep.gameObject.GetComponent<Character>();
		_animalStateManager = _sheepCharacter.GetComponent<AnimalStateManager>();
	}

	public void OnEnable()
	{
		_animalStateManager.OnStatusFlagChanged += FlagChangedCallback;
		_sheepCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
		_firstSheepPosition = _sheep.transform.position;
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT) && _sheepCharacter._agenda.activeEntry != null)
		{
			// With the boat flag set and an active agenda entry, the sheep is placed one unit
			// above its agenda target, so it starts at its destination.
			_animalStateManager.transform.position = _sheepCharacter._agenda.activeEntry.GetTargetPosition() + Vector2.up;
		}
		// Sets the two behaviour sets to match GO_FAST at enable time, because FlagChangedCallback
		// only reacts to later changes.
		if (_animalStateManager._state.HasStatusFlag(StatusFlag.GO_FAST))
		{
			foreach (GameObject sprintBehaviour in _sprintBehaviours)
			{
				sprintBehaviour.SetActive(value: true);
			}
			foreach (GameObject walkBehaviour in _walkBehaviours)
			{
				walkBehaviour.SetActive(value: false);
			}
			return;
		}
		foreach (GameObject sprintBehaviour2 in _sprintBehaviours)
		{
			sprintBehaviour2.SetActive(value: false);
		}
		foreach (GameObject walkBehaviour2 in _walkBehaviours)
		{
			walkBehaviour2.SetActive(value: true);
		}
	}

	public void Start()
	{
		// Sleep behaviours are synced here only when an agenda entry is active; otherwise they
		// keep their scene state until ANIMAL_SLEEP changes.
		if (_sheepCharacter._agenda.activeEntry != null)
		{
			foreach (GameObject sleepBehaviour in _sleepBehaviours)
			{
				sleepBehaviour.SetActive(_animalStateManager._state.HasStatusFlag(StatusFlag.ANIMAL_SLEEP));
			}
		}
	}

	public void OnDisable()
	{
		_sheepCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;
		_animalStateManager.OnStatusFlagChanged -= FlagChangedCallback;
	}

	public void GrowFur()
	{
		StopSheep();
		if (_sheepCharacter != null)
		{
			_sheepCharacter._behaviourManager.AddBehaviourFlag(BehaviourFlag.GROW);
		}
	}

	public void FlagChangedCallback(StatusFlag flag, bool flagAdded)
	{
		GameUtil.SheepManager.SheepStatusChanged(flag, flagAdded);
		if (flag == StatusFlag.IN_BOAT_ENCLOSURE)
		{
			// The zoom is hidden while the sheep is in the boat enclosure and shown again when the
			// flag is removed.
			_interactionZoom.SetActive(!flagAdded);
		}
		if (flag == StatusFlag.GO_FAST)
		{
			if (flagAdded)
			{
				foreach (GameObject sprintBehaviour in _sprintBehaviours)
				{
					sprintBehaviour.SetActive(value: true);
				}
				foreach (GameObject walkBehaviour in _walkBehaviours)
				{
					walkBehaviour.SetActive(value: false);
				}
			}
			else
			{
				foreach (GameObject sprintBehaviour2 in _sprintBehaviours)
				{
					sprintBehaviour2.SetActive(value: false);
				}
				foreach (GameObject walkBehaviour2 in _walkBehaviours)
				{
					walkBehaviour2.SetActive(value: true);
				}
			}
		}
		// Boarding takes the sheep out of any island enclosure and records it in the manager's
		// boat list.
		if (flag == StatusFlag.ON_BOARD && flagAdded)
		{
			_animalStateManager.RemoveFlag(StatusFlag.IN_ISLAND_ENCLOSURE);
			GameUtil.SheepManager.AddSheepToBoat(_animalStateManager);
		}
		if (flag == StatusFlag.ANIMAL_SLEEP)
		{
			foreach (GameObject sleepBehaviour in _sleepBehaviours)
			{
				sleepBehaviour.SetActive(flagAdded);
			}
		}
	}

	public void AnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Only the grow clip ends growth; other finished clips are ignored.
		if (clip.name == growAnimationName)
		{
			_sheepCharacter._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.GROW);
			StartSheep();
			OnSheepFurGrown.Invoke();
		}
	}

	public void StartSheep()
	{
		_sheepStopped = false;
	}

	public void StopSheep()
	{
		_sheepStopped = true;
	}
}
