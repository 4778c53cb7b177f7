/*
 * Ties a planting spot's inventory to one growing seed. When an item with planting data is added,
 * it is stored in a PlantingSaveData, and a coroutine advances its progress every frame against
 * game time, swapping progress sprites as it goes. Three object lists are switched on for the
 * empty, growing and fully grown states, and ProgressVisualChanged, GrowthStarted and
 * GrowthFinished report those changes to listeners. The save data is the only state written by
 * Serialize, so OnLoaded rebuilds the visuals and restarts the coroutine from the stored progress.
 * Removing any item clears the seed, and the running coroutine then stops on its next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class PlantingMinigameGrower : SerializableObject
{
	public Inventory _targetInventory;

	public List<SpriteRenderer> _progressSpriteRenderers;
	public SpriteRenderer backgroundProgressSpriteRenderer;
	public SpriteRenderer foregroundProgressSpriteRenderer;

	public SpriteRenderer _plantCardRenderer;
	public WaterPlantInteractionResponse _wateringResponse;
	public BaseTradeInteractionResponse _plantingTradeResponse;

	public GameObject _pullPlantResponse;
	public List<GameObject> _enabledWhenNothing;
	public List<GameObject> _enabledWhenGrowing;
	public List<GameObject> _enabledWhenFullyGrown;

	public GameObject _mushroomTarget;

	public List<SpriteRenderer> _animateWithMusic = new List<SpriteRenderer>();

	public ActionDelegate<Action> GrowthStarted = new ActionDelegate<Action>();
	public ActionDelegate<Action> GrowthFinished = new ActionDelegate<Action>();

	/// <summary>
	/// When true, GrowthFinished fires only if the seed was not already marked finished. A plant
	/// that was already grown when loaded therefore does not fire it again.
	/// </summary>
	public bool _callGrowthFinishedJustOnce;

	/// <summary>
	/// Scales the drying window passed to GetDryness and SetDryness. WaterPlantInteractionResponse
	/// reads the same field, so watering and the rain cap use the same scale.
	/// </summary>
	public float _dryingTimeMultiplier = 1f;

	public void ChangeDryingTimeMultiplier(float value)
	{
		_dryingTimeMultiplier = value;
	}
	
	/// <summary>
	/// While set, EnableGrowingObjects and EnableGrownObjects return without switching anything.
	/// EnableNothingObjects is not affected by this flag.
	/// </summary>
	private bool _isDisabledByBeehive = false;

	public bool IsDisabledByBeehive
	{
		get
		{
			return _isDisabledByBeehive;
		}
		set
		{
			_isDisabledByBeehive = value;
		}
	}

	/// <summary>
	/// Starts as an empty record so the members below can read it before any seed or save data
	/// exists.
	/// </summary>
	private PlantingSaveData _growingSeed = new PlantingSaveData();

	public PlantingSaveData growingSeed
	{
		get
		{
			return _growingSeed;
		}
	}
	
	public override void NewSerializable()
	{
		_growingSeed = new PlantingSaveData();
	}
	
	public override byte[] Serialize()
	{
		return DataSerializer.Serialize(_growingSeed);
	}

	/// <summary>
	/// Empty or missing data keeps the current record. A failed deserialize that returns null falls
	/// back to a fresh record, so _growingSeed never ends up null.
	/// </summary>
	public override void Deserialize(byte[] data)
    {
	    if (data == null || data.Length == 0)
	    {
		    return;
	    }
	    
		_growingSeed = DataSerializer.Deserialize<PlantingSaveData>(data);
		if (_growingSeed == null)
		{
			NewSerializable();
		}
    }
	
	/// <summary>
	/// Subscribes to the inventory's add and remove events, and OnDisable removes the same
	/// handlers. These events are how seeds arrive and leave.
	/// </summary>
	public void OnEnable()
	{
		_targetInventory.ItemAdded += ItemAddedCallback;
		_targetInventory.ItemRemoved += ItemRemovedCallback;
	}
	
	public void OnDisable()
	{
		_targetInventory.ItemAdded -= ItemAddedCallback;
		_targetInventory.ItemRemoved -= ItemRemovedCallback;
	}

	/// <summary>
	/// Sends the progress from 0 to 1, the seed item and the item it grows into. When the spot is
	/// empty it sends 0 with both items null.
	/// </summary>
	public ActionDelegate<Action<float, ItemData, ItemData>> ProgressVisualChanged = new ActionDelegate<Action<float, ItemData, ItemData>>();

	/// <summary>
	/// Runs after save data is restored. The check on fromItem resolves the seed from its saved
	/// name, so a saved seed restores its growing or grown state.
	/// </summary>
	protected override void OnLoaded()
	{
		if(gameObject == null)
			return;
			
		if (_growingSeed.fromItem != null)
		{
			if (_growingSeed.plantingData != null && _growingSeed.plantingData.growsInto.name.Equals("Spirit_Stanley"))
			{
				_mushroomTarget.SetActive(true);
				GameUtil.AddTempFlag(GameFlag.TEMP_MUSHROOM_GROWING);
			}

			// Makes the saved finished flag agree with the progress before the coroutine reads it.
			// A grown plant is marked finished here, so a once-only GrowthFinished is not fired
			// again.
			if (_growingSeed.progress < 1f)
			{
				if (growingSeed.finishedGrowing) growingSeed.finishedGrowing = false;
				EnableGrowingObjects();
			}
			else
			{
				if (!growingSeed.finishedGrowing) growingSeed.finishedGrowing = true;
				EnableGrownObjects();
			}
			// Started for grown plants too. For them the loop is skipped, and the coroutine only
			// sets the final sprites and fires the grown event and callbacks.
			StartCoroutine(TransformItem());
		}
		else
		{
			EnableNothingObjects();
		}

		if (_plantCardRenderer == null)
		{
			Debug.LogError("Plant card renderer is null. You're seeing carrots!", gameObject);
		}
	}
	
	/// <summary>
	/// Each of the three Enable methods turns off the other two lists' objects unless the target
	/// list also holds them, then turns the target list on. An object listed in two states
	/// therefore stays active across that change.
	/// </summary>
	private void EnableNothingObjects()
	{
		foreach (var growingObject in _enabledWhenGrowing)
		{
			if(growingObject && !_enabledWhenNothing.Contains(growingObject))
				growingObject.SetActive(false);
		}
		
		foreach (var grownObject in _enabledWhenFullyGrown)
		{
			if(grownObject && !_enabledWhenNothing.Contains(grownObject))
				grownObject.SetActive(false);
		}
		
		foreach (var nothingObject in _enabledWhenNothing)
		{
			if(nothingObject)
				nothingObject.SetActive(true);
		}
		
		ProgressVisualChanged.Invoke(0f, null, null);
	}

	private void EnableGrowingObjects()
	{
		// Returns before touching any object, so the visuals keep their previous state while the
		// beehive flag is set.
		if (_isDisabledByBeehive)
		{
			return;
		}
		
		foreach (var nothingObject in _enabledWhenNothing)
		{
			if(nothingObject && !_enabledWhenGrowing.Contains(nothingObject))
				nothingObject.SetActive(false);
		}
		
		foreach (var grownObject in _enabledWhenFullyGrown)
		{
			if(grownObject && !_enabledWhenGrowing.Contains(grownObject))
				grownObject.SetActive(false);
		}
		
		foreach (var growingObject in _enabledWhenGrowing)
		{
			if(growingObject)
				growingObject.SetActive(true);
		}
	}

	private void EnableGrownObjects()
	{
		if (_isDisabledByBeehive)
		{
			return;
		}
		
		// Fires a grown event by plant type every time this runs, including when a grown plant is
		// loaded.
		switch (growingSeed.plantingData.type)
		{
			case PlantingMinigameData.Type.Field:
				GameUtil.EventManager.FireEvent(GameEventType.FIELD_PLANT_GROWN, new GenericGameEventParams(growingSeed.plantingData.growsInto.name));
				break;
			case PlantingMinigameData.Type.Garden:
				GameUtil.EventManager.FireEvent(GameEventType.GARDEN_PLANT_GROWN, new GenericGameEventParams(growingSeed.plantingData.growsInto.name));
				break;
			case PlantingMinigameData.Type.Orchard:
				GameUtil.EventManager.FireEvent(GameEventType.ORCHARD_PLANT_GROWN, new GenericGameEventParams(growingSeed.plantingData.growsInto.name));
				break;
		}
			
		
		foreach (var nothingObject in _enabledWhenNothing)
		{
			if(nothingObject && !_enabledWhenFullyGrown.Contains(nothingObject))
				nothingObject.SetActive(false);
		}
		
		foreach (var growingObject in _enabledWhenGrowing)
		{
			if(growingObject && !_enabledWhenFullyGrown.Contains(growingObject))
				growingObject.SetActive(false);
		}
		
		foreach (var grownObject in _enabledWhenFullyGrown)
		{
			if(grownObject)
				grownObject.SetActive(true);
		}
	}

	/// <summary>
	/// Reacts to every inventory add. Only an item with planting data starts a seed, and only while
	/// no seed is planted.
	/// </summary>
	private void ItemAddedCallback(ItemData item, int quantity)
	{
		var plantingMinigameData = item.GetData<PlantingMinigameData>();
		if (_growingSeed.fromItem == null && plantingMinigameData != null)
		{
			if (plantingMinigameData.growsInto.name.Equals("Spirit_Stanley"))
			{
				GameUtil.AddTempFlag(GameFlag.TEMP_MUSHROOM_GROWING);
			}
			
			_growingSeed.PlantNewSeed(item);
			// Both handlers unsubscribe themselves after their first call, so each planting trade
			// reports once. When that trade's interaction ends, growth starts.
			_plantingTradeResponse._tradeHandler.TransactionSucceeded += OnSeedPlantedCallback;
			_plantingTradeResponse.InteractionEnded += PlantingTradeResponseEnded;
		}
	}
	
	/// <summary>
	/// Growth starts only when the trade interaction ends, not when the item enters the inventory.
	/// </summary>
	private void PlantingTradeResponseEnded()
	{
		StartCoroutine(TransformItem());
		GrowthStarted.Invoke();
		EnableGrowingObjects();
		_plantingTradeResponse.InteractionEnded -= PlantingTradeResponseEnded;
	}
	
	/// <summary>
	/// Any removal clears the seed no matter which item or quantity left. Clearing it also ends
	/// TransformItem.
	/// </summary>
	private void ItemRemovedCallback(ItemData item, int quantity)
	{
		growingSeed.fromItem = null;
		EnableNothingObjects();
	}

	/// <summary>
	/// Detaches itself first, so a later trade on the same handler does not report a second
	/// planting.
	/// </summary>
	private void OnSeedPlantedCallback(Inventory.Transaction transaction)
	{
		_plantingTradeResponse._tradeHandler.TransactionSucceeded -= OnSeedPlantedCallback;
		
		// Communicate to quest manager and dynamic hints that an object was planted, and what object was planted
		GameUtil.EventManager.FireEvent(GameEventType.PLANT_SOWN, new GenericGameEventParams(growingSeed.plantingData.type.ToString()));
		GameUtil.EventManager.FireEvent(GameEventType.SEED_PLANTED, new GenericGameEventParams(growingSeed.plantingData.name));
	}

	/// <summary>
	/// Drives growth for the current seed. It draws frame 0 and then, each frame, ticks progress to
	/// the current game time and updates sprites when the frame index changes. When progress
	/// reaches 1, it shows the last sprite and the grown objects and fires the grown callbacks.
	/// </summary>
	private IEnumerator TransformItem()
	{
		int frame = 0;
		// While it is raining, dryness is capped at GameConst.PLANT_RAIN_MAX_DRYNESS once at the
		// start. WaterPlantInteractionResponse.Update keeps the cap applied later.
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_EVENT_RAINING))
		{
			if (growingSeed.GetDryness(_dryingTimeMultiplier) > GameConst.PLANT_RAIN_MAX_DRYNESS)
			{
				growingSeed.SetDryness(GameConst.PLANT_RAIN_MAX_DRYNESS, _dryingTimeMultiplier);
			}
		}

		foreach (var renderer in _progressSpriteRenderers)
		{
			renderer.sprite = growingSeed.plantingData.progressSprites[frame];
		}
		_plantCardRenderer.sprite = growingSeed.plantingData.plantCardSprite;
		foregroundProgressSpriteRenderer.sprite = growingSeed.plantingData.foregroundProgressSprites.Count > frame ? growingSeed.plantingData.foregroundProgressSprites[frame] : null;
		backgroundProgressSpriteRenderer.sprite = growingSeed.plantingData.backgroundProgressSprites.Count > frame ? growingSeed.plantingData.backgroundProgressSprites[frame] : null;
		ProgressVisualChanged.Invoke(0f, growingSeed.fromItem, growingSeed.plantingData.growsInto);

		// The growth loop maps progress onto sprite indexes 0 to nbFrames - 1 after this
		// decrement. The last sprite is shown only once growth is done. With 5 sprites, nbFrames
		// is 4, growth shows frames 0 to 3 as round(3 * progress), and frame 4 appears after the
		// loop.
		int nbFrames = growingSeed.plantingData.progressSprites.Count;
		if (nbFrames > 1) {
			--nbFrames;
		}

		while (growingSeed.progress < 1)
		{
			// The seed was removed while growing, so the coroutine stops without showing grown
			// visuals.
			if(growingSeed.fromItem == null)
				yield break;

			if (growingSeed.finishedGrowing) growingSeed.finishedGrowing = false;
			// At progress 0.5 with nbFrames 4, this gives round(1.5) = 2.
			int targetFrame = Mathf.RoundToInt((nbFrames - 1) * growingSeed.progress);
			// Make sure not to recreate new sprite array if not needed.
			if (targetFrame != frame) {
				frame = targetFrame;
				foreach (var renderer in _progressSpriteRenderers) {
					renderer.sprite = growingSeed.plantingData.progressSprites[frame];
				}
				foregroundProgressSpriteRenderer.sprite = growingSeed.plantingData.foregroundProgressSprites.Count > frame ? growingSeed.plantingData.foregroundProgressSprites[frame] : null;
				backgroundProgressSpriteRenderer.sprite = growingSeed.plantingData.backgroundProgressSprites.Count > frame ? growingSeed.plantingData.backgroundProgressSprites[frame] : null;
				ProgressVisualChanged.Invoke(growingSeed.progress, growingSeed.fromItem, growingSeed.plantingData.growsInto);
			}
			
			// Advances progress using game time rather than frame time.
			growingSeed.TickUntil(GameUtil.GetCurrentTime(TimeMode.GAME_TIME), gameObject);
			yield return null;
		}
		if(growingSeed.fromItem == null)
			yield break;
			
		frame = growingSeed.plantingData.progressSprites.Count - 1;
		foreach (var renderer in _progressSpriteRenderers)
		{
			renderer.sprite = growingSeed.plantingData.progressSprites[frame];
		}
		foregroundProgressSpriteRenderer.sprite = growingSeed.plantingData.foregroundProgressSprites.Count > frame ? growingSeed.plantingData.foregroundProgressSprites[frame] : null;
		backgroundProgressSpriteRenderer.sprite = growingSeed.plantingData.backgroundProgressSprites.Count > frame ? growingSeed.plantingData.backgroundProgressSprites[frame] : null;

		EnableGrownObjects();

		ProgressVisualChanged.Invoke(1f, growingSeed.fromItem, growingSeed.plantingData.growsInto);
		
		// With _callGrowthFinishedJustOnce set, this fires only while finishedGrowing is still
		// false, which is the first completion. The flag is set right after.
		if (GrowthFinished != null)
		{
			if (!_callGrowthFinishedJustOnce || _callGrowthFinishedJustOnce && !growingSeed.finishedGrowing)
			{
				GrowthFinished.Invoke();
			}
		}
		
		if (!growingSeed.finishedGrowing) growingSeed.finishedGrowing = true;
	}
}
