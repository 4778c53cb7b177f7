/*
 * Runs a smelter: once the ore container's first stack has a first coal stack holding at least the
 * ore's coalConsumed, it plays a load sequence and then drives a SmelterTransformation whose time
 * scale Update sets from the minigame heat against the ore's forging range. Heat inside the range
 * runs progress forward, heat below runs it backwards at a cooling ratio, and heat above freezes
 * it and, after timeBeforeMeltdown seconds, discards it in a meltdown that drains the progress
 * bar. A completed transformation plays a deposit sequence whose completion trades the ore and
 * coal for ingots. Scene toggles follow the derived state flags through UpdateToggles, which
 * LockToggles defers until UnlockToggles. Save data keeps the transformation with a game-time
 * stamp so loading can replay the time that has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SmelterTransformer : MonoBehaviour, ISerializable
{
	public Components _components;

	public Toggles _toggles;

	[HideInInspector]
	public SmelterMinigameData _currentData;

	/// <summary>
	/// Normal-time clock reading taken when heat first rose above the forging range; Update
	/// compares it against timeBeforeMeltdown.
	/// </summary>
	private float _overheatingStart;
	/// <summary>
	/// True while an overheat is being timed; cleared as soon as heat is back in or below the
	/// range.
	/// </summary>
	private bool _timerStarted;
	private bool _meltingDown;
	/// <summary>
	/// Progress drained per second during meltdown, chosen so the bar empties about when the heat
	/// has vented away.
	/// </summary>
	private float _meltdownProgressLossRate;
	private Color _colorBeforeMeltdown;
	private bool _isUpgraded;

	public SmelterTransformation activeTransformation { get; private set; }

	public bool togglesLocked { get; private set; }

	/// <summary>
	/// True when nothing is smelting and the loaded ore cannot start yet, because the ore container
	/// is empty or the first coal stack holds fewer than the ore's coalConsumed; false once ore and
	/// enough coal are both present, even before the load sequence has created a transformation.
	/// </summary>
	public bool available
	{
		get
		{
			if (this.activeTransformation != null)
			{
				return false;
			}
			if (!this._components.oreContainer.IsEmpty())
			{
				// Only the first ore stack and the first coal stack are considered.
				SmelterMinigameData data = this._components.oreContainer.GetItems()[0].Item.GetData<SmelterMinigameData>();
				if (!this._components.coalContainer.IsEmpty() && this._components.coalContainer.GetItems()[0].Quantity >= data.coalConsumed)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// True only when ore data is set, the forge is occupied, the melt is unfinished and the
	/// minigame heat lies inside the forging range.
	/// </summary>
	public bool oreForging
	{
		get
		{
			if (this._currentData == null)
			{
				return false;
			}
			if (this.available)
			{
				return false;
			}
			if (this.oreMelted)
			{
				return false;
			}
			return this._currentData.forgingHeatRange.Contains(this._components.smelterMinigame.currentHeat);
		}
	}

	public bool oreMelted
	{
		get
		{
			if (this.activeTransformation == null)
			{
				return false;
			}
			return this.activeTransformation.completed;
		}
	}

	/// <summary>
	/// Reports heat above the range only for a running transformation, and never during a meltdown.
	/// </summary>
	public bool overheating
	{
		get
		{
			if (this._meltingDown)
			{
				return false;
			}
			if (this._currentData != null && this.activeTransformation != null && this.activeTransformation.running && this._currentData.forgingHeatRange.end < this._components.smelterMinigame.currentHeat)
			{
				return true;
			}

			return false;
		}
	}

	public bool meltingDown
	{
		get { return this._meltingDown; }
	}

	/// <summary>
	/// Stores the transformation with a game-time stamp and the minigame heat and rates, so
	/// Deserialize can estimate how long the forge stayed hot after the save.
	/// </summary>
	public byte[] Serialize()
	{
		SmelterTransformer.SaveData saveData = new SmelterTransformer.SaveData
		{
			transformation = this.activeTransformation,
			timestamp = GameUtil.GetCurrentTime(TimeMode.GAME_TIME),
			bellowHeat = this._components.smelterMinigame.currentHeat,
			bellowGainRate = this._components.smelterMinigame.bellowHeatGainRate,
			bellowLossRate = this._components.smelterMinigame.heatLossRate
		};
		byte[] data = DataSerializer.Serialize<SmelterTransformer.SaveData>(saveData);
		return data;
	}

	public void Deserialize(byte[] data)
	{
		SmelterTransformer.SaveData saveData = DataSerializer.Deserialize<SmelterTransformer.SaveData>(data);
		this.activeTransformation = saveData.transformation;
		if (this.activeTransformation != null)
		{
			this._currentData = this.activeTransformation.ore.GetData<SmelterMinigameData>();
			// Event handlers are not part of the save data, so they are attached again here.
			this.activeTransformation.TransformationCompleted += this.OnTransformationCompleted;
			this.activeTransformation.TransformationCanceled += this.OnTransformationCancelled;
			this.activeTransformation.TransformationStarted += this.OnTransformationStarted;
			this._components.smelterMinigame.bellowHeatGainRate = saveData.bellowGainRate;
			this._components.smelterMinigame.heatLossRate = saveData.bellowLossRate;
			// Heat margin above the range's lower bound; a negative margin makes the hot time
			// clamp to zero below.
			float heat = saveData.bellowHeat - this._currentData.forgingHeatRange.start;
			float heat_loss_rate = GameUtil.DayScheduleManager.ConvertGameTimeToNormalTime(saveData.bellowLossRate);
			// Time the forge stayed at or above the range while cooling: heat 80, range start 50
			// and a converted loss rate of 10 give 3.
			float timeDecay = heat / heat_loss_rate;
			// Caps the hot time at the time elapsed since the save, so with only 2 elapsed just 2
			// are replayed as hot.
			timeDecay = Mathf.Clamp(timeDecay, 0.0f, GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - saveData.timestamp);
			this.activeTransformation.Simulate(timeDecay);
			// Moment the heat fell below the range; everything after it counts as cooling.
			float startTime = saveData.timestamp + timeDecay;
			if (!this.activeTransformation.completed)
			{
				// With 3 hot out of 10 elapsed, the remaining 7 are replayed at the cooling scale,
				// taking progress back.
				timeDecay = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - startTime;
				// Same cooling ratio Update applies below the range.
				float timeScale = -this._currentData.coolingRate / this._currentData.meltingRate;
				this.activeTransformation.timeScale = timeScale;
				this.activeTransformation.Simulate(timeDecay);
			}
		}
		else
		{
			// no saved transformation, attempt to start one with loaded ore
			this.CheckToStart();
		}
		// Range bounds are shown and progress resumed only for an unfinished melt; a completed one
		// is left for Update to deposit.
		if (this.activeTransformation != null && !this.activeTransformation.completed)
		{
			this._components.heatLowerBoundIndicator.SetProgress(this._currentData.forgingHeatRange.start);
			this._components.heatUpperBoundIndicator.SetProgress(this._currentData.forgingHeatRange.end);
			this.activeTransformation.StartProgress(this);
		}
		else
		{
			this._components.heatLowerBoundIndicator.SetProgress(0.0f);
			this._components.heatUpperBoundIndicator.SetProgress(0.0f);
		}
		// Containers that load later call the one-shot handlers below, which retry CheckToStart
		// when no transformation was restored.
		if (!this._components.oreContainer.isLoaded)
		{
			this._components.oreContainer.Loaded += this.OnOreContainerLoaded;
		}
		if (!this._components.coalContainer.isLoaded)
		{
			this._components.coalContainer.Loaded += this.OnCoalContainerLoaded;
		}
		this.UpdateToggles();
	}

	/// <summary>
	/// Fresh-save path: unlocks toggles, drops any deferred update and zeroes all three indicators
	/// before refreshing the toggles.
	/// </summary>
	public void NewSerializable()
	{
		this.togglesLocked = false;
		this._toggleUpdateRequested = false;
		this._components.heatLowerBoundIndicator.SetProgress(0.0f);
		this._components.heatUpperBoundIndicator.SetProgress(0.0f);
		this._components.progressIndicator.SetProgress(0.0f);
		this.UpdateToggles();
	}

	private void OnOreContainerLoaded()
	{
		if (this.activeTransformation == null)
		{
			this.CheckToStart();
		}
		this.UpdateToggles();
		// Unsubscribes itself so each load is handled only once.
		this._components.oreContainer.Loaded -= this.OnOreContainerLoaded;
	}

	private void OnCoalContainerLoaded()
	{
		if (this.activeTransformation == null)
		{
			this.CheckToStart();
		}
		this.UpdateToggles();
		this._components.coalContainer.Loaded -= this.OnCoalContainerLoaded;
	}

	public void UpgradeSmelter()
	{
		this._isUpgraded = true;
	}

	public void RemoveUpgrade()
	{
		this._isUpgraded = false;
	}

	private void Start()
	{
		if (this.activeTransformation == null)
		{
			this.CheckToStart();
		}
		this.UpdateToggles();
	}

	/// <summary>
	/// Toggle locks reset on every enable, and the inventory subscriptions are paired with the
	/// removals in OnDisable so a disabled smelter ignores container changes.
	/// </summary>
	private void OnEnable()
	{
		this.togglesLocked = false;
		this._toggleUpdateRequested = false;
		this._components.oreContainer.ItemAdded += this.OnItemPlacedInForge;
		this._components.oreContainer.ItemRemoved += this.OnItemRemovedFromForge;
		this._components.coalContainer.ItemAdded += this.OnItemPlacedInCoalContainer;
		this.UpdateToggles();
	}

	private void OnDisable()
	{
		this._components.oreContainer.ItemAdded -= this.OnItemPlacedInForge;
		this._components.oreContainer.ItemRemoved -= this.OnItemRemovedFromForge;
		this._components.coalContainer.ItemAdded -= this.OnItemPlacedInCoalContainer;
	}

	public void LockToggles()
	{
		this.togglesLocked = true;
	}

	/// <summary>
	/// Replays the UpdateToggles and CheckToStart calls that arrived while locked; both set the
	/// same pending flag, so one flag replays both.
	/// </summary>
	public void UnlockToggles()
	{
		this.togglesLocked = false;
		if (this._toggleUpdateRequested)
		{
			this.UpdateToggles();
			this.CheckToStart();
		}
		this.ClearPendingTogglesUpdate();
	}

	public void ClearPendingTogglesUpdate()
	{
		this._toggleUpdateRequested = false;
	}

	private bool _toggleUpdateRequested;

	/// <summary>
	/// While locked this only records that an update is pending. Otherwise each state flag drives a
	/// pair of lists: the first gets the flag, the second its negation.
	/// </summary>
	public void UpdateToggles()
	{
		if (this.togglesLocked)
		{
			this._toggleUpdateRequested = true;
			return;
		}
		bool newState = this.available;
		foreach (GameObject toggle in this._toggles.enabledWhileForgeAvailable)
		{
			toggle.SetActive(newState);
		}
		foreach (GameObject toggle in this._toggles.enabledWhileForgeOccupied)
		{
			toggle.SetActive(!newState);
		}
		newState = this.oreForging;
		foreach (GameObject toggle in this._toggles.enabledWhileOreForging)
		{
			toggle.SetActive(newState);
		}
		foreach (GameObject toggle in this._toggles.enabledWhileOreNotForging)
		{
			toggle.SetActive(!newState);
		}
		newState = this.oreMelted;
		foreach (GameObject toggle in this._toggles.enabledWhileOreMelted)
		{
			toggle.SetActive(newState);
		}
		foreach (GameObject toggle in this._toggles.enabledWhileOreNotMelted)
		{
			toggle.SetActive(!newState);
		}
		newState = this.overheating;
		foreach (GameObject toggle in this._toggles.enabledWhileOverHeating)
		{
			toggle.SetActive(newState);
		}
		foreach (GameObject toggle in this._toggles.enabledWhileNotOverHeating)
		{
			toggle.SetActive(!newState);
		}
		newState = this.meltingDown;
		foreach (GameObject toggle in this._toggles.enabledWhileMeltingDown)
		{
			toggle.SetActive(newState);
		}
		foreach (GameObject toggle in this._toggles.enabledWhileNotMeltingDown)
		{
			toggle.SetActive(!newState);
		}
	}

	private void OnItemPlacedInForge(ItemData item, int quantity)
	{
		// OnEnable() subscribed, so check whether this loaded up ready to
		// forge.
		this.CheckToStart();
		this.UpdateToggles();
	}

	private void OnItemPlacedInCoalContainer(ItemData coal, int amountOfCoal)
	{
		// check now whether there is enough coal to start forging the loaded ore
		this.CheckToStart();
		this.UpdateToggles();
	}

	/// <summary>
	/// Shared completion handler for both sequences; it tells them apart by reference and
	/// unsubscribes from the one that finished, so each subscription is handled once.
	/// </summary>
	private void OnSequenceCompletedCallback(PlaySequence sequence)
	{
		if (sequence == this._components.loadOreSequence)
		{
			// allow the sequence to load the ore, then start forging
			if (this.activeTransformation == null && !this._components.oreContainer.IsEmpty())
			{
				// The guard above keeps GetItems()[0] valid and stops a running transformation
				// from being replaced.
				this.StartForging(_components.oreContainer.GetItems()[0].Item);
			}
			this._components.loadOreSequence.SequenceCompleted -= this.OnSequenceCompletedCallback;
		}
		if (sequence == this._components.depositIngotSequence)
		{
			// remove all the ore if there was more than one stack
			int quantity = this._components.oreContainer.GetItemCount(this.activeTransformation.ore);
			int output = quantity;
			if (_isUpgraded)
			{
				// The multiplier is truncated to int first: 3 ore with a multiplier of 2 give 6
				// ingots, but 1.5 truncates to 1 and gives 3.
				output *= (int)this._components.upgradedOutputMultiplier.GetValue();
			}
			// add the ingot(s) to the output inventory
			this._components.outputInventory.AddItem(this._currentData.ingotForged, output, false);
			this._components.oreContainer.RemoveItem(this.activeTransformation.ore, quantity, false);
			// remove the consumed coal from the coal container
			if (!this._components.coalContainer.IsEmpty())
			{
				ItemData coal = this._components.coalContainer.GetItems()[0].Item;
				// Removes coalConsumed of the first coal stack's item, however many ore were
				// smelted.
				this._components.coalContainer.RemoveItem(coal, this._currentData.coalConsumed, false);
			}
			// clear the transformation reference
			this.activeTransformation = null;
			// send the event that the player crafted new items (for statistics).
			GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, 
				new CraftItemsGameEventParams( GameUtil.PlayerObject.GetComponent<Character>(), this._currentData.ingotForged, 1));
			this.UpdateToggles();
			this._components.depositIngotSequence.SequenceCompleted -= this.OnSequenceCompletedCallback;
		}
	}

	/// <summary>
	/// Starts only the load sequence; the transformation itself begins in StartForging once that
	/// sequence completes. A lock defers the attempt until UnlockToggles.
	/// </summary>
	private void CheckToStart()
	{
		if (this._components.oreContainer.IsEmpty())
		{
			return;
		}
		SmelterMinigameData data = this._components.oreContainer.GetItems()[0].Item.GetData<SmelterMinigameData>();
		if (this._components.coalContainer.IsEmpty() || this._components.coalContainer.GetItems()[0].Quantity < data.coalConsumed)
		{
			return;
		}
		if (this.togglesLocked)
		{
			this._toggleUpdateRequested = true;
			return;
		}
		if (this._components.screenShakes != null && this._components.screenShakes.Count > 0 &&
		          this._components.seeInsideMask.InsideManagers != null
								&& this._components.seeInsideMask.InsideManagers.Count > 0)
		{
			// Each player-controlled occupant alternates this between its own id and -1: one
			// occupant leaves its id, two leave -1, which disables rumble.
			int playerId = -1;

			foreach (var inside in this._components.seeInsideMask.InsideManagers)
			{
				var playerInside = inside._controller as PlayerController;
				if (playerInside != null && playerInside.IsPlayerControlled())
				{
					if (playerId == -1)
					{
						playerId = playerInside._playerId;
					}
					else
					{
						//multiple players are inside, no rumble in this case
						playerId = -1;
					}
				}
			}

			foreach (var screenShake in this._components.screenShakes)
			{
				screenShake.PlayerIdForRumble = playerId;
			}
		}
		// play the sequence to load the ore
		this._components.loadOreSequence.SequenceCompleted += this.OnSequenceCompletedCallback;
		// The handler is attached before the sequence object is activated so its completion cannot
		// be missed.
		this._components.loadOreSequence.gameObject.SetActive(true);
	}

	private void OnItemRemovedFromForge(ItemData item, int quantity)
	{
		// if there is an active transformation, it is no longer possible since the
		// item being removed is fundamental to its operation. The player is assumed
		// to want to change which ore they are transforming. Cancel transformation.
		if (this.activeTransformation != null && !this.activeTransformation.completed && !this.activeTransformation.cancelled)
		{
			this.activeTransformation.Cancel();
		}
		// Also clears a transformation that was already cancelled, freeing the forge for the next
		// CheckToStart.
		if (this.activeTransformation != null && this.activeTransformation.cancelled)
		{
			this.activeTransformation = null;
			this.UpdateToggles();
		}
	}

	private void StartForging(ItemData item)
	{
		// a current transformation can be assumed stale, as it should have also been
		// canceled in OnItemRemovedFromForge(). Regardless, discard existing refs.
		this._currentData = item.GetData<SmelterMinigameData>();
		// _currentData is overwritten before this check, so ore without smelter data leaves it
		// null and no transformation starts.
		if (this._currentData == null)
		{
			return;
		}
		this.activeTransformation = new SmelterTransformation(item);
		this.activeTransformation.TransformationCompleted += this.OnTransformationCompleted;
		this.activeTransformation.TransformationCanceled += this.OnTransformationCancelled;
		this.activeTransformation.TransformationStarted += this.OnTransformationStarted;
		this.activeTransformation.StartTransformation(this);
		this.UpdateToggles();
	}

	/// <summary>
	/// Shows the ore's forging range on the bound indicators and hands its bellows rates to the
	/// minigame.
	/// </summary>
	private void OnTransformationStarted()
	{
		if (this._currentData != null)
		{
			this._components.heatLowerBoundIndicator.SetProgress(this._currentData.forgingHeatRange.start);
			this._components.heatUpperBoundIndicator.SetProgress(this._currentData.forgingHeatRange.end);
			this._components.smelterMinigame.bellowHeatGainRate = this._currentData.bellowsHeatGainRate;
			this._components.smelterMinigame.heatLossRate = this._currentData.bellowsHeatLossRate;
		}
	}

	/// <summary>
	/// Zeroing the gain rate stops the bellows adding heat once no melt is in progress; the loss
	/// rate is left as it was.
	/// </summary>
	private void OnTransformationCancelled()
	{
		this._components.heatLowerBoundIndicator.SetProgress(0.0f);
		this._components.heatUpperBoundIndicator.SetProgress(0.0f);
		this._components.smelterMinigame.bellowHeatGainRate = 0.0f;
		this.UpdateToggles();
	}

	private void OnTransformationCompleted()
	{
		this._components.heatLowerBoundIndicator.SetProgress(0.0f);
		this._components.heatUpperBoundIndicator.SetProgress(0.0f);
		this._components.smelterMinigame.bellowHeatGainRate = 0.0f;
		this.UpdateToggles();
	}

	/// <summary>
	/// For a running transformation, sorts heat into inside, above or below the forging range and
	/// changes the time scale and toggles only on a transition; then handles completion and drives
	/// the progress indicator.
	/// </summary>
	private void Update()
	{
		if (this._currentData != null && this.activeTransformation != null && this.activeTransformation.running)
		{
			if (this._currentData.forgingHeatRange.Contains(this._components.smelterMinigame.currentHeat))
			{
				if (this._timerStarted)
				{
					this._timerStarted = false;
				}
				if (this.activeTransformation.timeScale != 1.0f)
				{
					this.activeTransformation.timeScale = 1.0f;
					this.UpdateToggles();
				}
			}
			else if (this._currentData.forgingHeatRange.end < this._components.smelterMinigame.currentHeat)
			{
				// Above the range a zero scale holds progress where it is while the overheat timer
				// runs.
				if (this.activeTransformation.timeScale != 0.0f)
				{
					this.activeTransformation.timeScale = 0.0f;
					this.UpdateToggles();
				}
				if (!this._timerStarted)
				{
					// Overheat timing uses normal time, unlike the game-time save stamp.
					this._colorBeforeMeltdown = this._components.progressIndicator.GetColor();
					this._overheatingStart = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
					this._timerStarted = true;
				}
				else if (GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) > this._overheatingStart + this._currentData.timeBeforeMeltdown)
				{
					// overheated for too long, melt down
					float timeLeft = this._components.smelterMinigame.currentHeat / this._components.smelterMinigame.ventingLossRate;
					// use calculations to ensure completion as long as progress indicator maintains heat
					this._meltdownProgressLossRate = this._components.progressIndicator.GetProgress() / timeLeft;
					this._components.smelterMinigame.heatLossRate = this._components.smelterMinigame.ventingLossRate;
					this._meltingDown = true;
					// The transformation is dropped without Cancel, so the ore stays in the
					// container and forging restarts on it once the bar is empty.
					this.activeTransformation = null;
					this.UpdateToggles();
				}
			}
			else
			{
				// below the forging range, the transformation always cools
				if (this.activeTransformation.timeScale >= 0.0f)
				{
					if (this._timerStarted)
					{
						this._timerStarted = false;
					}
					float scale = -this._currentData.coolingRate / this._currentData.meltingRate;
					this.activeTransformation.timeScale = scale;
					this.UpdateToggles();
				}
			}
		}
		// The activeSelf check keeps this from subscribing again every frame while the deposit
		// sequence plays; switching heat loss to the venting rate cools the forge meanwhile.
		if (this.activeTransformation != null && this.activeTransformation.completed && !this._components.oreContainer.IsEmpty() && this._currentData != null 
			&& !this._components.depositIngotSequence.gameObject.activeSelf)
		{
			// play the sequence to deposit the ingot(s)
			this._components.depositIngotSequence.SequenceCompleted += this.OnSequenceCompletedCallback;
			this._components.depositIngotSequence.gameObject.SetActive(true);
			this._components.smelterMinigame.heatLossRate = this._components.smelterMinigame.ventingLossRate;
			this.UpdateToggles();
		}
		if (this.activeTransformation != null)
		{
			this._components.progressIndicator.SetProgress(this.activeTransformation.progress);
		}
		else
		{
			// Without a transformation the bar drains, at the meltdown rate until it is empty,
			// which then restarts forging directly on the remaining ore without the load sequence,
			// and otherwise at progressVentRate.
			if (this._meltingDown)
			{
				if (this._components.progressIndicator.GetProgress() <= 0.0f)
				{
					this._meltingDown = false;
					this._timerStarted = false;
					if (!this._components.oreContainer.IsEmpty())
					{
						this.StartForging(_components.oreContainer.GetItems()[0].Item);
					}
					this.UpdateToggles();
				}
				else
				{
					float main = this._components.progressIndicator.GetProgress() - this._meltdownProgressLossRate * Time.deltaTime;
					// Clamping at zero lets the next frame see an empty bar and end the meltdown.
					this._components.progressIndicator.SetProgress(Mathf.Max(0.0f, main));
				}
			}
			else
			{
				float main = this._components.progressIndicator.GetProgress() - this._components.smelterMinigame.progressVentRate * Time.deltaTime;
				this._components.progressIndicator.SetProgress(Mathf.Max(0.0f, main));
			}
		}
	}
	/// <summary>
	/// Inspector-assigned scene references; all but screenShakes and the inside-manager list are
	/// read without null checks and must be set.
	/// </summary>
	[Serializable]
	public struct Components
	{
		public BaseProgressIndicator heatLowerBoundIndicator;
		public BaseProgressIndicator heatUpperBoundIndicator;
		public BaseProgressIndicator progressIndicator;
		public Inventory oreContainer;
		public Inventory outputInventory;
		public Inventory coalContainer;
		public SmelterMinigame smelterMinigame;
		public PlaySequence loadOreSequence;
		public PlaySequence depositIngotSequence;
		public BalanceDataProperty upgradedOutputMultiplier;
		public SeeInsideMask seeInsideMask;
		public List<ScreenShake> screenShakes;
	}
	
	/// <summary>
	/// The timestamp is game time; bellowLossRate is converted to normal time on load before the
	/// heat margin is divided by it.
	/// </summary>
	[Serializable]
	private struct SaveData
	{
		public SmelterTransformation transformation;
		public float timestamp;
		public float bellowHeat;
		public float bellowLossRate;
		public float bellowGainRate;
	}

	/// <summary>
	/// Each pair is switched by one property, in this order: available (occupied is its negation),
	/// oreForging, oreMelted, overheating and meltingDown.
	/// </summary>
	[Serializable]
	public struct Toggles
	{
		[Tooltip("These objects are enabled when there is ore in the forge")]
		public List<GameObject> enabledWhileForgeOccupied;
		[Tooltip("These objects are enabled when there is no ore in the forge")]
		public List<GameObject> enabledWhileForgeAvailable;
		[Tooltip("These objects are enabled when there is ore in the forge and the forge is currently above the ore's forging heat")]
		public List<GameObject> enabledWhileOreForging;
		[Tooltip("These objects are enabled when there is ore in the forge and the forge is currently below the ore's forging heat")]
		public List<GameObject> enabledWhileOreNotForging;
		[Tooltip("These objects are enabled when there is ore in the forge and it has finished melting")]
		public List<GameObject> enabledWhileOreMelted;
		[Tooltip("These objects are enabled when there is ore in the forge and it has not finished melting yet")]
		public List<GameObject> enabledWhileOreNotMelted;
		[Tooltip("These objects are enabled when the heat is too high for the current ore")]
		public List<GameObject> enabledWhileOverHeating;
		[Tooltip("These objects are enabled when the heat is NOT too high for the current ore")]
		public List<GameObject> enabledWhileNotOverHeating;
		[Tooltip("These objects are enabled when the device is melting down")]
		public List<GameObject> enabledWhileMeltingDown;
		[Tooltip("These objects are enabled when the device is NOT melting down")]
		public List<GameObject> enabledWhileNotMeltingDown;
	}
}
