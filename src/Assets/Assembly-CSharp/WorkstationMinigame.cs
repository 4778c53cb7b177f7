/*
 * Runs a forge workstation. Items in itemContainer pick a recipe from the recipe table, and a
 * change of recipe restarts a heating clock in game time. Once heating is over, an interaction
 * opens a hammering session with an Animator state machine. HitHammer adds forge progress and
 * strain, RegenerateStrain bleeds strain off, and RewardItemAndCycleNext spawns the reward,
 * consumes the inputs and picks the next recipe. Update keeps one ToggleTable active for the idle,
 * heating, ready or hammering state, and Serialize/Deserialize store the slot item names and
 * heating start time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class WorkstationMinigame : InteractionResponse, ISerializable
{
  public WorkstationMinigame.Parameters _parameters;
  public WorkstationMinigame.Components _components;
  public WorkstationMinigame.Toggles _toggles;
  public UnityEvent _onHitHammer;
  public UnityEvent _onMoveBar;
  public WorkstationMinigame.SaveData _data = new WorkstationMinigame.SaveData();
  /// <summary>
  /// The table currently switched on; it is null until the first SetToggle.
  /// </summary>
  private ToggleTable _activeTable;
  /// <summary>
  /// Sprite of the interacting character's everlight, tinted toward red by strain during hammering.
  /// </summary>
  private tk2dSprite _everlight;
  private Color _everlightStartColor;
  /// <summary>
  /// Set by the "MoveBar" animation event; while it is set, Update eases the blob toward
  /// blobLerpPosition.
  /// </summary>
  private bool _moveBar;
  /// <summary>
  /// Blob position at interaction start, restored when the session ends or a reward is given.
  /// </summary>
  private Vector2 _barStartPosition;
  /// <summary>
  /// When set, RewardItemAndCycleNext adds extra copies of the first reward item.
  /// </summary>
  private bool _isUpgraded;

  public float strain { get; private set; }

  public float swingTime { get; set; }

  public float swingProgress { get; set; }

  public float swingDuration { get; set; }

  public float forgeProgress { get; set; }

  public WorkstationRecipe currentMinigameRecipe { get; private set; }

  public float heatingTimeElapsed
  {
    get
    {
      // Game time since the heating clock started: start 100.0 and now 100.3 give 0.3. It is 0
      // when there is no recipe.
      return !(this.currentMinigameRecipe == null) ? GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - this._data.heatingTimeStart : 0.0f;
    }
  }

  public float heatingTimeRemaining
  {
    get
    {
      // Goes negative once heating is over: heatingTime 0.5 and elapsed 0.8 give -0.3.
      return !(this.currentMinigameRecipe == null) ? this.currentMinigameRecipe.heatingTime - this.heatingTimeElapsed : 0.0f;
    }
  }

  public bool isHeating
  {
    get
    {
      return this.currentMinigameRecipe != null && this.heatingTimeRemaining > 0.0f;
    }
  }

  private void Start()
  {
    // Picks the recipe without touching heatingTimeStart, so a start time already held in _data is
    // kept.
    if (!this._components.itemContainer.IsEmpty())
      this.currentMinigameRecipe = this._parameters.recipeTable.GetRecipe(this._components.itemContainer);
    this._components.itemContainer.ItemRemoved += new System.Action<ItemData, int>(this.ItemsRemoved);
    // Every table is switched off first, so UpdateToggles finds no active table and switches
    // exactly one on.
    this._toggles.togglesWhileIdle.ToggleOff();
    this._toggles.togglesWhileHeatingUp.ToggleOff();
    this._toggles.togglesWhileReady.ToggleOff();
    this._toggles.togglesWhileHammering.ToggleOff();
    this._toggles.toggleOnStart.ToggleOff();
    this.UpdateToggles();
  }

  protected override void OnDisable()
  {
    this._components.itemContainer.ItemRemoved -= new System.Action<ItemData, int>(this.ItemsRemoved);
    this.StopAllCoroutines();
    base.OnDisable();
  }

  public void Upgrade()
  {
    this._isUpgraded = true;
  }

  public void RemoveUpgrade()
  {
    this._isUpgraded = false;
  }

  public void ItemCommited()
  {
    this.UpdateWarmingTimer();
  }

  private void ItemsRemoved(ItemData item, int quantity)
  {
    this.UpdateWarmingTimer();
  }

  private IEnumerator TimerCoroutine()
  {
    while (true)
    {
      if (this.currentMinigameRecipe != null && this._components.timerDial != null && this.isHeating)
      {
        // One full turn over the heating time: 0.25 of 0.5 s elapsed gives 180 degrees.
        this._components.timerDial.localEulerAngles = new Vector3(0.0f, 0.0f, this.heatingTimeElapsed / this.currentMinigameRecipe.heatingTime * 360f);
        yield return null;
      }
      else
        break;
    }
    if (this._components.timerDial != null)
      this._components.timerDial.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
  }

  /// <summary>
  /// Acts only when the container's recipe changes. A new recipe restarts the heating clock and a
  /// null one keeps the old start. Either way a timer coroutine starts, which with no recipe just
  /// zeroes the dial.
  /// </summary>
  private void UpdateWarmingTimer()
  {
    WorkstationRecipe recipe = this._parameters.recipeTable.GetRecipe(this._components.itemContainer);
    if (!(recipe == this.currentMinigameRecipe))
    {
      if (recipe != null)
        this._data.heatingTimeStart = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
      this.currentMinigameRecipe = recipe;
      this.StartCoroutine(this.TimerCoroutine());
    }
  }

  private void Update()
  {
    if (this.isHeating)
    {
      // Fraction of heating done: 0.3 of 0.5 s gives 0.6. The indicator is optional.
      this._components.optionalHeatingProgressIndicator?.SetProgress(this.heatingTimeElapsed / this.currentMinigameRecipe.heatingTime);
    }
    else
    {
      if (this.running && this.currentMinigameRecipe != null)
      {
        // Once progress reaches the success value, the glow eases back to its start colour at 0.2
        // of frame time. Before that it blends toward red by the strain fraction every frame:
        // strain 5 of 10 moves it halfway each frame.
        if (this.forgeProgress >= this.currentMinigameRecipe.craftSuccessfulValue)
          this._everlight.color = Color.Lerp(this._everlight.color, this._everlightStartColor, Time.deltaTime * 0.2f);
        else
          this._everlight.color = Color.Lerp(this._everlight.color, Color.red, Mathf.Clamp01(this.strain / this._parameters.maxHammerStrain));
        if (this._moveBar)
          this._components.blob.transform.position = (Vector3) Vector2.Lerp((Vector2) this._components.blob.transform.position, (Vector2) this._components.blobLerpPosition.position, Time.deltaTime * 2f);
      }
    }
    this.UpdateToggles();
  }

  /// <summary>
  /// Priority order is hammering, then no recipe (idle), then heating, then ready.
  /// </summary>
  private void UpdateToggles()
  {
    if (this.running)
      this.SetToggle(this._toggles.togglesWhileHammering);
    else if (this.currentMinigameRecipe == null)
      this.SetToggle(this._toggles.togglesWhileIdle);
    else if (this.isHeating)
      this.SetToggle(this._toggles.togglesWhileHeatingUp);
    else
      this.SetToggle(this._toggles.togglesWhileReady);
  }

  private void SetToggle(ToggleTable table)
  {
    if (table == this._activeTable)
      return;
    // The first call switches the table on directly; later calls let the old table transition to
    // the new one.
    if (this._activeTable == null)
      table.ToggleOn();
    else
      this._activeTable.TransitionTo(table);
    this._activeTable = table;
  }

  protected override void OnInteractionStart()
  {
    // Routes rumble for every listed shake to the interacting player, but only when its controller
    // is a PlayerController.
    if (this._components.screenShakes != null && this._components.screenShakes.Count > 0)
    {
      PlayerController controller = this.interactingCharacter._controller as PlayerController;
      if (controller != null)
      {
        foreach (ScreenShake screenShake in this._components.screenShakes)
          screenShake.PlayerIdForRumble = controller._playerId;
      }
    }
    this._barStartPosition = (Vector2) this._components.blob.transform.position;
    this._components.stateMachine.enabled = true;
    this.strain = 0.0f;
    this.forgeProgress = 0.0f;
    this._moveBar = false;
    this.currentMinigameRecipe = this._parameters.recipeTable.GetRecipe(this._components.itemContainer);
    // With no craftable recipe the interaction ends at once, before any animator handlers are
    // attached.
    if (this.currentMinigameRecipe == null)
    {
      this.InteractEnd();
    }
    else
    {
      this.interactingCharacter._animator.AnimationEventTriggered += new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int, string>(this.OnAnimationEvent);
      this.interactingCharacter._animator.NewAnimationStarted += new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>(this.OnAnimationStarted);
      // Records the glow colour so that Update can ease back to it after a success.
      this._everlight = this.interactingCharacter._everlight.GetComponent<tk2dSprite>();
      this._everlightStartColor = this._everlight.color;
      this._toggles.toggleOnStart.ToggleOn();
      this.UpdateProgressIndicators();
    }
  }

  protected override void OnInteractionEnd()
  {
    // Releases the Lock taken when the "Smithy_Success" clip starts.
    this.Unlock();
    this.interactingCharacter._animator.AnimationEventTriggered -= new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int, string>(this.OnAnimationEvent);
    this.interactingCharacter._animator.NewAnimationStarted -= new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>(this.OnAnimationStarted);
    this._components.blob.SetActive(false);
    // Resets the blob to its first sprite, so blobSprites must not be empty.
    this._components.blobSprite.sprite = this._components.blobSprites[0];
    this._components.blob.transform.position = (Vector3) this._barStartPosition;
    this._moveBar = false;
    // The glow's current colour becomes the start colour for the next session.
    if (this._everlight != null)
      this._everlightStartColor = this._everlight.color;
    this._components.stateMachine.SetTrigger("Reset");
    this._components.stateMachine.enabled = false;
    // Re-picks the recipe from what is left in the container, so the indicators and toggles match
    // it.
    this.currentMinigameRecipe = this._parameters.recipeTable.GetRecipe(this._components.itemContainer);
    this.UpdateProgressIndicators();
    this._toggles.toggleOnStart.ToggleOff();
  }

  private void OnAnimationEvent(
    tk2dSpriteAnimator animator,
    tk2dSpriteAnimationClip clip,
    int eventInfo,
    string eventName)
  {
    // HideRope and ShowRope swap rope and water visibility, and MoveBar starts the blob moving.
    // Smithy_Success detaches this handler, so later events in the session are ignored.
    if (eventName == "HideRope")
    {
      this._components.rope.SetActive(false);
      this._components.water.SetActive(true);
    }
    else if (eventName == "ShowRope")
    {
      this._components.rope.SetActive(true);
      this._components.water.SetActive(false);
    }
    if (eventName == "MoveBar")
    {
      this._moveBar = true;
      this._onMoveBar.Invoke();
    }
    if (!(eventName == "Smithy_Success"))
      return;
    this.interactingCharacter._animator.AnimationEventTriggered -= new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int, string>(this.OnAnimationEvent);
  }

  private void OnAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
  {
    // When the success clip begins, the station is locked and this handler detaches, so it acts
    // once per session.
    if (!(clip.name == "Smithy_Success"))
      return;
    this.Lock();
    this.interactingCharacter._animator.NewAnimationStarted -= new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>(this.OnAnimationStarted);
  }

  public void HitHammer(float swingTime)
  {
    if (this.currentMinigameRecipe == null)
      return;
    WorkstationMinigame.HammerHit hammerHit = null;
    // Keeps the last entry, in list order, whose threshold fraction of swingDuration is below
    // swingTime. With duration 1 and entries 0, 0.5 and 0.8, a swingTime of 0.6 selects 0.5. At
    // least one entry must qualify for every swing; an entry at 0 covers any positive swing time.
    foreach (WorkstationMinigame.HammerHit candidateHit in this._parameters.damagePerSwingTime)
    {
      if ((double) swingTime > (double) candidateHit.swingTimePercentage * (double) this.swingDuration)
        hammerHit = candidateHit;
    }
    this.forgeProgress += hammerHit.damage;
    // Hit strain is scaled by the recipe (3 × 1.5 adds 4.5) and then capped at maxHammerStrain.
    this.strain += hammerHit.strain * this.currentMinigameRecipe.strainMultiplier;
    if (this.strain >= this._parameters.maxHammerStrain)
      this.strain = this._parameters.maxHammerStrain;
    // Turning the shake object off and on makes Unity run its disable and enable again on every
    // hit, even if it was already active.
    this._components.screenShake.gameObject.SetActive(false);
    this._components.screenShake.gameObject.SetActive(true);
    this.UpdateProgressIndicators();
    this._onHitHammer.Invoke();
  }

  public void RegenerateStrain()
  {
    // Subtracts a fixed amount per call and never goes below zero: 0.01 - 0.02 gives 0.
    this.strain -= this._parameters.strainRegeneration;
    if (this.strain < 0.0f)
      this.strain = 0.0f;
    this.UpdateProgressIndicators();
  }

  public void RewardItemAndCycleNext()
  {
    this._moveBar = false;
    this._components.blob.SetActive(false);
    this._components.blob.transform.position = (Vector3) this._barStartPosition;
    // currentMinigameRecipe must be set on entry.
    List<ItemData> itemDatas = this.currentMinigameRecipe.reward.GetItemDatas();
    if (this._isUpgraded && itemDatas.Count > 0)
    {
      ItemData itemData = itemDatas[0];
      // An upgrade adds whole extra copies of the first item. Two items at multiplier 1.5 give
      // (int)3.0 - 2 = 1 extra, and three give (int)4.5 - 3 = 1. A multiplier under 1 gives a
      // negative count and no extras.
      int extraItemCount = (int) ((float) itemDatas.Count * (float) this._parameters.upgradeYieldMultiplier) - itemDatas.Count;
      for (int index = 0; index < extraItemCount; ++index)
        itemDatas.Add(itemData);
    }
    this._components.itemSpawner.SpawnGroup(itemDatas);
    GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, (IGameEventParams) new CraftItemsGameEventParams(this.interactingCharacter, itemDatas));
    // One unit is removed per required entry, so a recipe that lists an item twice takes two.
    foreach (ItemData requiredItem in this.currentMinigameRecipe._requiredItems)
      this._components.itemContainer.RemoveItem(requiredItem, 1, false);
    this.forgeProgress = 0.0f;
    this.strain = 0.0f;
    this.UpdateProgressIndicators();
    // The blob reappears only if the remaining items still form a recipe.
    this.currentMinigameRecipe = this._parameters.recipeTable.GetRecipe(this._components.itemContainer);
    if (!(this.currentMinigameRecipe != null))
      return;
    this._components.blob.SetActive(true);
  }

  public void UpdateProgressIndicators()
  {
    if (this._components.optionalHitsProgressIndicator != null)
    {
      if (this.currentMinigameRecipe == null)
        this._components.optionalHitsProgressIndicator.SetProgress(0.0f);
      else
        this._components.optionalHitsProgressIndicator.SetProgress(Mathf.Clamp01(this.forgeProgress / this.currentMinigameRecipe.craftSuccessfulValue));
    }
    if (this._components.optionalStrainProgressIndicator != null)
    {
      if (this.currentMinigameRecipe == null)
        this._components.optionalStrainProgressIndicator.SetProgress(0.0f);
      else
        this._components.optionalStrainProgressIndicator.SetProgress(Mathf.Clamp01(this.strain / this._parameters.maxHammerStrain));
    }
    if (!(this.currentMinigameRecipe != null))
      return;
    // The blob sprite index is progress scaled over the sprite count, rounded and clamped. With 11
    // sprites, success 30 and progress 12, this gives 4.4 and index 4.
    int index = Mathf.RoundToInt(Mathf.Clamp(this.forgeProgress * (float) this._components.blobSprites.Count / this.currentMinigameRecipe.craftSuccessfulValue, 0.0f, (float) (this._components.blobSprites.Count - 1)));
    // The last sprite is kept for completion. Progress 28 gives 10.27, rounded to 10 (the last),
    // so it drops to 9. This needs at least two sprites.
    if (this.forgeProgress < this.currentMinigameRecipe.craftSuccessfulValue && index == this._components.blobSprites.Count - 1)
      index = this._components.blobSprites.Count - 2;
    this._components.blobSprite.sprite = this._components.blobSprites[index];
  }

  public byte[] Serialize()
  {
    if (this._data == null)
      this._data = new WorkstationMinigame.SaveData();
    List<string> itemNames = new List<string>();
    // Writes one name per container slot in slot order, with an empty string for an empty slot, so
    // Deserialize can rebuild the same layout.
    foreach (ItemStack stack in this._components.itemContainer.GetItems())
    {
      if (stack == null)
      {
        itemNames.Add(string.Empty);
      }
      else
      {
        StringBuilder stringBuilder = new StringBuilder(stack.Item.name);
        itemNames.Add(stringBuilder.ToString());
      }
    }
    this._data.itemsInContainer = itemNames;
    return DataSerializer.Serialize<WorkstationMinigame.SaveData>(this._data);
  }

  public void Deserialize(byte[] data)
  {
    this._data = DataSerializer.Deserialize<WorkstationMinigame.SaveData>(data);
    if (this._data == null)
      this._data = new WorkstationMinigame.SaveData();
    // Item assets are looked up by name, with null kept for empty slots. The list is used only to
    // choose the recipe.
    List<ItemData> containerItems = new List<ItemData>();
    if (this._data.itemsInContainer != null)
    {
      for (int index = 0; index < this._data.itemsInContainer.Count; ++index)
      {
        if (this._data.itemsInContainer[index] != string.Empty)
          containerItems.Add(GameUtil.DataManager.GetItemData(this._data.itemsInContainer[index]));
        else
          containerItems.Add(null);
      }
    }
    this.currentMinigameRecipe = this._parameters.recipeTable.GetRecipe((IEnumerable<ItemData>) containerItems);
  }

  public void NewSerializable()
  {
    this._data = new WorkstationMinigame.SaveData();
  }

  [System.Serializable]
  public class Parameters
  {
    public float strainRegeneration = 0.02f;
    /// <summary>
    /// Ceiling for strain, and the denominator for the strain indicator and the glow tint.
    /// </summary>
    public float maxHammerStrain = 10f;
    public WorkstationRecipeTable recipeTable;
    public BalanceDataProperty upgradeYieldMultiplier;
    /// <summary>
    /// Thresholds are fractions of swingDuration; HitHammer chooses one entry per swing.
    /// </summary>
    public List<WorkstationMinigame.HammerHit> damagePerSwingTime = new List<WorkstationMinigame.HammerHit>();
  }

  [System.Serializable]
  public class Components
  {
    /// <summary>
    /// Sprites for forge progress, from start to complete. The constructor argument only sets
    /// capacity, so the list starts empty.
    /// </summary>
    public List<Sprite> blobSprites = new List<Sprite>(11);
    /// <summary>
    /// Every shake here gets the interacting player's id for rumble; only screenShake below is
    /// restarted per hit.
    /// </summary>
    public List<ScreenShake> screenShakes = new List<ScreenShake>();
    public Inventory itemContainer;
    public ScreenShake screenShake;
    public Animator stateMachine;
    public ItemSpawner itemSpawner;
    public BaseProgressIndicator optionalStrainProgressIndicator;
    public BaseProgressIndicator optionalHitsProgressIndicator;
    public BaseProgressIndicator optionalHeatingProgressIndicator;
    public Transform timerDial;
    public GameObject rope;
    public Transform blobLerpPosition;
    public GameObject blob;
    public SpriteRenderer blobSprite;
    public ParticleSystem hitSparks;
    public FX_LightFlare _hitGlow;
    public GameObject water;
  }

  [System.Serializable]
  public class Toggles
  {
    public ToggleTable togglesWhileIdle;
    public ToggleTable togglesWhileHeatingUp;
    public ToggleTable togglesWhileReady;
    public ToggleTable togglesWhileHammering;
    public ToggleTable toggleOnStart;
  }

  [System.Serializable]
  public class HammerHit
  {
    public float swingTimePercentage;
    public float damage;
    public float strain;
  }

  [System.Serializable]
  public class SaveData
  {
    /// <summary>
    /// Item asset names in slot order, with an empty string for an empty slot.
    /// </summary>
    public List<string> itemsInContainer;
    public float heatingTimeStart;
  }
}
