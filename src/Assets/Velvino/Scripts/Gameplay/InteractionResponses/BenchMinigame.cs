/*
 * Runs a sawing minigame at a workbench. An interaction opens a trade that fills a wood hopper,
 * and once the trade commits, each plank slides under a saw that the player steers up and down.
 * Each frame, Update moves the saw and plank, then CheckSawPositionAndScore compares the saw's
 * height with curves from the plank's BenchMinigameData: leaving the upper or lower bound fails
 * the cut, and staying within tolerance of the base curve raises a running accuracy average.
 * Success or failure spawns rewards from that average and consumes one wood item, then
 * BeginGameplay loads the next plank (at once on success, after the fail sequence on failure). An
 * empty hopper ends the interaction. Fields such as _started, _commited and the saw limits are set
 * in OnInteractionStart and reverted in OnInteractionEnd, while the hopper's stack count decides
 * which toggle objects are shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;

using Tayx.Graphy.Utils.NumString;

using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

/// <summary>
/// This script will control all the logic for the bench minigame,
/// </summary>
public class BenchMinigame : InteractionResponse
{
    /// <summary>
    /// Tuning values set in the inspector; sawRange, sawMoveSpeed and sawAcceleration are in world
    /// units, and _accuracyTolerance is compared against a vertical world distance.
    /// </summary>
    [System.Serializable]
    public struct Parameters
    {
        [Tooltip("How far the saw can move up and down")]
        public float sawRange;
        [Tooltip("The max speed at which the saw will move up and down")]
        public float sawMoveSpeed;
        [Tooltip("The acceleration at which the speed will adjust")]
        public float sawAcceleration;
        [Tooltip("The max distance away you can be from the cut line before it counts as missing it.")]
        public float _accuracyTolerance;
        /// <summary>
        /// Scales the count of the main reward in SpawnRewards, and only while the bench is
        /// upgraded and the learn condition holds.
        /// </summary>
        public BalanceDataProperty upgradeYieldMultiplier;
        public ConfigurableInput beginSawInput;
        public ConfigurableInput cancelInput;

        // Animations
        public string whileTradingAnimation;
        public string tradeCommitedAnimation;
    }

    /// <summary>
    /// Scene references the minigame drives; the plank, saw and woodRoot bounds and positions feed
    /// every scoring calculation.
    /// </summary>
    [System.Serializable]
    public struct Components
    {
        public TradeHandler tradeHandler;

        public SpriteRenderer plank;
        public SpriteRenderer plankPatternMask;
        public Transform plankEntryPoint;
        public Transform saw;
        public ParticleSystem sawdustParticles;
        public Inventory woodHopper;
        public ItemSpawner itemSpawner;
        public ItemCreator unlearntYield;
        public EventCondition learnCondition;
        public FX_LightFlare accuracyShine;
        public AnimationCurve accuracyShineOpacityCurve;

        public PlaySequence failSequence;

        /// <summary>
        /// The cut guide is rebuilt per plank from the pattern's base curve, and the marked guide
        /// receives a point-for-point copy of it.
        /// </summary>
        public SpriteShapeController spriteShapeCutGuide;
        public SpriteShapeController spriteShapeCutGuideMarked;
        public SpriteShapeController spriteShapeCutLine;
        public GameObject markedAreaMask;
        public Transform woodRoot;
        public GameObject _enableWhenInAccuracyZone;

        // Vfx
        public List<ScreenShake> screenShakes;
    }

    /// <summary>
    /// Parameters and Components are structs, so these fields hold their own copies of the values
    /// edited in the inspector.
    /// </summary>
    public BenchMinigame.Parameters _parameters;
    public BenchMinigame.Components _components;

    // Not in inspector
    private BenchMinigameData _currentData;

    /// <summary>
    /// Vertical limits for the saw, captured around its position at interaction start;
    /// HandleSawMovement clamps to them.
    /// </summary>
    private float _sawMaxY;
    private float _sawMinY;
    /// <summary>
    /// Incremental mean of per-frame accuracy samples (each 0 or 1) for the current plank; reset in
    /// BeginGameplay.
    /// </summary>
    private float _accuracyRunningAverage;
    private float _sampleCount;
    /// <summary>
    /// Set when the trade commits, so that a later TradeEnded does not end the interaction.
    /// </summary>
    private bool _commited;
    /// <summary>
    /// True only while a plank is actively being fed and cut; Update moves and scores nothing when
    /// it is false.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Chooses between the pattern sprite and the bounds sprite for the plank mask.
    /// </summary>
    private bool _showPreferedPath = true;
    /// <summary>
    /// True until the first in-bounds sample of a plank; it offsets the first marked zone by 0.5
    /// units.
    /// </summary>
    private bool _initialCut = true;

    // self set
    private Vector3 _sawStartPosition;
    private float _sawSpeed;
    /// <summary>
    /// Guards the one-time allocations in OnEnable so that re-enabling does not rebuild them.
    /// </summary>
    private bool _init;

    /// <summary>
    /// Object lists switched on or off as the hopper, sawing and cutting states change.
    /// </summary>
    [System.Serializable]
    public struct Toggles
    {
        public List<GameObject> EnabledWhileSawing;
        public List<GameObject> EnabledWhenHopperLoaded;
        public List<GameObject> EnabledWhenHopperEmpty;
        public List<GameObject> EnabledWhileCutting;

        /// <summary>
        /// Success and failure lists are switched off and then on, so objects already active get
        /// their disable and enable again.
        /// </summary>
        [Space(10)]
        public List<GameObject> EnableOnSuccess;
        public List<GameObject> EnableOnFailure;
    }
    /// <summary>
    /// Only Failed is read by Update; CheckSawPositionAndScore, Fail and Succeed set the others.
    /// </summary>
    public enum SawGameState
    {
        FeedingObject,
        CuttingObject,
        Completed,
        Failed,
    }

    [System.Serializable]
    public struct VFX
    {
        public TextMesh _accuracyDisplayText;
        /// <summary>
        /// Rate at which _screenStringTimer advances through the 16 flash frames.
        /// </summary>
        public float _screenStringFrameSpeed;
    }

    string[] _screenStringFailFlash;
    string[] _screenStringStartFlash;

    /// <summary>
    /// Cycles in [0, 15); rounding it gives a frame index from 0 to 15, within both 16-entry
    /// arrays.
    /// </summary>
    float _screenStringTimer = 0;
    int _stringFrame = 0;
    SawGameState _sawGameState = SawGameState.FeedingObject;

    public BenchMinigame.Toggles _toggles;
    public BenchMinigame.VFX _vfx;


    /// <summary>
    /// Allocates the marked-zone list and flash frames once, then on every enable hides the plank
    /// and listens for hopper changes.
    /// </summary>
    void OnEnable()
    {
        if (!_init)
        {
            // Pre-allocate collection
            markedZones = new List<GameObject>(32);

            _screenStringFailFlash = new string[16];
            _screenStringFailFlash[0] = "";
            _screenStringFailFlash[1] = "";
            _screenStringFailFlash[2] = "";
            _screenStringFailFlash[3] = "";
            _screenStringFailFlash[4] = "  X";
            _screenStringFailFlash[5] = "  X";
            _screenStringFailFlash[6] = "  X";
            _screenStringFailFlash[7] = "  X";
            _screenStringFailFlash[8] = "";
            _screenStringFailFlash[9] = "";
            _screenStringFailFlash[10] = "";
            _screenStringFailFlash[11] = "";
            _screenStringFailFlash[12] = "  X";
            _screenStringFailFlash[13] = "  X";
            _screenStringFailFlash[14] = "  X";
            _screenStringFailFlash[15] = "  X";

            _screenStringStartFlash = new string[16];
            _screenStringStartFlash[0] = "";
            _screenStringStartFlash[1] = "=";
            _screenStringStartFlash[2] = "==";
            _screenStringStartFlash[3] = "===";
            _screenStringStartFlash[4] = "===";
            _screenStringStartFlash[5] = "===";
            _screenStringStartFlash[6] = " ==";
            _screenStringStartFlash[7] = "  =";
            _screenStringStartFlash[8] = "";
            _screenStringStartFlash[9] = "";
            _screenStringStartFlash[10] = "";
            _screenStringStartFlash[11] = "";
            _screenStringStartFlash[12] = "";
            _screenStringStartFlash[13] = "";
            _screenStringStartFlash[14] = "";
            _screenStringStartFlash[15] = "";
            _init = true;
        }

        _components.woodRoot.gameObject.SetActive(false);
        _components.woodHopper.InventoryChanged += InventoryChangedCallback;
    }

    /// <summary>
    /// Cancels any open trade and unsubscribes from the hopper, mirroring the subscription in
    /// OnEnable.
    /// </summary>
    protected override void OnDisable()
    {
        _components.tradeHandler.CancelTrade();
        _components.woodHopper.InventoryChanged -= InventoryChangedCallback;
        base.OnDisable();
    }

    /// <summary>
    /// Sets the toggles from the hopper's current contents; if the hopper has not loaded yet, it
    /// refreshes them once on its Loaded event.
    /// </summary>
    void Start()
    {
        UpdateInventoryToggles();

        if (!_components.woodHopper.isLoaded)
        {
            _components.woodHopper.Loaded += OnWoodHopperLoaded;
        }

        foreach (GameObject gameObject in _toggles.EnabledWhileSawing)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnWoodHopperLoaded()
    {
        UpdateInventoryToggles();
        // Unsubscribes itself, so the refresh after loading runs only once.
        _components.woodHopper.Loaded -= OnWoodHopperLoaded;
    }

    /// <summary>
    /// Sets the flag SpawnRewards checks before applying the upgrade yield multiplier.
    /// </summary>
    public void UpgradeBench()
    {
        _isUpgraded = true;
    }

    public void RemoveUpgrade()
    {
        _isUpgraded = false;
    }

    private void InventoryChangedCallback()
    {
        UpdateInventoryToggles();
    }

    /// <summary>
    /// Keeps the loaded and empty lists mutually exclusive: a stack count above zero shows the
    /// loaded set, and zero shows the empty set.
    /// </summary>
    private void UpdateInventoryToggles()
    {
        if (_components.woodHopper.GetStackCount() > 0)
        {
            // Enable all
            foreach (GameObject gameObject in _toggles.EnabledWhenHopperLoaded)
            {
                gameObject.SetActive(true);
            }

            // Disable all
            foreach (GameObject gameObject in _toggles.EnabledWhenHopperEmpty)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            // Disable all
            foreach (GameObject gameObject in _toggles.EnabledWhenHopperLoaded)
            {
                gameObject.SetActive(false);
            }

            // Enable all
            foreach (GameObject gameObject in _toggles.EnabledWhenHopperEmpty)
            {
                gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Plays the trading animation, passes the player's id to the screen shakes for rumble, and
    /// captures the saw limits from its current position. It attaches the trade callbacks before
    /// BeginTrade, so a commit or end from then on is handled. Example: saw at y 2 with sawRange
    /// 1.5 gives a range of 0.5 to 3.5.
    /// </summary>
    protected override void OnInteractionStart()
    {
        if (!string.IsNullOrEmpty(_parameters.whileTradingAnimation))
            interactingCharacter._animator.Play(_parameters.whileTradingAnimation);

        // Give the screen shakes the player id for rumble
        if (_components.screenShakes != null && _components.screenShakes.Count > 0)
        {
            // Only player controllers carry a player id; for any other controller the shakes are
            // left unchanged.
            PlayerController playerController = interactingCharacter._controller as PlayerController;
            if (playerController != null)
            {
                foreach (ScreenShake screenShake in _components.screenShakes)
                {
                    screenShake.PlayerIdForRumble = playerController._playerId;
                }
            }
        }

        // Lets a finished fail sequence start the next plank through HandleSequenceComplete.
        _components.failSequence.SequenceCompleted += HandleSequenceComplete;
        
        _commited = false;
        _started = false;
        _sawMaxY = _components.saw.position.y + _parameters.sawRange;
        _sawMinY = _components.saw.position.y - _parameters.sawRange;
        _sawStartPosition = _components.saw.position;
        _sawSpeed = 0f;

        _components.tradeHandler.TradeCommited += OnTradeCommitedCallback;
        _components.tradeHandler.TradeEnded += OnTradeEndedCallback;
        _components.tradeHandler.BeginTrade(interactingCharacter, _components.woodHopper);
    }

    /// <summary>
    /// Undoes OnInteractionStart: hides the plank, restores the saw, detaches the trade and
    /// sequence callbacks, and clears the display text.
    /// </summary>
    protected override void OnInteractionEnd()
    {
        // Revert State
        _components.woodRoot.gameObject.SetActive(false);
        _started = false;
        _commited = false;
        _components.saw.position = _sawStartPosition;

        _components.failSequence.SequenceCompleted -= HandleSequenceComplete;
        _components.tradeHandler.TradeCommited -= OnTradeCommitedCallback;
        _components.tradeHandler.TradeEnded -= OnTradeEndedCallback;

        foreach (GameObject gameObject in _toggles.EnabledWhileSawing)
        {
            gameObject.SetActive(false);
        }

        _vfx._accuracyDisplayText.text = "";
    }

    /// <summary>
    /// Committing the trade starts the first plank; the flag keeps the later TradeEnded from
    /// closing the interaction.
    /// </summary>
    public void OnTradeCommitedCallback()
    {
        _commited = true;

        if (!string.IsNullOrEmpty(_parameters.tradeCommitedAnimation))
            interactingCharacter._animator.Play(_parameters.tradeCommitedAnimation);

        BeginGameplay();
    }

    /// <summary>
    /// A trade that ends without a commit closes the interaction.
    /// </summary>
    public void OnTradeEndedCallback()
    {
        if (!_commited)
        {
            InteractEnd();
        }
    }

    /// <summary>
    /// Returns every hopper stack to the main inventory and logs each one, then empties the hopper.
    /// It does nothing when the hopper is already empty.
    /// </summary>
    public void RefundWood()
    {
        if (_components.woodHopper.GetStackCount() == 0)
        {
            return;
        }

        int displayValue = 0;
        _vfx._accuracyDisplayText.text = displayValue.ToString();

        // Iterates over a list copy of the hopper items, then clears the hopper in a single call
        // afterwards.
        foreach (ItemStack stack in _components.woodHopper.GetItems().ToList())
        {
            GameUtil.MainInventory.AddItem(stack);
            GameUtil.ActivityLog.SendItemCollectMessage(stack.Item, stack.Quantity);
        }

        _components.woodHopper.Clear();
    }

    // Display by default the
    // perfect cut in the screen
    public void BeginGameplay()
    {
        // Sets up the next plank from hopper slot 0: it resets the scoring state, builds the
        // cutting pattern, sets the plank and mask sprites, and positions the plank half its width
        // behind the entry point. It then rebuilds the cut guide and clears the last plank's
        // marked zones. Both success and a completed fail sequence call it, so an empty slot 0 or
        // missing data ends the interaction there.
        _components.plankPatternMask.color = Color.white;

        _started = true;
        _drawingMask = false;
        _initialCut = true;
        _cutMaskEndBufferFlag = false;

        ItemStack woodStack = _components.woodHopper.GetItemAtIndex(0);
        if (woodStack == null || woodStack.Quantity <= 0)
        {
            _vfx._accuracyDisplayText.text = "0";
            InteractEnd();
            return;
        }

        // Shows how many of this wood item the hopper still holds, counting the plank about to be
        // cut.
        _vfx._accuracyDisplayText.text = _components.woodHopper.GetItemCount(woodStack.Item).ToString();
        _currentData = woodStack.Item.GetData<BenchMinigameData>();
        if (_currentData == null)
        {
            Debug.LogError("Item does not have BenchMinigameData attached!", woodStack.Item);
            InteractEnd();
            return;
        }

        _accuracyRunningAverage = 0;
        _sampleCount = 0;

        // Generate a cutting pattern for this plank
        _currentData.FindCuttingPattern();

        // Set plank sprite
        _components.plank.sprite = _currentData.plankParameters.sprite;

        // Set sprite mask
        if (_showPreferedPath)
        {
            _components.plankPatternMask.sprite = _currentData.cuttingPatternSprite;
        }
        else
        {
            _components.plankPatternMask.sprite = _currentData.cuttingBoundsSprite;
        }

        // Position plank
        Vector3 entryPos = _components.plankEntryPoint.position;
        // Shifts the root left by half the plank's width, so the plank begins further back from
        // the entry point and has to be fed in before it reaches the saw.
        entryPos.x -= _components.plank.bounds.size.x / 2;
        _components.woodRoot.transform.position = entryPos;

        // Enable Plank
        _components.woodRoot.gameObject.SetActive(true);

        foreach (GameObject gameObject in _toggles.EnabledWhileSawing)
        {
            gameObject.SetActive(true);
        }

        // Create cut path
        GenerateSpriteShapeCutGuide();

        // Resets the cut line spline to a single point at its local origin.
        _components.spriteShapeCutLine.spline.Clear();
        _components.spriteShapeCutLine.spline.InsertPointAt(0, Vector3.zero);
        _components.spriteShapeCutLine.isDirty = true;

        cutLineIndex = 0;

        ClearMarkedZones();
    }

    List<GameObject> markedZones;

    /// <summary>
    /// Destroys every mask instantiated for the previous plank, then empties the list.
    /// </summary>
    private void ClearMarkedZones()
    {
        foreach (GameObject gameObject in markedZones)
        {
            Destroy(gameObject);
        }

        markedZones.Clear();
    }

    // Generate a linear cut guide along the pattern's base curve, and copy it to the marked cut guide.
    private void GenerateSpriteShapeCutGuide()
    {
        // Samples the pattern's base curve across the plank's world bounds at five points per
        // unit, rounded up. Example: a width of 3.2 gives ceil(3.2) * 5 = 20 points, at normalized
        // positions i / 19. Curve value 0 maps to the bottom of the plank and 1 to its top, and
        // the x position runs from the left edge at 0 to the right edge at 1.
        var plankbbmin = _components.plank.bounds.min;
        var plankbbmax = _components.plank.bounds.max;

        float minx = _components.plank.bounds.min.x;
        float maxx = _components.plank.bounds.max.x;

        // Add points one time.
        SpriteShapeController cutGuideShape = _components.spriteShapeCutGuide;
        cutGuideShape.spline.Clear();

        // 5 points per unit
        int numPoints = Mathf.CeilToInt(maxx - minx) * 5;

        Transform cutGuideTransform = cutGuideShape.transform;

        for (int i = 0; i < numPoints; ++i)
        {
            // Calculate normalized curve position
            float normPos = (float)i / (float)(numPoints - 1);

            var worldPos = new Vector3();

            // Evaluate curve at normalized position
            float yCurveValue = plankbbmin.y + _currentData.pattern.baseCurve.Evaluate(normPos) * _components.plank.bounds.size.y;
            worldPos.x = minx + _components.plank.bounds.size.x * normPos;
            worldPos.y = yCurveValue;
            worldPos.z = _components.plankPatternMask.transform.position.z;

            // Spline points are in the guide's local space, so each world position is converted
            // through its transform.
            var localPos = cutGuideTransform.InverseTransformPoint(worldPos);
            cutGuideShape.spline.InsertPointAt(i, localPos);
            cutGuideShape.spline.SetTangentMode(i, ShapeTangentMode.Linear);
        }

        // Copies positions, tangent modes and both tangents, so the marked guide matches the plain
        // guide point for point.
        var src = cutGuideShape.spline;
        var dst = _components.spriteShapeCutGuideMarked.spline;
        dst.Clear();
        for (int i = 0; i < src.GetPointCount(); i++)
        {
            dst.InsertPointAt(i, src.GetPosition(i));
            dst.SetTangentMode(i, src.GetTangentMode(i));
            dst.SetLeftTangent(i, src.GetLeftTangent(i));
            dst.SetRightTangent(i, src.GetRightTangent(i));
        }

        // Marking both controllers dirty makes them rebuild their shapes from the edited splines.
        _components.spriteShapeCutGuideMarked.isDirty = true;
        cutGuideShape.isDirty = true;
    }

    private bool _drawingMask;

    private GameObject _currentlyDrawingMask;
    private float _currentlyDrawingMaskStartX;

    private bool _isUpgraded;

    /// <summary>
    /// Advances the flash animation and resets the shine each frame. While running and cutting, it
    /// moves the saw and plank, scores, and handles cancel, which refunds the remaining wood and
    /// ends the interaction. After a fail, it replaces the display text with the fail flash frame.
    /// </summary>
    void Update()
    {
        _screenStringTimer = Mathf.Repeat(_screenStringTimer + Time.deltaTime * _vfx._screenStringFrameSpeed, 15);
        _stringFrame = Mathf.RoundToInt(_screenStringTimer);
        drawCutLinePointTimer -= Time.deltaTime;


        // CheckSawPositionAndScore raises the shine again only on frames where the saw is inside
        // the bounds.
        _components.accuracyShine.opacity = 0;


        if (running)
        {
            if (_started)
            {
                HandleSawMovement();
                HandlePlankMovement();

                CheckSawPositionAndScore();


                if (interactingCharacter && _parameters.cancelInput.GetInputPositive(interactingCharacter._controller, true))
                {
                    _components.sawdustParticles.Stop();
                    _components._enableWhenInAccuracyZone.SetActive(false);

                    foreach (GameObject gameObject in _toggles.EnabledWhileCutting)
                    {
                        gameObject.SetActive(false);
                    }

                    _started = false;

                    RefundWood();
                    InteractEnd();
                }
            }

            // Runs after scoring, so on a frame where the check moves the state away from Failed,
            // the flash already stops.
            if (_sawGameState == SawGameState.Failed)
            {
                _vfx._accuracyDisplayText.text = _screenStringFailFlash[_stringFrame];
            }
        }
    }

    #region Debug
    #region Prefered Path Toggle

    /// <summary>
    /// Swaps the mask sprite at once while running; otherwise the choice takes effect at the next
    /// BeginGameplay.
    /// </summary>
    public void ShowPreferredPath()
    {
        _showPreferedPath = true;

        if (running)
        {
            _components.plankPatternMask.sprite = _currentData.cuttingPatternSprite;
        }
    }

    public void HidePreferredPath()
    {
        _showPreferedPath = false;

        if (running)
        {
            _components.plankPatternMask.sprite = _currentData.cuttingBoundsSprite;
        }
    }

    #endregion

    #endregion


    #region Saw Movement & Score

    // Move the saw around (set target)
    private void HandleSawMovement()
    {
        // Only want the Y axis for our vertical movement
        float yAxis = interactingCharacter._controller.GetNormalizedDirection(InputType.VERTICAL, InputType.VERTICAL).y;

        // Set the target speed
        float targetSpeed = _parameters.sawMoveSpeed * yAxis;

        // Adjust the saw's speed to match the target speed (apply acceleration)
        _sawSpeed = Mathf.MoveTowards(_sawSpeed, targetSpeed, _parameters.sawAcceleration * Time.deltaTime);

        // Move the saw
        Vector3 sawsprayPos = _components.saw.position;
        // The clamp below stops the saw at its limits but leaves _sawSpeed as it is, so pushing
        // against a limit does not reduce the stored speed.
        sawsprayPos.y += _sawSpeed * Time.deltaTime;

        // Make sure that the position doesn't go farther than the saw range
        sawsprayPos.y = Mathf.Clamp(sawsprayPos.y, _sawMinY, _sawMaxY);

        // Assign
        _components.saw.position = sawsprayPos;
    }

    // As the saw moves, move the plank forward at a constant speed.
    private void HandlePlankMovement()
    {
        // Moves the whole wood root to the right at the speed given by the current plank's data,
        // so the plank's speed depends on the wood type.
        Vector3 plankPos;
        plankPos = _components.woodRoot.transform.position;
        plankPos.x += _currentData.plankParameters.speed * Time.deltaTime;
        _components.woodRoot.transform.position = plankPos;
    }

    /// <summary>
    /// Set when a marked zone starts and cleared when accuracy drops, so a zone still open as the
    /// plank passes the saw keeps growing.
    /// </summary>
    bool _cutMaskEndBufferFlag = false;

    // Determine the accuracy of the cut based on where the plank is with respect to the saw
    // and where the saw is on the Y (vertical) axis.
    private void CheckSawPositionAndScore()
    {
        // Determine how far away the saw is from the start of the plank
        float plankSawPos = _components.plank.bounds.max.x - _components.saw.transform.position.x;

        // We need the plank's bounds to calculate normalized position based on its size (0 to 1 from end of plank to start of plank)
        float normalized = plankSawPos / _components.plank.bounds.size.x;

        // If the saw is not yet above the plank
        if (normalized < 0)
        {
            _sawGameState = SawGameState.FeedingObject;
            return;
        }
        else if (normalized >= 1.4f)
        {
            // The 0.4 margin past the plank's end gives the trailing mask time to finish before
            // the next plank loads.
            Succeed();
            return;
        }
        else if (normalized <= 1 && normalized >= 0) // If the saw is right above the plank
        {
            _sawGameState = SawGameState.CuttingObject;

            if (!_components.sawdustParticles.isPlaying)
            {
                _components.sawdustParticles.Play();
                foreach (GameObject gameObject in _toggles.EnabledWhileCutting)
                {
                    gameObject.SetActive(true);
                }
            }

            // Scales the three curve values from 0 to 1 across the plank's height into world y,
            // starting at the bottom of its bounds.
            float invertNormalized = 1 - normalized;
            // Get the bounds of the curve based on the normalized plank position
            float plankbbY = _components.plank.bounds.min.y;
            float upperBoundNormalized = plankbbY + _currentData.pattern.upperBoundCurve.Evaluate(invertNormalized) * _components.plank.bounds.size.y;
            float lowerBoundNormalized = plankbbY + _currentData.pattern.lowerBoundCurve.Evaluate(invertNormalized) * _components.plank.bounds.size.y;
            float middleNormalized = plankbbY + _currentData.pattern.baseCurve.Evaluate(invertNormalized) * _components.plank.bounds.size.y;

            // If the saw's position is outside the bounds, game over
            float sawsprayY = _components.saw.position.y;

            if (sawsprayY > upperBoundNormalized || sawsprayY < lowerBoundNormalized)
            {
                Fail();
                return;
            }
            else
            {
                // Counts only in-bounds samples; leaving the bounds fails the cut before any
                // sample is added.
                _sampleCount += 1;

                // Add to score 
                float accuracy = Mathf.Abs(sawsprayY - middleNormalized) <= _parameters._accuracyTolerance ? 1 : 0;
                _accuracyRunningAverage += (accuracy - _accuracyRunningAverage) / _sampleCount;
                _components.accuracyShine.opacity = _components.accuracyShineOpacityCurve.Evaluate(accuracy);

                if (Mathf.Approximately(accuracy, 1))
                {
                    if (!_drawingMask)
                    {
                        _drawingMask = true;
                        // Starts a marked zone at the saw as a child of the plank root, at z 10,
                        // with zero width; it then widens as the plank carries it away from the
                        // saw.
                        _currentlyDrawingMask = Instantiate(
                            _components.markedAreaMask,
                            new Vector3(_components.saw.position.x + (_initialCut ? 0.5f : 0), _components.saw.transform.position.y, 10),
                            Quaternion.identity,
                            _components.woodRoot.transform);

                        RenderingLayerMaskUpdater.SetupFor(_currentlyDrawingMask, false, false);

                        _currentlyDrawingMaskStartX = _currentlyDrawingMask.transform.position.x;
                        var scale = _currentlyDrawingMask.transform.localScale;
                        scale.x = 0;
                        _currentlyDrawingMask.transform.localScale = scale;

                        markedZones.Add(_currentlyDrawingMask);


                        _components._enableWhenInAccuracyZone.SetActive(false);

                        _cutMaskEndBufferFlag = true;
                    }
                    else
                    {
                        var scale = _currentlyDrawingMask.transform.localScale;
                        // The zone's x scale is its distance past the saw; because the zone moves
                        // with the plank, that distance grows each frame.
                        scale.x = (_currentlyDrawingMask.transform.position.x) - _components.saw.position.x;
                        _currentlyDrawingMask.transform.localScale = scale;
                    }
                }
                else
                {
                    _components._enableWhenInAccuracyZone.SetActive(true);

                    // Stop drawing the current marked zone
                    if (_drawingMask)
                    {
                        // Closes the current zone; the next accurate frame starts a new one, so
                        // one plank can hold several zones.
                        _drawingMask = false;
                    }

                    _cutMaskEndBufferFlag = false;
                }

                _initialCut = false;
            }
        }

        // If the plank is behind the saw and we're still cutting, stop the sawdust particles.
        if (normalized >= 1 && _components.sawdustParticles.isPlaying)
        {
            _components.sawdustParticles.Stop();
            _components._enableWhenInAccuracyZone.SetActive(false);

            foreach (GameObject gameObject in _toggles.EnabledWhileCutting)
            {
                gameObject.SetActive(false);
            }
        }

        // Between 1 and 1.2, a zone still open at the plank's end keeps widening so that it
        // reaches past the edge.
        if (normalized > 1 && normalized < 1.2f && _cutMaskEndBufferFlag)
        {
            // If we have ended a cut, we need to keep expanding the area for a bit.
            var scale = _currentlyDrawingMask.transform.localScale;
            scale.x = (_currentlyDrawingMask.transform.position.x) - _components.saw.position.x;
            _currentlyDrawingMask.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Ends the plank as a failure: it resets the saw, pays rewards at accuracy 0 (which also
    /// consumes one wood item), replays the failure objects, raises the fail event and stops
    /// cutting. It then activates the fail sequence, and its completion starts the next plank.
    /// </summary>
    private void Fail()
    {
        _sawGameState = SawGameState.Failed;

        // Set up game end VFX and SFX...
        _components.sawdustParticles.Stop();
        _components._enableWhenInAccuracyZone.SetActive(false);

        // Reset the saw's original position
        _components.saw.position = _sawStartPosition;

        // Spwan rewards
        SpawnRewards(0);

        foreach (GameObject gameObject in _toggles.EnableOnFailure)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        GameUtil.EventManager.FireEvent(GameEventType.STATION_WORKBENCH_FAIL, null);

        _started = false;
        _components.failSequence.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reacts only to the bench's own fail sequence, since the callback receives whichever sequence
    /// completed.
    /// </summary>
    private void HandleSequenceComplete(PlaySequence playSequence)
    {
        if (_components.failSequence == playSequence)
        {
            BeginGameplay();
        }
    }

    /// <summary>
    /// Marks the trade as committed without starting gameplay.
    /// </summary>
    public void SetCommited()
    {
        _commited = true;
    }

    /// <summary>
    /// Pays rewards at the plank's running accuracy and starts the next plank in the same frame;
    /// BeginGameplay ends the interaction if no wood remains.
    /// </summary>
    private void Succeed()
    {
        _sawGameState = SawGameState.Completed;

        // Set up game end VFX and SFX...
        _components.sawdustParticles.Stop();
        _components._enableWhenInAccuracyZone.SetActive(false);

        // Spawn rewards based on accuracy
        SpawnRewards(_accuracyRunningAverage);

        foreach (GameObject gameObject in _toggles.EnableOnSuccess)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        _started = false;

        BeginGameplay();
    }

    private void SpawnRewards(float acc)
    {
        // When the learn condition holds, the yield comes from the current data's table at the
        // given accuracy; otherwise it comes from the fixed unlearnt yield.
        List<ItemData> itemDatas =
            _components.learnCondition.Evaluate() ?
            _currentData.QueryYieldTable(acc) :
            _components.unlearntYield.GetItemDatas();

        // Apply the upgrade yield multiplier to the main reward.
        if (_isUpgraded && _components.learnCondition.Evaluate() && itemDatas.Count > 0)
        {
            // Treats the first item as the main reward and inserts enough extra copies at the
            // front to reach its count times the multiplier. Example: two copies with a product
            // that converts to 3 add one extra copy.
            var mainReward = itemDatas[0];
            int mainRewardAmount = itemDatas.Count(p => p == mainReward);

            int rewardExtras = (mainRewardAmount * _parameters.upgradeYieldMultiplier).ToInt() - mainRewardAmount;
            for (int i = 0; i < rewardExtras; ++i)
            {
                itemDatas.Insert(0, mainReward);
            }
        }

        foreach (ItemData itemData in itemDatas)
        {
            // Spawns each entry as a single pickup assigned to the interacting character, so
            // duplicate entries become separate pickups.
            ItemPickup controller = _components.itemSpawner.Spawn(itemData, 1);
            controller.forcedPickupCharacter = interactingCharacter;
        }

        // Consumes exactly one wood item per plank, on success and on failure alike.
        _components.woodHopper.RemoveItemAtIndex(0, 1);

        // The event carries the final list, including any extra copies from the upgrade.
        GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(interactingCharacter, itemDatas));
    }

    #endregion


    #region Cutting Line VFX


    int cutLineIndex = 0;

    float drawCutLinePointTimer = 0f;

    #endregion

    /// <summary>
    /// In the editor, draws the saw's vertical range around its current position, with 0.4-unit
    /// ticks at each end.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Only shows visuals when saw is assigned
        if (_components.saw != null)
        {
            Vector3 sawsprayPos1 = _components.saw.position;
            Vector3 sawsprayPos2 = sawsprayPos1;
            sawsprayPos1.y += _parameters.sawRange;
            sawsprayPos2.y -= _parameters.sawRange;

            // Draw a vertical line indicating the movement of the saw
            Gizmos.DrawLine(sawsprayPos1, sawsprayPos2);

            // Draw horizontal lines at the beginning and end of the vertical movement range
            Vector3 line1a = sawsprayPos1;
            Vector3 line1b = sawsprayPos1;
            line1a.x -= 0.2f;
            line1b.x += 0.2f;
            Gizmos.DrawLine(line1a, line1b);
            line1a = sawsprayPos2;
            line1b = sawsprayPos2;
            line1a.x -= 0.2f;
            line1b.x += 0.2f;
            Gizmos.DrawLine(line1a, line1b);
        }
    }
}
