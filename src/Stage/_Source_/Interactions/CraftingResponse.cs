/*
 * Runs a crafting station, such as an oven or a shelf, where a character trades ingredients into
 * an input inventory. A committed trade matches those ingredients against a recipe table and
 * starts a CraftingTransformation. The transformation's callbacks drive progress visuals, audio,
 * toggled objects and outward events. Each completed stage puts its output into the output
 * inventory and makes that the inventory the trade handler shows. Emptying the output cancels the
 * transformation, reports the crafted items and switches back to the input. _activeTransformation,
 * _activeInventory and _exitAnimationPlaying are shared by nearly every method, and Initialize
 * must run again after a transformation is restored from outside.
 */
using System.Collections;
using System.Collections.Generic;
using Tayx.Graphy.Utils;
using UnityEngine;

public class CraftingResponse : InteractionResponse
{
	[System.Serializable]
    public struct Parameters
    {
        [Tooltip("If not null, random one will be used if the current inventory doesn't contain a valid recipe. I.e. Yucky food.")] public RecipeTable defaultRecipes;

		[Tooltip("The name of the animation to play on the character when crafting something")] public string usageAnimation;

		[Tooltip("The name of the animation to play on the character after successful crafting")] public string successAnimation;

		/// <summary>
		/// Replayed in OnTransformationStartedCallback when the interacting character is a Player;
		/// catSuccessSequences is used instead for an AdditionalPlayer, so these fire when crafting
		/// starts, not when it finishes.
		/// </summary>
		[Tooltip("The sequences to play when successful")] public List<PlaySequence> successSequences;
		[Tooltip("The sequences to play when successful")] public List<PlaySequence> catSuccessSequences;
    }

	[System.Serializable]
    public struct TechnicalParameters
    {
        [Tooltip("The recipe table for all available recipes at this location")] public RecipeTable recipeTable;

		[Tooltip("The trade handler for managing the trading")] public TradeHandler tradeHandler;

		[Tooltip("The inventory to get items out of for crafting")] public Inventory inputInventory;

		[Tooltip("The inventory to place items when crafting is finished")] public Inventory outputInventory;

        [Space(10)]
        [Header("Optional")]
		[Tooltip("The animator to play while something is being crafted")] public tk2dSpriteAnimator passiveAnimator;

		/// <summary>
		/// Update writes GetStageProgress into it every frame while a transformation exists;
		/// ResetVisuals sets it back to 0.
		/// </summary>
		[Tooltip("A progress indicator for the current stage progress.")] public BaseProgressIndicator stageProgressIndicator;

		[Tooltip("A progress indicator for the overall progress.")] public BaseProgressIndicator totalProgressIndicator;
		public AudioManager audioManager;
		/// <summary>
		/// TimerCoroutine rotates this around Z from 0 to 360 degrees over the first stage, then
		/// resets it to 0.
		/// </summary>
		public Transform _timerDial;
		/// <summary>
		/// Active only while TimerCoroutine is tracking stage 0, and deactivated once the stage
		/// moves on or the transformation is gone.
		/// </summary>
		public GameObject[] _enabledWithTimer;
		/// <summary>
		/// Set for a shelf. Size becomes the plain item count, only the first stack's item picks
		/// the recipe, and the craft time modifier is fixed at 1. No disable filters reach the
		/// trade handler, and the upgraded yield multiplier applies.
		/// </summary>
		public bool isShelf;
		/// <summary>
		/// Cast to float and multiplied into each stage's yield, but only when _isUpgraded and
		/// isShelf are both true.
		/// </summary>
		public BalanceDataProperty upgradedYieldMultiplier;
    }

	/// <summary>
	/// Object lists that UpdateToggles switches by state. On/off follows isOn, and crafting/not
	/// crafting follows whether a live transformation exists. Oven occupied/available follows
	/// whether _activeInventory holds items, and item cooked is active only once the transformation
	/// has passed stage 0.
	/// </summary>
	[System.Serializable]
    public struct GameObjectToggles
    {
        public List<GameObject> _enabledWhileOn;
        public List<GameObject> _enabledWhileOff;
        public List<GameObject> _enabledWhileCrafting;
        public List<GameObject> _enabledWhileNotCrafting;
        public List<GameObject> _enabledWhileOvenOccupied;
        public List<GameObject> _enabledWhileOvenAvailable;
        public List<GameObject> _enabledWhileItemCooked;
    }

	/// <summary>
	/// Sound names passed to audioManager; an empty or null name is skipped. AudioCoroutine maps
	/// them to stages: stage 0 starts the cooking and timer loops plus placeIngredient, stage 1
	/// ends the timer, and stage 2 swaps cooking for burning. takeOutFood plays when the
	/// transformation is cleared.
	/// </summary>
	[System.Serializable]
    public struct AudioParameters
    {
        public string cookingLoop;
		public string timerLoop;
		public string timerDone;
		public string placeIngredient;
		public string takeOutFood;
		public string burningLoop;
		public string burningStart;
    }
    
    public Parameters _parameters;

    public TechnicalParameters _technical;

    public GameObjectToggles _toggles;
	public AudioParameters _audioParameters;

    /// <summary>
    /// Non-null while AudioCoroutine runs; StartAudioAndDials uses it as a guard so the audio and
    /// timer coroutines are not started twice, and AudioCoroutine clears it itself on exit.
    /// </summary>
    private Coroutine _audioCoroutine;

	/// <summary>
	/// At most one disable filter per CookingProperty; the add and remove callbacks always take the
	/// old filter out of the trade handler before storing a replacement.
	/// </summary>
	private Dictionary<CookingProperty, CookingPropertiesFilter> _activeFilters = new Dictionary<CookingProperty, CookingPropertiesFilter>();

	private bool _isOn;

	/// <summary>
	/// The inventory the trade handler shows: the input until a stage completes, then the output,
	/// then the input again once the output is emptied.
	/// </summary>
	private Inventory _activeInventory;

	/// <summary>
	/// True from the start of the success animation until it completes; meanwhile UpdateToggles
	/// returns at once and trade callbacks do not end the interaction.
	/// </summary>
	private bool _exitAnimationPlaying;

	private string _returnToAnimation;

	/// <summary>
	/// Character credited in the ITEMS_CRAFTED event when the output is emptied; Craft sets it to
	/// the interacting character.
	/// </summary>
	private Character _cookingCharacter;

	/// <summary>
	/// Only read in OnStageCompletedCallback, where it scales shelf yields.
	/// </summary>
	private bool _isUpgraded;
	
    /// <summary>
    /// Setting raises TurnedOn or TurnedOff even when the value is unchanged, refreshes toggles,
    /// and then pauses or resumes an unfinished transformation, so crafting only advances while the
    /// station is on.
    /// </summary>
    public bool isOn
    {
        get
        {
            return _isOn;
        }
        set
        {
            _isOn = value;

            if (_isOn && TurnedOn != null)
            {
                TurnedOn();
            }
            if (!_isOn && TurnedOff != null)
            {
                TurnedOff();
            }
            UpdateToggles();
			// Resume only a paused transformation and Pause only an unpaused one, so repeated sets
			// of the same value do not pause or resume twice.
			if (_isOn && _activeTransformation != null && !_activeTransformation.completed && !_activeTransformation.cancelled && _activeTransformation.paused)
			{
				_activeTransformation.Resume();
			}
			else if (!_isOn && _activeTransformation != null && !_activeTransformation.completed && !_activeTransformation.cancelled && !_activeTransformation.paused)
			{
				_activeTransformation.Pause();
			}
        }
    }

    /// <summary>
    /// Null when nothing is queued. Craft replaces it, the input and output change callbacks clear
    /// it, and CraftingSaveState reads and restores it.
    /// </summary>
    public CraftingTransformation _activeTransformation { get; set; }

    public event System.Action TurnedOn;
    public event System.Action TurnedOff;

    public event System.Action<CraftingTransformation> TransformationStarted;
    public event System.Action<CraftingTransformation> TransformationCompleted;
    public event System.Action<CraftingTransformation> TransformationCancelled;
    /// <summary>
    /// The int is the index of the stage that just completed, as passed by the transformation's
    /// StageCompleted event.
    /// </summary>
    public event System.Action<CraftingTransformation, int> TransformationStageCompleted;

	/// <summary>
	/// A paused, completed or cancelled transformation reports false here if its running flag says
	/// so.
	/// </summary>
	public bool hasRunningActiveTransformation
	{
		get
		{
			return _activeTransformation != null && _activeTransformation.running;
		}
	}

    void Awake()
    {
        // Start runs Initialize after this, and Initialize may switch the field to the output
        // inventory for a restored transformation.
        _activeInventory = _technical.inputInventory;
    }

    void Start()
    {
        Initialize();
    }

	public void Upgrade()
	{
		_isUpgraded = true;
	}

	public void RemoveUpgrade()
	{
		_isUpgraded = false;
	}

	/// <summary>
	/// Called from Start and again from CraftingSaveState after a load. It hooks up a restored,
	/// unfinished transformation, picks the inventory to show and refreshes toggles.
	/// </summary>
	public void Initialize()
    {
        if (_activeTransformation != null && !_activeTransformation.cancelled && !_activeTransformation.completed)
        {
            _activeTransformation.StartProgress(this);
            // Removing before adding keeps each handler attached once, even though Initialize can
            // run more than once on the same transformation.
            _activeTransformation.TransformationStarted -= OnTransformationStartedCallback;
            _activeTransformation.TransformationCompleted -= OnTransformationCompletedCallback;
            _activeTransformation.TransformationCanceled -= OnTransformationCancelledCallback;
            _activeTransformation.StageCompleted -= OnStageCompletedCallback;

            _activeTransformation.TransformationStarted += OnTransformationStartedCallback;
            _activeTransformation.TransformationCompleted += OnTransformationCompletedCallback;
            _activeTransformation.TransformationCanceled += OnTransformationCancelledCallback;
            _activeTransformation.StageCompleted += OnStageCompletedCallback;
			StartAudioAndDials();
        }

        // Example: a restored transformation at stage 1 with a cooked item still in the output
        // makes the trade show the output, so the item can be taken out.
        if (_activeTransformation != null && _activeTransformation.currentStage > 0 && !_technical.outputInventory.IsEmpty())
        {
            _activeInventory = _technical.outputInventory;
        }
        
        UpdateToggles();
    }

	public void UpdateCookingCharacter(Character newCharacter)
	{
		this._cookingCharacter = newCharacter;
	}

	/// <summary>
	/// Skipped while the success animation plays, so objects keep their state until
	/// OnAnimationCompletedCallback refreshes them.
	/// </summary>
	public void UpdateToggles()
    {
		if (_exitAnimationPlaying)
		{
			return;
		}
        // A paused transformation still counts as crafting; only cancelled or completed ones do
        // not.
        bool isCrafting = _activeTransformation != null && !_activeTransformation.cancelled && !_activeTransformation.completed;
        if (isCrafting)
        {
            if (_technical.passiveAnimator != null) _technical.passiveAnimator.gameObject.SetActive(true);
            if (_technical.totalProgressIndicator != null) _technical.totalProgressIndicator.gameObject.SetActive(true);
            if (_technical.stageProgressIndicator != null) _technical.stageProgressIndicator.gameObject.SetActive(true);

            foreach (GameObject GO in _toggles._enabledWhileCrafting)
            {
                GO.SetActive(true);
            }
           
            foreach (GameObject GO in _toggles._enabledWhileNotCrafting)
            {
                GO.SetActive(false);
            }
           

            // currentStage above 0 means at least one stage has finished and produced output.
            if (_activeTransformation.currentStage > 0)
            {
                foreach (GameObject GO in _toggles._enabledWhileItemCooked)
                {
                    GO.SetActive(true);
                }
            }
            else
            {
                foreach (GameObject GO in _toggles._enabledWhileItemCooked)
                {
                    GO.SetActive(false);
                }
            }
		}
        else
        {
            if (_technical.passiveAnimator != null) _technical.passiveAnimator.gameObject.SetActive(false);
            if (_technical.totalProgressIndicator != null) _technical.totalProgressIndicator.gameObject.SetActive(false);
            if (_technical.stageProgressIndicator != null) _technical.stageProgressIndicator.gameObject.SetActive(false);
			

            foreach (GameObject GO in _toggles._enabledWhileCrafting)
            {
                GO.SetActive(false);
            }
           
            foreach (GameObject GO in _toggles._enabledWhileNotCrafting)
            {
                GO.SetActive(true);
            }
           
            foreach (GameObject GO in _toggles._enabledWhileItemCooked)
            {
                GO.SetActive(false);
            }
        }

        foreach (GameObject GO in _toggles._enabledWhileOn)
        {
            GO.SetActive(isOn);
        }
        foreach (GameObject GO in _toggles._enabledWhileOff)
        {
            GO.SetActive(!isOn);
        }
        // With no active inventory the occupied/available objects keep their current state.
        if (_activeInventory != null)
        {
			bool isOvenOccupied = !_activeInventory.IsEmpty();
            foreach (GameObject GO in _toggles._enabledWhileOvenOccupied)
            {
                GO.SetActive(isOvenOccupied);
            }
            foreach (GameObject GO in _toggles._enabledWhileOvenAvailable)
            {
                GO.SetActive(!isOvenOccupied);
            }
        }
    }

    void OnEnable()
    {
        // Paired one for one with the removals in OnDisable, so re-enabling does not stack
        // handlers.
        _technical.inputInventory.InventoryChanged += InputInventoryChangedCallback;
        _technical.outputInventory.InventoryChanged += OutputInventoryChangedCallback;

        _technical.inputInventory.ItemAdded += InputInventoryItemAddedCallback;
        _technical.inputInventory.ItemRemoved += InputInventoryItemRemovedCallback;
    }

    protected override void OnDisable()
    {
		base.OnDisable();

        _technical.inputInventory.InventoryChanged -= InputInventoryChangedCallback;
        _technical.outputInventory.InventoryChanged -= OutputInventoryChangedCallback;

        _technical.inputInventory.ItemAdded -= InputInventoryItemAddedCallback;
        _technical.inputInventory.ItemRemoved -= InputInventoryItemRemovedCallback;
    }

    /// <summary>
    /// Any earlier transformation is cancelled and replaced. Handlers are attached before Start, so
    /// events raised during Start reach this object. The new transformation is returned to the
    /// caller.
    /// </summary>
    public CraftingTransformation Craft(RecipeKnowledge recipe, int size, float craftTimeModifier)
    {
        if (_activeTransformation != null)
        {
            _activeTransformation.Cancel();
        }
        _activeTransformation = new CraftingTransformation(recipe, size, craftTimeModifier);

        _activeTransformation.TransformationStarted += OnTransformationStartedCallback;
        _activeTransformation.TransformationCompleted += OnTransformationCompletedCallback;
        _activeTransformation.TransformationCanceled += OnTransformationCancelledCallback;
        _activeTransformation.StageCompleted += OnStageCompletedCallback;

        _activeTransformation.Start(this);
		// Recorded after Start from the character currently interacting;
		// OutputInventoryChangedCallback credits this character later.
		this._cookingCharacter = interactingCharacter;
        return _activeTransformation;
    }

    public void ToggleOnOff()
    {
        isOn = !isOn;
    }

    /// <summary>
    /// Opens the trade on _activeInventory, so an interaction shows either the ingredients or the
    /// finished output. Clearing _exitAnimationPlaying lets trade callbacks end this interaction.
    /// </summary>
    protected override void OnInteractionStart()
    {
        if (!string.IsNullOrEmpty(_parameters.usageAnimation))
        {
            interactingCharacter._animator.Play(_parameters.usageAnimation);
        }
        _technical.tradeHandler.BeginTrade(interactingCharacter, _activeInventory);
        _technical.tradeHandler.TradeEnded += OnTradeEndedCallback;
        _technical.tradeHandler.TradeCommited += OnTradeCommitedCallback;
		interactingCharacter._animator.AnimationCompleted += OnAnimationCompletedCallback;
		_exitAnimationPlaying = false;
    }

    /// <summary>
    /// Unsubscribes everything OnInteractionStart attached, then cancels a trade that is still
    /// open.
    /// </summary>
    protected override void OnInteractionEnd()
    {
		interactingCharacter._animator.AnimationCompleted -= OnAnimationCompletedCallback;
		_technical.tradeHandler.TradeEnded -= OnTradeEndedCallback;
		_technical.tradeHandler.TradeCommited -= OnTradeCommitedCallback;
        if (_technical.tradeHandler.running)
        {
            _technical.tradeHandler.CancelTrade();
        }
    }

    /// <summary>
    /// Cooks only when the input has stacks, the input is the shown inventory and no live
    /// transformation exists. Example: stacks of 3 and 1 with itemValue 2 and 0.5 give size 6.5.
    /// Mathf.RoundToInt rounds that half to the even value 6, and the modifier is 4 quantities / 2
    /// stacks = 2.
    /// </summary>
    private void CheckForRecipeAndCook()
    {
		if (_technical.inputInventory.GetStackCount() == 0)
		{
			return;
		}
        if (_activeInventory == _technical.inputInventory)
        {
            if (_activeTransformation == null || _activeTransformation.completed || _activeTransformation.cancelled)
            {
				float size = 0f;
				var items = _technical.inputInventory.GetItems();
                int uniqueItems = 0;
				foreach (ItemStack stack in items)
				{
					if (_technical.isShelf)
					{
						size += stack.Quantity;
					}
					else
					{
						size += stack.Item.itemValue * stack.Quantity;
					}
					
                    // Sums the quantity across all stacks, so the modifier is the average stack
                    // size.
                    uniqueItems += stack.Quantity;
                }
				int roundedSize = Mathf.RoundToInt(size);
				float craftTimeModifier = (float) uniqueItems / (float) items.Count;
				RecipeKnowledge recipe = null;
				// A shelf picks its recipe from the first stack's item alone and ignores per-stack
				// crafting time.
				if (_technical.isShelf)
				{
					List<ItemData> inputs = new List<ItemData>();
					inputs.Add(_technical.inputInventory.GetItems()[0].Item);
					recipe = _technical.recipeTable.GetRecipeFor(inputs);
					craftTimeModifier = 1f;
				}
				else
				{
					recipe = _technical.recipeTable.GetRecipeFor(_technical.inputInventory.GetUniqueItems());
				}
                
                if (recipe != null)
                {
                    Craft(recipe, roundedSize, craftTimeModifier);
                }
                else
                {
                    // With no match and no default table nothing is crafted and the ingredients
                    // stay in the input.
                    if (_parameters.defaultRecipes != null)
                    {
                        Craft(_parameters.defaultRecipes._recipes[Random.Range(0, _parameters.defaultRecipes._recipes.Count)], roundedSize,
                            craftTimeModifier);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries to cook first. If that started a transformation with a success animation,
    /// _exitAnimationPlaying is now set and the interaction ends later from
    /// OnAnimationCompletedCallback instead.
    /// </summary>
    private void OnTradeCommitedCallback()
    {
		CheckForRecipeAndCook();
		if (running && !_exitAnimationPlaying)
		{
			InteractEnd();
		}
    }

    private void OnTradeEndedCallback()
    {
        if (running && !_exitAnimationPlaying)
        {
            InteractEnd();
        }
    }

	/// <summary>
	/// Polls the transformation's stage each frame and plays each stage's sounds once on entry. The
	/// -1 start makes the first pass always handle the current stage. When _activeTransformation
	/// becomes null the loop exits, stops every loop and plays takeOutFood. Stages above 2 play
	/// nothing.
	/// </summary>
	IEnumerator AudioCoroutine()
	{

		int currentStage = -1;
		while (true)
		{
			if (_activeTransformation == null)
			{
				break;
			}
			if (currentStage == _activeTransformation.currentStage)
			{
				// Only the unchanged-stage branch yields; after a stage change the loop re-checks
				// at once, finds the stage equal and yields then.
				yield return null;
			}
			else
			{
				currentStage = _activeTransformation.currentStage;
				switch (currentStage)
				{
					case 0:
						if (!string.IsNullOrEmpty(_audioParameters.cookingLoop))
						{
							_technical.audioManager.PlaySound(_audioParameters.cookingLoop);
						}
						if (!string.IsNullOrEmpty(_audioParameters.timerLoop))
						{
							_technical.audioManager.PlaySound(_audioParameters.timerLoop);
						}
						if (!string.IsNullOrEmpty(_audioParameters.placeIngredient))
						{
							_technical.audioManager.PlaySound(_audioParameters.placeIngredient);
						}
						break;
					case 1:
						if (!string.IsNullOrEmpty(_audioParameters.timerLoop))
						{
							_technical.audioManager.StopLoop(_audioParameters.timerLoop);
						}
						if (!string.IsNullOrEmpty(_audioParameters.timerDone))
						{
							_technical.audioManager.PlaySound(_audioParameters.timerDone);
						}
						break;
					case 2:
						if (!string.IsNullOrEmpty(_audioParameters.cookingLoop))
						{
							_technical.audioManager.StopLoop(_audioParameters.cookingLoop);
						}
						if (!string.IsNullOrEmpty(_audioParameters.burningLoop))
						{
							_technical.audioManager.PlaySound(_audioParameters.burningLoop);
						}
						if (!string.IsNullOrEmpty(_audioParameters.burningStart))
						{
							_technical.audioManager.PlaySound(_audioParameters.burningStart);
						}
						break;
				}
			}

		}
		if (!string.IsNullOrEmpty(_audioParameters.cookingLoop))
		{
			_technical.audioManager.StopLoop(_audioParameters.cookingLoop);
		}
		if (!string.IsNullOrEmpty(_audioParameters.timerLoop))
		{
			_technical.audioManager.StopLoop(_audioParameters.timerLoop);
		}
		if (!string.IsNullOrEmpty(_audioParameters.burningLoop))
		{
			_technical.audioManager.StopLoop(_audioParameters.burningLoop);
		}
		if (!string.IsNullOrEmpty(_audioParameters.takeOutFood))
		{
			_technical.audioManager.PlaySound(_audioParameters.takeOutFood);
		}
		// Clearing the handle lets StartAudioAndDials start a fresh pair of coroutines for the
		// next transformation.
		_audioCoroutine = null;
	}

	/// <summary>
	/// Rotates the dial in proportion to elapsed time over stage 0's adjusted required time,
	/// clamped at one full turn. It resets the dial and hides the timer objects once stage 0 ends,
	/// the transformation is gone or no dial is set.
	/// </summary>
	IEnumerator TimerCoroutine()
	{
		// First frame hack
		if (_activeTransformation != null && _technical._timerDial != null && _activeTransformation.currentStage == 0)
		{
			// Enabling before the loop shows the timer objects on the same frame the coroutine
			// starts.
			foreach (GameObject go in _technical._enabledWithTimer)
			{
				go.SetActive(true);
			}
		}
		while(true)
		{
			if (_activeTransformation == null || _technical._timerDial == null || _activeTransformation.currentStage != 0)
			{
				if (_technical._timerDial != null)
				{
					_technical._timerDial.localEulerAngles = new Vector3(0f, 0f, 0f);
				}
				foreach (GameObject go in _technical._enabledWithTimer)
				{
					go.SetActive(false);
				}
				break;
			}
			// Example: 30 elapsed of a required 60 gives 0.5, so 180 degrees; elapsed beyond the
			// required time stays at 360.
			_technical._timerDial.localEulerAngles = new Vector3(0f, 0f, Mathf.Min(1f, _activeTransformation.totalElapsedTime / _activeTransformation.GetAdjustedStageRequiredTime(0)) * 360f);
			yield return null;
		}
	}

	/// <summary>
	/// The timer coroutine is only started together with the audio one, so the single guard keeps
	/// both from running twice.
	/// </summary>
	private void StartAudioAndDials()
	{
		if (_audioCoroutine == null)
		{
			_audioCoroutine = StartCoroutine(AudioCoroutine());
			StartCoroutine(TimerCoroutine());
		}
	}

    /// <summary>
    /// Restarts the character type's sequences by deactivating and reactivating them. With a
    /// success animation it records the current clip, plays the animation, turns the station on and
    /// closes the trade, and OnAnimationCompletedCallback ends the interaction. Without one it
    /// turns on and ends at once. Listeners are told last.
    /// </summary>
    private void OnTransformationStartedCallback()
    {
        StartAudioAndDials();
		if (interactingCharacter._characterType == CharacterType.Player)
		{
			foreach (PlaySequence seq in _parameters.successSequences)
			{
				seq.gameObject.SetActive(false);
				seq.gameObject.SetActive(true);
			}
		}
		else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
		{
			foreach (PlaySequence seq in _parameters.catSuccessSequences)
			{
				seq.gameObject.SetActive(false);
				seq.gameObject.SetActive(true);
			}
		}
		
        if (!string.IsNullOrEmpty(_parameters.successAnimation))
        {
			_returnToAnimation = interactingCharacter._animator.CurrentClip.name;
			interactingCharacter._animator.Play(_parameters.successAnimation);
            _exitAnimationPlaying = true;
            // Turning on also resumes the transformation if it was paused.
            isOn = true;
            if (_technical.passiveAnimator != null)
            {
                _technical.passiveAnimator.Play();
            }
            _technical.tradeHandler.CancelTrade();
        }
        else
        {
            isOn = true;
            InteractEnd();
        }
        if (TransformationStarted != null)
        {
            TransformationStarted(_activeTransformation);
        }
    }

    /// <summary>
    /// Visuals go back to zero before listeners run, and toggles are refreshed after them.
    /// </summary>
    private void OnTransformationCompletedCallback()
    {
        ResetVisuals();
        if (TransformationCompleted != null)
        {
            TransformationCompleted(_activeTransformation);
        }
        UpdateToggles();
    }

    /// <summary>
    /// Toggles are refreshed only while an interaction is running.
    /// </summary>
    private void OnTransformationCancelledCallback()
    {
        ResetVisuals();
        if (TransformationCancelled != null)
        {
            TransformationCancelled(_activeTransformation);
        }
		if (running)
		{
			UpdateToggles();
		}
    }

    /// <summary>
    /// Clears both inventories, then puts this stage's output and yield in the output, so each
    /// stage replaces the last one's product. If these clears raised InventoryChanged,
    /// InputInventoryChangedCallback would cancel the transformation. The trade then switches to
    /// the output if it is open.
    /// </summary>
    private void OnStageCompletedCallback(int index)
    {
        _technical.inputInventory.ClearWithoutNotification();
        _technical.outputInventory.ClearWithoutNotification();
		int yield = _activeTransformation.GetYieldQuantity(index);
		if (_isUpgraded && _technical.isShelf)
		{
			// Example: a yield of 4 with a multiplier of 1.5 becomes 6.
			yield = Tayx.Graphy.Utils.NumString.G_FloatString.ToInt(yield * (float)_technical.upgradedYieldMultiplier);
		}
        _technical.outputInventory.AddItem(_activeTransformation.recipe._stages[index].output, yield, false);
        if (_activeInventory != _technical.outputInventory)
        {
            _activeInventory = _technical.outputInventory;
            if (_technical.tradeHandler.running)
            {
                _technical.tradeHandler.ChangeOtherInventory(_activeInventory);
            }
        }
        if (TransformationStageCompleted != null)
        {
            TransformationStageCompleted(_activeTransformation, index);
        }
    }

    /// <summary>
    /// Rebuilds the filter for the item's CookingProperty. The flag is true when the input now
    /// holds at least the container's max stack size of that item. On a shelf the filter is stored
    /// but never given to the trade handler.
    /// </summary>
    private void InputInventoryItemAddedCallback(ItemData item, int quantity)
    {
        CookingProperties cookingProperties = item.GetData<CookingProperties>();
        if (cookingProperties != null)
        {
            CookingProperty filterProp = cookingProperties.GetFilterProperty();
            if (_activeFilters.ContainsKey(filterProp))
            {
                _technical.tradeHandler.RemoveDisableFilter(_activeFilters[filterProp]);
            }
            _activeFilters[filterProp] = new CookingPropertiesFilter(item, (_technical.inputInventory.GetItemCount(item) >= ((Container)_technical.inputInventory)._maxStackSize), _technical.recipeTable);
			if (!_technical.isShelf)
			{
				_technical.tradeHandler.AddDisableFilter(_activeFilters[filterProp]);
			}
        }
        else
        {
            Debug.LogErrorFormat("ItemData {0} has no attached cooking properties, yet is used as an ingredient.", item.name);
        }
    }

    private void InputInventoryItemRemovedCallback(ItemData item, int quantity)
    {
        CookingProperties cookingProperties = item.GetData<CookingProperties>();
        if (cookingProperties != null)
        {
            CookingProperty filterProp = cookingProperties.GetFilterProperty();
            // The last unit of this item is gone, so its filter is dropped entirely instead of
            // being rebuilt.
            if (_technical.inputInventory.GetItemCount(item) == 0 && _activeFilters.ContainsKey(filterProp))
            {
                _technical.tradeHandler.RemoveDisableFilter(_activeFilters[filterProp]);
                _activeFilters.Remove(filterProp);
                return;
            }
            if (_activeFilters.ContainsKey(filterProp))
            {
                _technical.tradeHandler.RemoveDisableFilter(_activeFilters[filterProp]);
            }
            _activeFilters[filterProp] = new CookingPropertiesFilter(item, (_technical.inputInventory.GetItemCount(item) >= ((Container)_technical.inputInventory)._maxStackSize), _technical.recipeTable);
			if (!_technical.isShelf)
			{
				_technical.tradeHandler.AddDisableFilter(_activeFilters[filterProp]);
			}
        }
    }

    /// <summary>
    /// Any change to the input while a started transformation exists cancels and clears it, for
    /// example taking an ingredient out mid-cook.
    /// </summary>
    private void InputInventoryChangedCallback()
    {
        if (_activeTransformation != null && _activeTransformation.started)
        {
            _activeTransformation.Cancel();
            _activeTransformation = null;
		    if (running)
			{
				UpdateToggles();
			}
        }
    }
    
    /// <summary>
    /// Acts only when the shown output has just become empty. It cancels an unfinished
    /// transformation, returns to the input and may mark the recipe discovered. It reports the last
    /// completed stage's output, clears the transformation and points an open trade back at the
    /// input.
    /// </summary>
    private void OutputInventoryChangedCallback()
    {
        if (_technical.outputInventory.IsEmpty() && _activeInventory == _technical.outputInventory)
        {
            if (_activeTransformation != null && !_activeTransformation.completed)
            {
                _activeTransformation.Cancel();
            }
            _activeInventory = _technical.inputInventory;

            CheckAndUpdateKnowledgeStatus();
            if (_activeTransformation.currentStage > 0)
            {
                // Example: currentStage 2 means stage 1 finished last, so stage 1's output and
                // yield are reported.
                int stageThatWasCompleted = _activeTransformation.currentStage - 1;
                if (_cookingCharacter != null)
                {
                    GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(_cookingCharacter, _activeTransformation.recipe._stages[stageThatWasCompleted].output, _activeTransformation.GetYieldQuantity(stageThatWasCompleted)));
                }
            }
            _activeTransformation = null;

            

            if (_technical.tradeHandler.running)
            {
                _technical.tradeHandler.ChangeOtherInventory(_activeInventory);
            }
			if (running)
		    {
				UpdateToggles();
			}
        }
    }

	private void OnAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Only the success animation ends the interaction; other clips finishing are ignored.
		if (clip.name == _parameters.successAnimation)
		{
			_exitAnimationPlaying = false;
			UpdateToggles();
			InteractEnd();
		}
	}

    private void ResetVisuals()
    {
        if (_technical.passiveAnimator != null)
        {
            _technical.passiveAnimator.SetFrame(0);
            _technical.passiveAnimator.Stop();
        }
        if (_technical.stageProgressIndicator != null)
        {
            _technical.stageProgressIndicator.SetProgress(0);
        }
        if (_technical.totalProgressIndicator != null)
        {
            _technical.totalProgressIndicator.SetProgress(0);
        }
    }

    /// <summary>
    /// Discovery happens only when the output is taken at stage 1, that is, right after the first
    /// stage.
    /// </summary>
    private void CheckAndUpdateKnowledgeStatus()
    {
        if (_activeTransformation.currentStage == 1 && _activeTransformation.recipe.Status == KnowledgeStatus.UNDISCOVERED)
        {
            _activeTransformation.recipe.SetStatus(KnowledgeStatus.DISCOVERED, true);
        }
    }

    /// <summary>
    /// Progress keeps being written while a transformation exists, whether it is paused, completed
    /// or cancelled.
    /// </summary>
    void Update()
    {
        if (_technical.stageProgressIndicator != null && _activeTransformation != null)
        {
            _technical.stageProgressIndicator.SetProgress(_activeTransformation.GetStageProgress());
        }
        if (_technical.totalProgressIndicator != null && _activeTransformation != null)
        {
            _technical.totalProgressIndicator.SetProgress(_activeTransformation.GetTotalProgress());
        }
    }
}
