/*
 * Runs the boat build mode as a state machine: Update calls one handler per BuildModeState, and
 * TransitionToState runs the old state's exit step and the new state's entry step, so prompts,
 * game flags, grid visuals and the held structure change together. A cursor moves in whole cells
 * over a grid sized from the current boat's constructible area. Picking a structure, or spawning a
 * new one from the picker display or from an additive scene load, puts it in PLACING. In PLACING
 * it is moved, checked against the grid and the other structures, then bought, placed, swapped or
 * sent to the salvage dialog. Zipline structures are handled as linked pairs throughout. On start,
 * characters on the boat are recorded and frozen; on end, held changes are rolled back and each
 * character is moved with its building or respawned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired.Integration.UnityUI;
using SpiritFarerRenderPipeline;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

[System.Serializable]
public class BuildModeActivity : BaseActivity, IFlagListener
{
    /// <summary>
    /// Seconds that must pass after both the last cursor step and the last handled input before the
    /// hovered building's name appears in EDIT and CUSTOMIZE.
    /// </summary>
    public float _timeBeforeShowBuilding = 0.8f; 
    
    public GameObject _buildPointer;
    public SpriteRenderer _buildPointerSprite;
    public GameObject _buildPosition;
    public GameObject _buildGrid;
    public GameObject _quad;
    public Material _buildModeMaterial;
    public BuildModeDisplay _displayTemplate;
    public StructureCustomizationDisplay _customizationDisplayTemplate;
    public UIFocusPiece _upgradeDisplayTemplate;
    public ConfirmDestroyBuildingDisplay _destroyBuildingDisplayTemplate;
    public PhotoModeController _photoMode;
    public InputType _accept;
    public InputType _cancel;
    public InputType _delete;
    /// <summary>
    /// These four colours are written into _buildModeMaterial's "_ColorMult": valid or invalid
    /// placement in PLACING, a valid swap target in PLACING, and a hovered building in EDIT or
    /// CUSTOMIZE.
    /// </summary>
    public Color _validPlacementColor;
    public Color _invalidPlacementColor;
    public Color _validSwitchColor;
    public Color _hoveredColor;

    /// <summary>
    /// Size of one grid cell in world units. It sets the grid cell count, the cursor step and the
    /// pointer snap, and half of it is the tolerance for the ground check.
    /// </summary>
    public BalanceDataProperty _cellSize;
    /// <summary>
    /// Cursor steps per second. CanMoveCursor waits 1 / this value between steps, so 8 gives one
    /// step every 0.125 s.
    /// </summary>
    public BalanceDataProperty _buildPointerSpeed;
    public BalanceDataProperty _buildPointerMaxRange;

    /// <summary>
    /// The show and hide sequences are switched against each other whenever the grid appears or
    /// disappears, and _isGridActive tracks which one ran last; their tiled scales are set in
    /// OnActivityStart.
    /// </summary>
    public GameObject _showGridSequence;
    public GameObject _hideGridSequence;

    /// <summary>
    /// Camera bounds objects are turned on and off by the state entry and exit steps: cursor bounds
    /// in EDIT, customize bounds around the structure being furnished, and photo bounds in VIEW.
    /// </summary>
    public GameObject _cursorCameraBounds;
    public GameObject _placingCameraBounds;
    public CameraBounds _customizeCameraBounds;
    public GameObject _photoModeCameraBounds;
    /// <summary>
    /// Padding added to the structure's size when the customize camera bounds are built.
    /// </summary>
    public float _boundsOffset;

    public SimpleTextDisplay _buildingNameDisplay;
    public InputPromptControllerPiece _promptController;
    
    public GameObject _editPrompts;
    public GameObject _buildingSelectedPrompts;
    public GameObject _photoModePrompts;

    private Camera _gridCamera;
    private tk2dCamera _buildModeCamera;
    private CameraController _buildmodeCameraController;
    /// <summary>
    /// World rectangle made of whole cells, starting at the boat's constructible bottom-left, with
    /// zero depth. It clamps the EDIT cursor and rejects placements that leave it.
    /// </summary>
    private Bounds _gridBounds;
    /// <summary>
    /// Every BoatStructure found in the loaded scenes. It is null while INACTIVE, filled when
    /// INACTIVE is left, rebuilt when PLACING is left, and pruned of destroyed entries every active
    /// frame.
    /// </summary>
    private List<BoatStructure> _components = new List<BoatStructure>();
    private BuildModeDisplay _display;
    private StructureCustomizationDisplay _customizationDisplay;
    private UIFocusPiece _upgradeDisplay;
    private ConfirmDestroyBuildingDisplay _destroyBuildingDisplay;
    private float _inputsPerSecond = 1;

    /// <summary>
    /// Controller and behaviour manager of the character that opened build mode; both are cleared
    /// in OnActivityEnd.
    /// </summary>
    private BaseController _controller;
    private BehaviourManager _interacting;
    private BuildModeState _currentState = BuildModeState.INACTIVE;
    /// <summary>
    /// The structure being moved, customized or deleted. _currentHoveredStructure is only the one
    /// under the cursor in EDIT or CUSTOMIZE.
    /// </summary>
    private BoatStructure _currentStructure = null;
    private BoatStructure _currentHoveredStructure = null;
    /// <summary>
    /// True while the held structure came from the picker. Such a structure must be bought on
    /// accept and is destroyed on cancel; existing ones are only moved.
    /// </summary>
    private bool _isCurrentStructureNew;
    /// <summary>
    /// World position the held structure had when picked or when PLACING began, used to put it back
    /// in CleanUpBuildings.
    /// </summary>
    private Vector3 _currentStructureInitialPosition = Vector3.zero;
    private bool _isGridActive = false;
    /// <summary>
    /// Real-time stamps, unaffected by time scale. The first throttles accepts and cancels through
    /// CanTakeInput, the second throttles cursor steps; both also delay the name popup.
    /// </summary>
    private float _lastInputTime = 0;
    private float _lastMoveTime;
    /// <summary>
    /// Set when accept swaps the held structure with an overlapped one, so ExitPlacingState keeps
    /// the new held structure instead of dropping it; EnterPlacingState clears it.
    /// </summary>
    private bool _isSwitchingBuildings;
    /// <summary>
    /// Set just before entering DELETE, so ExitPlacingState keeps the structure held and plays no
    /// smoke. Both exits from DELETE clear it.
    /// </summary>
    private bool _isTransitioningToDestroyUI;

    /// <summary>
    /// Filter and hit buffer for the downward ground raycast in IsPlacingValid. The buffer holds at
    /// most 5 hits per cast.
    /// </summary>
    private ContactFilter2D _filter = new ContactFilter2D();
    private RaycastHit2D[] _results = new RaycastHit2D[5];
    
    /// <summary>
    /// A stand-alone BehaviourManager with a PlayerController, created per activity start and
    /// handed to see-inside masks so a structure's interior can be shown while customizing without
    /// moving a real character.
    /// </summary>
    private BehaviourManager _dummyBehaviourManager;

    /// <summary>
    /// Snapshot of each structure's position keyed by its sub-ID, taken on entering PLACING while
    /// the held structure's position is valid. Cancel, DELETE cancel and CleanUpBuildings restore
    /// from it; a position equal to Vector3.zero is treated the same as no entry.
    /// </summary>
    private Dictionary<string, Vector3> _initialBoatStructurePositions = new Dictionary<string, Vector3>();
    /// <summary>
    /// State of each frozen character captured by RecordCharacterStates and consumed, then cleared,
    /// by RestoreCharacterStates.
    /// </summary>
    private Dictionary<Character, CharacterBuildState> _characterStates = new Dictionary<Character, CharacterBuildState>();
    
    public ParticleSystem _buildSmoke;
    public ParticleSystem _newBuildSmoke;
    public ParticleSystem _improveSmoke;
    public ScreenShake _buildShake;

    /// <summary>
    /// Reused holders for the separate bounds of the held structure and of the structure it is
    /// compared with.
    /// </summary>
    private List<Bounds> _currentStructBounds = new List<Bounds>();
    private List<Bounds> _componentBounds = new List<Bounds>();
    
    private BoundsComparer _boundsComparer = new BoundsComparer();
    
    /// <summary>
    /// Equality comparer for the LINQ Intersect calls: two Bounds count as equal when they overlap,
    /// so a non-empty intersection means at least one piece of one structure overlaps a piece of
    /// the other.
    /// </summary>
    private class BoundsComparer : IEqualityComparer<Bounds>
    {
        public bool Equals(Bounds x, Bounds y)
        {
            return x.Intersects(y);
        }

        /// <summary>
        /// A constant hash puts every Bounds into the same bucket, which makes Intersect call
        /// Equals on each pair instead of matching exact hashes; any other hash would hide overlaps
        /// between different boxes.
        /// </summary>
        public int GetHashCode(Bounds obj)
        {
            return 0;
        }
    }

    /// <summary>
    /// The numeric values matter because TransitionToState(int) casts plain integers to this enum.
    /// </summary>
    public enum BuildModeState
    {
        INACTIVE = 0,
        PICKER = 1,
        PLACING = 2,
        EDIT = 3,
        CUSTOMIZE = 4,
        UPGRADE = 5,
        DELETE = 6,
        VIEW = 7,
    }
    
    private void Awake()
    {
        // Registers for flag changes so FlagChanged can end the activity when a scene load starts;
        // OnDestroy unregisters.
        GameFlagManager.GetInstance().AddFlagListener(this);
        
        // Detaching the smoke systems keeps their world positions independent of this object's
        // transform, since ExitPlacingState moves them to building centres before playing them.
        _buildSmoke.transform.parent = null;
        _newBuildSmoke.transform.parent = null;
        _improveSmoke.transform.parent = null;
        
        // instantiate new build menu
        _display = Object.Instantiate(_displayTemplate, transform);
        // The picker display raises this event when a chosen structure has spawned;
        // OnComponentSpawned then puts it into PLACING. OnDestroy removes the handler.
        _display.OnComponentSpawned += OnComponentSpawned;
        _customizationDisplay = Object.Instantiate(_customizationDisplayTemplate, transform);
        _customizationDisplay._improveBuildingParticles = _improveSmoke;

        _upgradeDisplay = Object.Instantiate(_upgradeDisplayTemplate, transform);
        // Turning the instance on and then off makes Unity run its activation callbacks once while
        // leaving it hidden until EnterUpgradeState shows it.
        _upgradeDisplay.gameObject.SetActive(true);
        _upgradeDisplay.gameObject.SetActive(false);
        _destroyBuildingDisplay = Object.Instantiate(_destroyBuildingDisplayTemplate, transform);

        // hide the first building name display
        _buildingNameDisplay.HideDisplay();
        
        _gridCamera = GameUtil.GridCamera;
        // Requires an object tagged "BuildModeCamera" with a tk2dCamera; without one this line
        // throws and the rest of Awake does not run.
        _buildModeCamera = GameObject.FindGameObjectWithTag("BuildModeCamera").GetComponent<tk2dCamera>();
        _buildmodeCameraController = _buildModeCamera.transform.GetComponentInParent<CameraController>();
        _photoMode.Camera = _buildModeCamera;
        _photoMode.CameraController = _buildmodeCameraController;
        _photoMode.PhotoModeBounds = _photoModeCameraBounds.GetComponent<CameraBounds>();

        _inputsPerSecond = EventSystem.current.GetComponent<RewiredStandaloneInputModule>().inputActionsPerSecond;
        
        _quad.gameObject.SetActive(false);

        _filter.useLayerMask = true;
        // Limits the ground raycast in IsPlacingValid to layers 10 and 12.
        _filter.layerMask = 1 << 10 | 1 << 12;
        
        _currentState = BuildModeState.INACTIVE;
    }

    public override void OnActivityStart()
    {
        // Each display receives the interacting character's controller, so OnActivityStart must
        // run after Interacting is set.
        _display.tempHackController = Interacting._controller;
        _destroyBuildingDisplay.tempHackController = Interacting._controller;
        _customizationDisplay.tempHackController = Interacting._controller;
        
        _buildingNameDisplay.HideDisplay();
        
        _photoMode.Controller = Interacting._controller as PlayerController;
        base.OnActivityStart();

        // RenderBuildCamera is hooked to the LUT manager's after-inside-render event for as long
        // as the activity runs; OnActivityEnd unhooks it.
        GameUtil.LutManager.AfterInsideRender += RenderBuildCamera;

        Boat boat = GameUtil.BoatManager.CurrentBoat;
        // With no current boat there is no grid to build on, so the activity ends at once.
        if (boat == null)
        {
            EndActivity();
            return;
        }

        _buildGrid.transform.position = boat.ConstructibleBotLeft;

        // create visual build grid
        var gridSize = boat.ConstructibleTopRight - boat.ConstructibleBotLeft;
        // Only whole cells fit. For example, a constructible area 10.5 units wide with a cell size
        // of 1 gives 10 columns, and the grid bounds cover exactly 10 units from the bottom-left
        // corner.
        var countX = Mathf.FloorToInt(gridSize.x / _cellSize);
        var countY = Mathf.FloorToInt(gridSize.y / _cellSize);
        var spriteBlock = new Vector3(countX, countY, 0);

        // The hide sequence starts from the full grid size and the show sequence ends at it, so
        // both animate to and from this boat's cell count.
        foreach (var scaleSequence in _hideGridSequence.GetComponents<TiledSpriteScaleSequence>())
        {
            scaleSequence._initialScale = spriteBlock;
        }

        foreach (var scaleSequence in _showGridSequence.GetComponents<TiledSpriteScaleSequence>())
        {
            scaleSequence._finalScale = spriteBlock;
        }

        var gridVector = new Vector3(countX * (float)_cellSize, countY * (float)_cellSize);
        // Bounds take a centre, so the corner position is shifted by half the grid size; the z
        // size stays zero.
        _gridBounds = new Bounds(_buildGrid.transform.position + 0.5f * gridVector, gridVector);

        _controller = Interacting._controller;
        _interacting = Interacting;
        
        // Makes this object's scene the active one, so the new GameObject below is created in it.
        SceneManager.SetActiveScene(gameObject.scene);
        
        var go = new GameObject("DummyBehaviourManager", typeof(BehaviourManager), typeof(PlayerController));
        GameUtil.MainPlayerController = GameUtil.PlayerCharacter.GetComponentInChildren<PlayerController>();
        
        _dummyBehaviourManager = go.GetComponent<BehaviourManager>();
        _dummyBehaviourManager._controller = go.GetComponent<PlayerController>();
        _dummyBehaviourManager._behaviours = new List<BaseBehaviour>();
            
        // The prompt controller is hidden, the edit prompt group is switched on, and then it is
        // shown again, so it comes up with only the edit prompts.
        _promptController.EnsureInitialized();
        _promptController.Focus(_controller);
        _promptController.Hide();
        _buildingSelectedPrompts.SetActive(false);
        _photoModePrompts.SetActive(false);
        _editPrompts.SetActive(true);
        _promptController.Show();

        // The cursor starts at the centre of the grid.
        _buildPointer.transform.position = _gridBounds.center;
        
        if (GameUtil.PassthroughMerger != null)
        {
            GameUtil.PassthroughMerger.RevertMerge();
        }

        // Characters are frozen only outside the demo flow; OnActivityEnd uses the same flag check
        // to decide whether to restore them.
        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.DEMO_FLOW))
        {
            RecordCharacterStates();
        }
    }

    public override void OnActivityEnd()
    {
        // Coroutines can only start on an active object. StartCoroutine runs the first part of
        // CleanUpBuildings at once, up to its first yield, so the component list is still filled
        // when INACTIVE later clears it.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CleanUpBuildings());
        }

        base.OnActivityEnd();

        GameUtil.LutManager.AfterInsideRender -= RenderBuildCamera;
        _controller = null;
        _interacting = null;

        // Entering INACTIVE closes the picker, hides the grid, flattens every structure to z 0,
        // clears the structure references and updates pathfinding.
        TransitionToState(BuildModeState.INACTIVE);
        _buildingSelectedPrompts.SetActive(false);
        _photoModePrompts.SetActive(false);
        _editPrompts.SetActive(false);
        _buildingNameDisplay.HideDisplay();
        if (GameUtil.PassthroughMerger != null)
        {
            GameUtil.PassthroughMerger.MergePassthroughs();
        }

        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.DEMO_FLOW))
        {
            RestoreCharacterStates();
        }
    }

    /// <summary>
    /// Rolls back a placement that is still in progress when the activity ends. The body runs only
    /// if a structure is still held: other structures go back to their snapshot positions and are
    /// refreshed, and a new structure is destroyed together with its linked zipline. For a second
    /// zipline, what the first one cost is given back.
    /// </summary>
    private IEnumerator CleanUpBuildings()
    {
        if (_currentStructure != null)
        {
            foreach (var boatComponent in _components)
            {
                var nextWorldPosition = Vector3.zero;
                // TryGetValue leaves the default Vector3.zero when the sub-ID is missing, so the
                // zero check skips structures that have no snapshot.
                _initialBoatStructurePositions.TryGetValue(boatComponent.IDComponent.GetSubID(), out nextWorldPosition);
                if (nextWorldPosition != Vector3.zero)
                {
                    boatComponent.transform.localPosition = nextWorldPosition;
                }
            }
            
            foreach (var component in _components)
            {
                component.Refresh();
            }

            if (_isCurrentStructureNew)
            {
                CheckDeleteOtherZipline();
            }

            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE);

            // A new zipline whose link is already set is the second of a pair, so the first's
            // cost, given by GetPreviousItemRequirements and GetPreviousGlimCost, is returned to
            // the inventory and currency before both are destroyed.
            if(_isCurrentStructureNew && _currentStructure._isZipline && _currentStructure._automaticZipline.LinkedZipline.isSet)
            {
                BoatComponentData data = GameUtil.DataManager.GetBoatStructureData(_currentStructure.originalScene);
                if (data == null)
                {
                    data = GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene);
                }
                GameUtil.MainInventory.AddItems(data.GetPreviousItemRequirements(), false);
                foreach (var item in data.GetPreviousItemRequirements())
                {
                    GameUtil.ActivityLog.SendItemCollectMessage(item.Item, item.Quantity);
                }
                GameUtil.CurrencyManager.currency += data.GetPreviousGlimCost();
            }
            
            if (_isCurrentStructureNew)
            {
                _currentStructure.DestroyComponent();
                _currentStructure = null;
            }
            
            // HACK: wait for destroy callbacks to actually destroy the object
            yield return new WaitForFixedUpdate();

            if (_currentStructure != null)
            {
                _currentStructure.MoveStructure(_currentStructureInitialPosition, null);
                if (!IsPlacingValid())
                {
                    _currentStructure.DestroyComponent();
                    _currentStructure = null;
                }
            }
        }
        
        yield return null;
        
        // Stops every coroutine on this component, including this one and any scene load started
        // by ActivateSelectedItemAsync.
        StopAllCoroutines();
    }

    /// <summary>
    /// Draws the build-mode camera's view through the render pipeline onto the quad, which is
    /// centred on that camera and scaled to its visible area. Nothing happens while the quad is
    /// off.
    /// </summary>
    private void RenderBuildCamera()
    {
        if (_quad.activeInHierarchy)
        {
            _quad.transform.position = _buildModeCamera.transform.position;
            
            var ratio = (float)Screen.width / (float)Screen.height;
            // The height is the native vertical resolution divided by zoom × 100, and the width is
            // that height times the screen aspect. At 1920×1080 with a native height of 1080 and
            // zoom 1, this gives 19.2 × 10.8 units.
            _quad.transform.localScale = new Vector3(ratio * _buildModeCamera.NativeResolution.y / (_buildModeCamera.ZoomFactor * 100), _buildModeCamera.NativeResolution.y / (_buildModeCamera.ZoomFactor * 100) , 1);
            
            _buildModeCamera.UpdateCameraMatrix();
            SpiritFarerRenderPipeline.SpiritFarerRenderPipeline.ContextualRender(_buildModeCamera.ScreenCamera);
        }
    }

    private void Update()
    {
        // Destroyed structures compare equal to null in Unity, so they are pruned each frame.
        // INACTIVE is skipped because the list is null there.
        if (_currentState != BuildModeState.INACTIVE)
        {
            _components.RemoveAll(c => c == null);
        }
        
        // These are separate checks, so a handler that changes state can be followed by the new
        // state's handler in the same frame. The input stamp set by TransitionToState keeps that
        // second handler from acting on accept or cancel.
        if (_currentState == BuildModeState.PLACING)
        {
            PlacingStateUpdate();
        }
        
        if (_currentState == BuildModeState.EDIT)
        {
            EditStateUpdate();
        }

        if (_currentState == BuildModeState.PICKER)
        {
            PickerStateUpdate();
        }

        if (_currentState == BuildModeState.CUSTOMIZE)
        {
            CustomizeStateUpdate();
        }

        if (_currentState == BuildModeState.UPGRADE)
        {
            UpgradeStateUpdate();
        }

        if (_currentState == BuildModeState.DELETE)
        {
            DeleteBuildingStateUpdate();
        }
        
        if(_currentState == BuildModeState.VIEW)
        {
            ViewStateUpdate();
        }
    }

    private void OnDestroy()
    {
        _display.OnComponentSpawned -= OnComponentSpawned;
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    /// <summary>
    /// Freezes the boat's characters for the duration of build mode. For each one it records what
    /// it stands on or is inside, so RestoreCharacterStates can carry it along if that building
    /// moves or respawn it if the support is gone. It then hides the characters that are not
    /// interacting, mutes all of them and stops their physics.
    /// </summary>
    private void RecordCharacterStates()
    {
        var physicsManagers = GameUtil.GetPhysicsManagers();

        var characters = new List<Character>();
        foreach (var physicsManager in physicsManagers)
        {
            var character = physicsManager.GetComponent<Character>();
            if (character != null && character.gameObject.activeSelf)
            {
                // Only active characters with _saveStateInBuildMode are recorded; all others are
                // left untouched.
                if (character._saveStateInBuildMode)
                {
                    characters.Add(character);
                }
            }
        }

        // One buffer of ten is shared by every overlap query below, so only the first hit of each
        // query is kept for the touching collider.
        var colliders = new Collider2D[10];

        foreach (var character in characters)
        {
            var state = new CharacterBuildState();

            // The support is searched in order: a LEVEL_BOUND collider currently touched, then any
            // collider on layer 12 overlapping the body, then any on layer 11.
            state.touchingCollider = character._physicsManager.GetCurrentlyTouchingCollider(LayerType.LEVEL_BOUND, true);
            if (state.touchingCollider == null)
            {
                var filter = new ContactFilter2D();
                filter.SetLayerMask(1 << 12);
                if (character._physicsManager._bodyCollider.OverlapCollider(filter, colliders) > 0)
                {
                    state.touchingCollider = colliders[0];
                }
            }

            if (state.touchingCollider == null)
            {
                var filter = new ContactFilter2D();
                filter.SetLayerMask(1 << 11);
                if (character._physicsManager._bodyCollider.OverlapCollider(filter, colliders) > 0)
                {
                    state.touchingCollider = colliders[0];
                }
            }

            {
                // Among character-only colliders, any carrying IsInsideCollider marks the
                // character as inside; if several match, the last one sets the structure.
                var count = character._physicsManager.GetCurrentlyTouchingColliders(LayerType.COLLIDE_CHARACTERS_ONLY, true, colliders);
                for (int i = 0; i < count; i++)
                {
                    var insideCollider = colliders[i].GetComponent<IsInsideCollider>();
                    if (insideCollider)
                    {
                        state.insideCollider = insideCollider;
                        state.inside = true;
                        state.structure = insideCollider.GetComponentInParent<BoatStructure>();
                    }
                }
            }

            // If the character is not inside a building, the building owning the collider it
            // stands on is used instead.
            if (state.structure == null && state.touchingCollider != null)
            {
                state.structure = state.touchingCollider.GetComponentInParent<BoatStructure>();
            }

            if (state.structure != null)
            {
                // The building's position at freeze time; RestoreCharacterStates moves the
                // character by the difference from this.
                state.buildingPositionBeforeMove = state.structure.transform.position;
            }

            state.spiritManager = character.GetComponent<SpiritManager>();
            state.hadTouchingCollider = state.touchingCollider != null;
            state.hadStructure = state.structure != null;
            
            _characterStates[character] = state;

            // The interacting character keeps its controller, animator and synced sprites visible;
            // the others are hidden until the restore step.
            if (character._behaviourManager != _interacting)
            {
                character._controller.gameObject.SetActive(false);
                character._animator.gameObject.SetActive(false);
                if (character._syncSprites != null)
                {
                    character._syncSprites.gameObject.SetActive(false);
                }
            }
            
            character._audioManager?.MuteAll();
            
            // Stopping simulation keeps frozen characters from falling or being pushed while
            // buildings are moved under them.
            character._physicsManager._bodyCollider.attachedRigidbody.simulated = false;
        }
        
        // When the player opens build mode the cat's current behaviour is interrupted, and the
        // other way round, unless CanInterruptBehaviour refuses.
        if (_interacting._character == GameUtil.PlayerCharacter)
        {
            if (CanInterruptBehaviour(GameUtil.CatCharacter._behaviourManager))
            {
                GameUtil.CatCharacter._behaviourManager._lastBehaviour.Interrupt();
            }
        }

        if (_interacting._character == GameUtil.CatCharacter)
        {
            if (CanInterruptBehaviour(GameUtil.PlayerCharacter._behaviourManager))
            {
                GameUtil.PlayerCharacter._behaviourManager._lastBehaviour.Interrupt();
            }
        }
    }

    /// <summary>
    /// True only when the manager has a last behaviour and it is neither a dive nor a swim
    /// behaviour, so those two are left running.
    /// </summary>
    private bool CanInterruptBehaviour(BehaviourManager behaviourManager)
    {
        var lastBehaviour = behaviourManager._lastBehaviour;
        return lastBehaviour && !(lastBehaviour is PlayerDiveBehaviour) &&
               !(lastBehaviour is PlayerSwimBehaviour);
    }
    
    /// <summary>
    /// Reverses RecordCharacterStates for each recorded character that still exists and still has
    /// _saveStateInBuildMode. A state is invalid when its building was removed, deactivated, left
    /// near the bottom of the constructible area or marked _dontAjustPositionInBuildMode, or when
    /// its touching collider is gone or disabled. Invalid characters get their agenda and next
    /// conversation refreshed and are respawned; every character is then shown, unmuted and
    /// simulated again.
    /// </summary>
    private void RestoreCharacterStates()
    {
        foreach (var kvp in _characterStates)
        {
            var character = kvp.Key;
            var state = kvp.Value;

            if (character == null) continue;
            if (!character._saveStateInBuildMode) continue;

            var invalidState = false;
            
            if (state.hadStructure)
            {
                if (state.structure != null && state.structure.gameObject != null && state.structure.gameObject.activeInHierarchy
                    && !character._dontAjustPositionInBuildMode) // used for huge buildings, that players should never actually delete, ex. 'ConstructedGround'
                {
                    var groundBreakPosition = GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y;
                    // The offset is measured from the bottom edge of the constructible area. With
                    // the bottom at y = 2, a building now at y = 2.3 is within 0.5, so the state
                    // is invalid and the character respawns; a building at y = 5 carries the
                    // character by its own move.
                    var structOffset = state.structure.transform.position.y - groundBreakPosition;

                    if (Mathf.Abs(structOffset) > 0.5f)
                    {
                        var offset = (Vector2)state.structure.transform.position - state.buildingPositionBeforeMove;
                        // Only x and y of the building's move are added, so the character keeps
                        // its own z.
                        character.transform.position += (Vector3)offset;
                    }
                    else
                    {
                        invalidState = true;
                    }
                }
                else
                {
                    invalidState = true;
                }
            }

            if (state.hadTouchingCollider)
            {
                if (state.touchingCollider == null || !state.touchingCollider.gameObject.activeInHierarchy || !state.touchingCollider.isActiveAndEnabled)
                {
                    invalidState = true;
                }
            }

            if (invalidState)
            {
                if (character._agenda != null)
                {
                    character._agenda.UpdateEntries();
                }

                if (character._conversationManager != null)
                {
                    character._conversationManager.UpdateNextConversation();
                }

                if (state.spiritManager != null)
                {
                    // Characters with a SpiritManager go to their spawn point. The player is
                    // placed at the cat's feet facing the cat's last direction, and the cat at the
                    // player's; any other character without one keeps its position.
                    character.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
                }
                else
                {
                    if (character == GameUtil.PlayerCharacter)
                    {
                        SetupCharacterStartState(character, GameUtil.CatCharacter._physicsManager.feetPosition,
                            GameUtil.CatCharacter._behaviourManager.lastActiveDirection,
                            state.insideCollider ? state.insideCollider._seeInsideMask : null);
                    }
                    else if (character == GameUtil.CatCharacter)
                    {
                        SetupCharacterStartState(character, GameUtil.PlayerCharacter._physicsManager.feetPosition,
                            GameUtil.PlayerCharacter._behaviourManager.lastActiveDirection,
                            state.insideCollider ? state.insideCollider._seeInsideMask : null);
                    }
                }
            }

            character._controller.gameObject.SetActive(true);
            character._animator.gameObject.SetActive(true);
            if (character._syncSprites != null)
            {
                character._syncSprites.gameObject.SetActive(true);
            }
            
            character._audioManager?.UnmuteAll();
            
            character._physicsManager._bodyCollider.attachedRigidbody.simulated = true;
        }
        
        // Emptying the map means a second restore without a new record does nothing.
        _characterStates.Clear();
    }

    /// <summary>
    /// Resets a character for placement at a new foot position: it clears the z-layer override,
    /// leaves the given see-inside mask, zeroes the velocity, moves the feet, interrupts the
    /// running behaviour and sets the facing direction on both the manager and that behaviour.
    /// </summary>
    private void SetupCharacterStartState(Character character, Vector2 startPosition, Vector2 startDirection, SeeInsideMask insideMask = null)
    {
        character._physicsManager.ClearZLayerOverride();

        if (insideMask != null)
        {
            insideMask.ExitInside(character._behaviourManager, true);
        }

        var body = character.GetComponent<Rigidbody2D>();
        body.velocity = Vector2.zero;
        
        var physicsManager = character.GetComponent<PhysicsManager>();
        physicsManager.feetPosition = (Vector2)new Vector3(startPosition.x, startPosition.y, GameUtil.PlayerObject.transform.position.z);

        if (character._behaviourManager._lastBehaviour)
        {
            character._behaviourManager._lastBehaviour.Interrupt();
        }
        character._behaviourManager.lastActiveDirection = startDirection;
        if (character._behaviourManager._lastBehaviour != null)
        {
            character._behaviourManager._lastBehaviour.LastActiveDirection = startDirection;
        }
        
        if (character == GameUtil.CatCharacter)
        {
            // pretty ugly, but the cat leaves their 'vista' scene in an invalid state, let's make sure we restore the cat to a valid state when not in interact with them
            var controller = GameUtil.CatCharacter._controller.GetComponentInChildren<NPCController>();
            if (controller == null)
            {
                Debug.LogError("This line has failed because we changed the fundamental structure of the cat", gameObject);
                return;
            }
            controller.enabled = false;
            // Disabling then enabling the NPC controller re-runs its enable callbacks.
            controller.enabled = true;
        }
    }

    /// <summary>
    /// Photo mode drives the camera; cancel plays the exit sound and ends the whole interaction,
    /// not just VIEW.
    /// </summary>
    private void ViewStateUpdate()
    {
        if(CanTakeInput())
        {
            _photoMode.UpdateController();
            if (_controller.GetActionStart(_cancel))
            {
                AudioManager.PlaySound("UI", "Photo_Out");
                _lastInputTime = Time.realtimeSinceStartup;
                Interactable.InteractEnd(Interacting);
            }
        }
    }

    /// <summary>
    /// The salvage dialog receives accept and cancel only while it is open and the input throttle
    /// allows. Cancel rolls every structure back to its snapshot and returns to PLACING if a
    /// structure is still held, otherwise to EDIT. A confirmed refund destroys the building and its
    /// linked zipline, then returns to EDIT.
    /// </summary>
    private void DeleteBuildingStateUpdate()
    {
        var canTakeInput = CanTakeInput();

        if((_destroyBuildingDisplay.Opened && _controller.GetActionStart(_accept)) && canTakeInput)
        {
            _destroyBuildingDisplay.UpdateDisplay(_accept);
        }

        if((_destroyBuildingDisplay.Opened && _controller.GetActionStart(_cancel)) && canTakeInput)
        {
            _destroyBuildingDisplay.UpdateDisplay(_cancel);

            // restore all the prior building positions without storing them using SaveData+LoadData
            foreach (var boatComponent in _components)
            {
                var nextWorldPosition = Vector3.zero;
                _initialBoatStructurePositions.TryGetValue(boatComponent.IDComponent.GetSubID(), out nextWorldPosition);
                if (nextWorldPosition != Vector3.zero)
                {
                    // Here the snapshot is applied through MoveStructure rather than by writing
                    // localPosition directly as the placing cancel does.
                    boatComponent.MoveStructure(nextWorldPosition);
                }
            }

            _isTransitioningToDestroyUI = false;
            
            if (_currentStructure != null)
            {
                TransitionToState(BuildModeState.PLACING);
            }
            else
            {
                TransitionToState(BuildModeState.EDIT);
            }
            
            AudioManager.PlaySound("UI", "Cancel");
        }

        if (_destroyBuildingDisplay.Opened && _destroyBuildingDisplay.BuildingRefunded)
        {
            // The dialog's own structure is the one destroyed, which covers both paths into
            // DELETE: from EDIT with a hovered building and from PLACING with a held one.
            _currentStructure = _destroyBuildingDisplay.GetCurrentStructure();
            _destroyBuildingDisplay.Close();
            
            // Must run while _currentStructure is still set, because it reads the zipline link
            // from it.
            CheckDeleteOtherZipline();

            _components.Remove(_currentStructure);
            _currentStructure.DestroyComponent();
            _currentStructure = null;

            _isTransitioningToDestroyUI = false;
            
            AudioManager.PlaySound("UI", "Shipyard_Salvage_Building");
            // Poles are shown again on every remaining zipline, since IsPlacingValid may have
            // hidden some where ziplines overlapped.
            foreach (var boatComponent in _components)
            {
                if (boatComponent._isZipline)
                {
                    boatComponent._automaticPole.ShowPole();
                }
            }
            foreach (var component in _components)
            {
                component.Refresh();
            }
            _buildSmoke.Play();
            TransitionToState(BuildModeState.EDIT);
        }
    }

    /// <summary>
    /// Runs every frame in PLACING and once right after entering it. It moves the held structure in
    /// cell steps and validates it. A valid spot shows the placement colour; an invalid spot that
    /// overlaps one other existing building marks that building as a swap target. Accept, cancel or
    /// delete is then handled, and finally the held structure is raised to z 21500 unless the
    /// delete dialog or a first zipline took over.
    /// </summary>
    private void PlacingStateUpdate()
    {
        if (_currentStructure._isHouse)
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT, true);
        }
        else
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT);
        }

        var buildStructureMovement = GetCursorDeplacement();
        Vector3 currentStructPosition = _currentStructure.transform.localPosition;
        // The held structure is flattened to z 0 before moving and validating; the raise at the
        // end of the method restores the 21500 offset each frame.
        _currentStructure.transform.localPosition = new Vector3(currentStructPosition.x, currentStructPosition.y, 0);
        if (buildStructureMovement != Vector3.zero)
        {
            AudioManager.PlaySound("UI", "Cycle");
            _currentStructure.MoveStructureBy(buildStructureMovement, _buildmodeCameraController);
            for (int i = 0; i < _components.Count; i++)
            {
                // Moving every structure by zero refreshes parts that depend on neighbours after
                // the held one moved.
                _components[i].MoveStructureBy(Vector3.zero, null);
            }
        }

        var isPlacingValid = IsPlacingValid();
        UpdatePlacingColor(isPlacingValid);
        UpdateZipline(false);
        
        bool showIsCollidingOtherBuildingThanCurrent = false;
        bool foundStructureToSwitchTo = false;
        
        var replacementStructure = FindClosestCollidingBuilding();
        if(!isPlacingValid && replacementStructure != null)
        {
            // A swap is only offered if the held structure overlaps nothing besides that closest
            // building.
            showIsCollidingOtherBuildingThanCurrent = IsCollidingOtherBuildingThanCurrent(replacementStructure);
        }
        else
        {
            foreach (var boatS in _components)
            {
                if (boatS != _currentStructure)
                {
                    Vector3 componentPos = boatS.transform.localPosition;
                    boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
                    SetZOfInsideBuildingGameObject(boatS, false);
                }
            }
        }
        
        // Swapping needs an invalid spot, an existing held structure and exactly one overlapped
        // building. The swap target is raised to z 21500 like the held structure, along with its
        // linked zipline; a building named "StellaHome" is marked but not raised.
        if (!isPlacingValid && replacementStructure != null && !_isCurrentStructureNew && !showIsCollidingOtherBuildingThanCurrent)
        {
            _buildModeMaterial.SetColor("_ColorMult", _validSwitchColor);

            if (replacementStructure.name != "StellaHome")
            {
                foreach (var boatS in _components)
                {
                    if (boatS != _currentStructure && boatS != replacementStructure)
                    {
                        Vector3 componentPos = boatS.transform.localPosition;
                        boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
                        SetZOfInsideBuildingGameObject(boatS, false);
                    }
                }

                _buildModeMaterial.SetColor("_ColorMult", _validSwitchColor);
                Vector3 replacementPos = replacementStructure.transform.position;
                replacementStructure.transform.position = new Vector3(replacementPos.x, replacementPos.y, 21500);
                SetZOfInsideBuildingGameObject(replacementStructure, true);
                if (replacementStructure._isZipline)
                {
                    // Find returns null when no partner carries the linked ID, in which case the
                    // next line throws.
                    BoatStructure link = GameUtil.BoatManager.GetBoatComponents<BoatStructure>().Find(p => p.IDComponent.GetSubID() == replacementStructure._automaticZipline.LinkedZipline.linkedZiplineID);
                    Vector3 otherZiplinePos = link.transform.position;
                    link.transform.position = new Vector3(otherZiplinePos.x, otherZiplinePos.y, 21500);
                }
            }

            foundStructureToSwitchTo = true;
        }

        var isTakingInput = CanTakeInput();
        bool needToHideCurrentStructure = true;
        if (_controller.GetActionStart(_accept) && isTakingInput)
        {
            _lastInputTime = Time.realtimeSinceStartup;
            if (isPlacingValid)
            {
                // Existing structures are placed for free; new ones must pass
                // CanBuyCurrentComponent.
                if (!_isCurrentStructureNew || (_isCurrentStructureNew && CanBuyCurrentComponent()))
                {
                    // The event carries the offset from the grid's bottom-left corner in x and y.
                    Vector2 variation = _currentStructure.transform.position - _buildGrid.transform.position;
                    var buildingPlacedEvent = new BuildingPlacedEventParams(GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene), variation, _currentStructure.gameObject);
                    GameUtil.EventManager.FireEvent(GameEventType.BUILDING_PLACED, buildingPlacedEvent);
                    ActionDelegateOverride.Invoke(GameUtil.BoatManager.BoatChanged);
                    SetZOfInsideBuildingGameObject(_currentStructure, false);
                    if (_isCurrentStructureNew)
                    {
                        if (_currentStructure._isZipline)
                        {
                            // A new zipline without a link is the first of a pair. It is bought,
                            // marked as the first end, registered with the boat and kept held. The
                            // second-zipline flag is set, and the same building's scene is loaded
                            // again so that SceneLoaded and OnComponentSpawned can pair the
                            // spawned copy with this one.
                            if (!_currentStructure._automaticZipline.LinkedZipline.isSet)
                            {
                                BuyCurrentComponent();
                                _currentStructure._automaticZipline.SetLinkedZipline(true, "", "");
                                _currentStructure._automaticPole.ShowPole();
                                needToHideCurrentStructure = false;
                                GameUtil.BoatManager.AddBoatComponent(_currentStructure);
                                GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE, true);
                                StartCoroutine(ActivateSelectedItemAsync(GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene)));
                            }
                            else
                            {
                                GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE);
                                // The second zipline is not charged here; CanBuyCurrentComponent
                                // let it through because of the second-zipline flag, which is now
                                // cleared.
                                if (!_currentStructure._automaticZipline.LinkedZipline.isFirstZipline)
                                {
                                    _otherZipline = null;
                                    TransitionToState(BuildModeState.PICKER);
                                }
                            }
                        }
                        else
                        {
                            BuyCurrentComponent();
                            GameUtil.BoatManager.AddBoatComponent(_currentStructure);
                            TransitionToState(BuildModeState.PICKER);
                        }
                    }
                    else
                    {
                        // A moved existing structure only needs registering again before returning
                        // to EDIT, where ExitPlacingState has already dropped it.
                        GameUtil.BoatManager.AddBoatComponent(_currentStructure);
                        TransitionToState(BuildModeState.EDIT);
                    }
                    AudioManager.PlaySound("UI", "Shipyard_Build");
                }
                else
                {
                    AudioManager.PlaySound("UI", "Invalid_Action");
                }
            }
            else if (!isPlacingValid && foundStructureToSwitchTo && !_isCurrentStructureNew)
            {
                Vector2 variation = _currentStructure.transform.position - _buildGrid.transform.position;
                var buildingPlacedEvent = new BuildingPlacedEventParams(GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene), variation, _currentStructure.gameObject);
                GameUtil.EventManager.FireEvent(GameEventType.BUILDING_PLACED, buildingPlacedEvent);

                ActionDelegateOverride.Invoke(GameUtil.BoatManager.BoatChanged);

                // The held structure is left where it is and the swap target becomes the held one.
                // Re-entering PLACING runs the exit step, which keeps the new held structure
                // because of the switching flag, and then the entry step takes a fresh snapshot.
                _isSwitchingBuildings = true;
                SetZOfInsideBuildingGameObject(_currentStructure, false);
                _currentStructure = replacementStructure;
                TransitionToState(BuildModeState.PLACING);
                AudioManager.PlaySound("UI", "Shipyard_Swap");
            }
            else
            {
                AudioManager.PlaySound("UI", "Invalid_Action");
            }
        }
        else if (_controller.GetActionStart(_cancel) && isTakingInput)
        {
            AudioManager.PlaySound("UI", "Cancel");
            _lastInputTime = Time.realtimeSinceStartup;

            // Existing structures, and any swapped ones, go back to the snapshot taken when
            // placing began.
            if (!_isCurrentStructureNew || _isSwitchingBuildings)
            {
                foreach (var boatComponent in _components)
                {
                    var nextWorldPosition = Vector3.zero;
                    _initialBoatStructurePositions.TryGetValue(boatComponent.IDComponent.GetSubID(), out nextWorldPosition);
                    if (nextWorldPosition != Vector3.zero)
                    {
                        boatComponent.transform.localPosition = nextWorldPosition;
                    }
                }
            }

            // Cancelling a new structure destroys it and any partner zipline. A second zipline
            // also refunds the first one's cost, since the first was already paid for.
            if (_isCurrentStructureNew && !foundStructureToSwitchTo)
            {
                CheckDeleteOtherZipline();
                GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE);
                if (_currentStructure._isZipline && _currentStructure._automaticZipline.LinkedZipline.isSet)
                {
                    BoatComponentData data = GameUtil.DataManager.GetBoatStructureData(_currentStructure.originalScene);
                    if (data == null)
                    {
                        data = GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene);
                    }
                    GameUtil.MainInventory.AddItems(data.GetPreviousItemRequirements(), false);
                    foreach (var item in data.GetPreviousItemRequirements())
                    {
                        GameUtil.ActivityLog.SendItemCollectMessage(item.Item, item.Quantity);
                    }
                    GameUtil.CurrencyManager.currency += data.GetPreviousGlimCost();
                }

                _currentStructure.DestroyComponent();
                _components.Remove(_currentStructure);
                _currentStructure = null;
            }
                        
            foreach (var component in _components)
            {
                component.Refresh();
            }

            ActionDelegateOverride.Invoke(GameUtil.BoatManager.BoatChanged);

            if (_isCurrentStructureNew)
            {
                TransitionToState(BuildModeState.PICKER);
            }
            else
            {
                TransitionToState(BuildModeState.EDIT);
            }
        }
        else if (_controller.GetAction(_delete) && isTakingInput && !_isCurrentStructureNew && !GameFlagManager.GetInstance().HasFlag(GameFlag.DEMO_FLOW))
        {
            var boatComponent = GameUtil.DataManager.GetBoatStructureData(_currentStructure.originalScene);
            if (boatComponent == null)
            {
                boatComponent = GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene);
            }

            // Structure data is looked up first, building data second; if neither exists nothing
            // happens.
            if (boatComponent != null && boatComponent._canBeDestroyed && boatComponent._destroyCondition.Evaluate())
            {
                Vector3 currPosition = _currentStructure.transform.localPosition;
                // Flattening to z 0 and skipping the final raise leaves the structure at its
                // normal depth while the dialog is open.
                _currentStructure.transform.localPosition =
                    new Vector3(currPosition.x, currPosition.y, 0);
                SetZOfInsideBuildingGameObject(_currentStructure, false);

                needToHideCurrentStructure = false;
                _isTransitioningToDestroyUI = true;
                _destroyBuildingDisplay.Initialize(_currentStructure);
                TransitionToState(BuildModeState.DELETE);
            }
        }

        // z 21500 is the same offset used for hovered and swap-target structures; the partner
        // zipline is raised with the held one.
        if (_currentStructure != null && needToHideCurrentStructure)
        {
            Vector3 currPos = _currentStructure.transform.position;
            _currentStructure.transform.position =
                new Vector3(currPos.x, currPos.y, 21500);
            SetZOfInsideBuildingGameObject(_currentStructure, true);
            if (_currentStructure._isZipline && _otherZipline != null)
            {
                Vector3 otherLinkPos = _otherZipline.transform.position;
                _otherZipline.transform.position =
                    new Vector3(otherLinkPos.x, otherLinkPos.y, 21500);
            }
        }
    }

    /// <summary>
    /// Decides whether the held new structure may be bought. A building that is first-free and
    /// never built before passes; a unique building already on the boat fails; the second zipline
    /// of a pair passes. Anything else needs enough currency and every listed item quantity: with a
    /// cost of 50 and 40 in currency, this returns false without checking items.
    /// </summary>
    private bool CanBuyCurrentComponent()
    {
        var data = GameUtil.DataManager.GetBoatStructureData(_currentStructure.originalScene);
        if (data == null)
        {
            data = GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene);
        }
        if (data == null)
        {
            Debug.LogError("Could not find BoatBuildingData for scene : " + _currentStructure.originalScene);
            return false;
        }

        // The first-free check comes before the unique check, so a first-free building never built
        // before passes even if it is unique.
        if (data._isFirstOneFree)
        {
            var built = GameUtil.BoatManager.HasBuildingBeenBuiltBefore(data.scene.Name);
            if (!built)
            {
                return true;
            }
        }

        if (data._isUnique)
        {
            var built = GameUtil.BoatManager.HasBuilding(data.scene.Name);
            if (built)
            {
                return false;
            }
        }
        
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE))
        {
            return true;
        }

        if (GameUtil.CurrencyManager.currency >= data.GetGlimCost())
        {
            foreach (var itemStack in data.GetItemRequirements())
            {
                if (!GameUtil.MainInventory.HasItemQuantity(itemStack.Item, itemStack.Quantity))
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the glim cost and every required item from the player and refreshes the picker's cost
    /// display. It does not check affordability itself, so callers check CanBuyCurrentComponent
    /// first.
    /// </summary>
    private void BuyCurrentComponent()
    {
        var data = GameUtil.DataManager.GetBoatStructureData(_currentStructure.originalScene);
        if (data == null)
        {
            data = GameUtil.DataManager.GetBoatBuildingData(_currentStructure.originalScene);
        }
        
        if (data == null)
        {
            Debug.LogError("Could not find BoatBuildingData for scene : " + _currentStructure.originalScene);
            return;
        }

        GameUtil.CurrencyManager.currency -= data.GetGlimCost();
        foreach (var itemStack in data.GetItemRequirements())
        {
            GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity, false);
        }

        _display.UpdateCost();
    }

    private void UpdatePlacingColor(bool validPosition)
    {
        _buildModeMaterial.SetColor("_ColorMult", validPosition ? _validPlacementColor : _invalidPlacementColor);
    }

    /// <summary>
    /// Finds the structure under the cursor with CheckForComponent, unless called again for a
    /// zipline's partner, and marks it as hovered. Every other structure is flattened to z 0, the
    /// build camera is drawn onto the quad, the hover colour is set and the hovered one is raised
    /// to z 21500. With excludeStellaHome, a building named "StellaHome" is found but not marked.
    /// When nothing is found, every structure is flattened.
    /// </summary>
    public BoatStructure CheckIfHoveringOverBuilding(BoatStructure structure, bool excludeStellaHome = false, bool checkedSecondStructure = false)
    {
        if (!checkedSecondStructure)
        {
            structure = CheckForComponent(_buildPointer.transform.position);
        }
        
        if (structure != null)
        {
            if (structure._isZipline && !checkedSecondStructure)
            {
                var otherStruct =
                    GameUtil.BoatManager.GetBoatComponents<BoatStructure>().Find(p =>
                        p.IDComponent.GetSubID() == structure._automaticZipline.LinkedZipline.linkedZiplineID);
                if (otherStruct != null)
                {
                    // The partner zipline goes through the same marking first, and the outer pass
                    // then skips flattening that partner, so both ends of the pair stay raised;
                    // the inner call's return value is not used.
                    CheckIfHoveringOverBuilding(otherStruct, excludeStellaHome, true);
                }
            }

            if (!excludeStellaHome || (excludeStellaHome && structure.name != "StellaHome"))
            {
                foreach (BoatStructure boatS in _components)
                {
                    if (!structure._isZipline || (structure._isZipline && (!boatS._isZipline || (boatS._isZipline && boatS._automaticZipline.LinkedZipline.linkedZiplineID != structure.IDComponent.GetSubID()))))
                    {
                        Vector3 componentPos = boatS.transform.localPosition;
                        boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
                        SetZOfInsideBuildingGameObject(boatS, false);
                    }
                }

                _quad.SetActive(true);
                RenderBuildCamera();
                _buildModeMaterial.SetColor("_ColorMult", _hoveredColor);
                Vector3 structurePos = structure.transform.position;
                structure.transform.position = new Vector3(structurePos.x, structurePos.y, 21500);
                SetZOfInsideBuildingGameObject(structure, true);
                return structure;
            }
        }

        // go back to the frontground those buildings
        foreach (BoatStructure boatS in _components)
        {
            Vector3 componentPos = boatS.transform.localPosition;
            boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
            SetZOfInsideBuildingGameObject(boatS, false);
        }

        return structure;
    }

    /// <summary>
    /// Refreshes the structure's rendering layer masks, then finds the first object tagged
    /// "InsideBuilding" whose parent BoatStructure is this one. An inside object whose z lies
    /// beyond ±10750 is moved 21500 back toward zero, so z 21500 or −21500 becomes 0, while one
    /// already within the band stays put. The tag search scans the scene on every call.
    /// </summary>
    public void SetZOfInsideBuildingGameObject(BoatStructure structure, bool buildingSelected)
    {
        RenderingLayerMaskUpdater.SetupFor(structure.gameObject, false, true);

        GameObject[] insideGameObjects = GameObject.FindGameObjectsWithTag("InsideBuilding");
        GameObject insideGameObject = null;
        foreach (var ins in insideGameObjects)
        {
            if (ins.GetComponentInParent<BoatStructure>() == structure)
            {
                insideGameObject = ins;
                break;
            }
        }

        if(insideGameObject != null)
        {
            if (insideGameObject.transform.position.z < -10750)
            {
                insideGameObject.transform.position += Vector3.forward * 21500;
            }
            else if (insideGameObject.transform.position.z > 10750)
            {
                insideGameObject.transform.position -= Vector3.forward * 21500;
            }
        }
    }

    /// <summary>
    /// Cursor mode for moving, salvaging and leaving. The salvage prompt is greyed out for houses
    /// and for buildings that cannot be destroyed now. The cursor moves in cells clamped to the
    /// grid, and after _timeBeforeShowBuilding idle seconds the hovered building's name appears.
    /// Accept grabs a building into PLACING, held delete opens the salvage dialog, and cancel ends
    /// the interaction.
    /// </summary>
    private void EditStateUpdate()
    {
        _currentHoveredStructure = CheckIfHoveringOverBuilding(_currentHoveredStructure, true, false);

        if (_currentHoveredStructure == null)
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT);
        }

        if (_currentStructure == null)
        {
            if (_currentHoveredStructure != null)
            {
                if (_currentHoveredStructure._isHouse)
                {
                    GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT, true);
                }
                else
                {
                    BoatBuildingData data = GameUtil.DataManager.GetBoatBuildingData(_currentHoveredStructure.originalScene);
                    if (data._canBeDestroyed && data._destroyCondition.Evaluate())
                    {
                        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT);
                    }
                    else
                    {
                        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SALVAGE_PROMPT_GREYEDOUT, true);
                    }
                }
            }
            
            var addedMovement = GetCursorDeplacement();
            if (addedMovement != Vector3.zero)
            {
                _buildingNameDisplay.HideDisplay();
                AudioManager.PlaySound("UI", "Cycle");
                _buildPointer.transform.position += addedMovement;
                // Clamping keeps the cursor inside the grid: with a grid from x = 0 to 10, a step
                // right from 10 lands on 11 and is pulled back to 10.
                _buildPointer.transform.position = new Vector3(
                    Mathf.Clamp(_buildPointer.transform.position.x, _gridBounds.min.x, _gridBounds.max.x),
                    Mathf.Clamp(_buildPointer.transform.position.y, _gridBounds.min.y, _gridBounds.max.y),
                    _buildPointer.transform.position.z);
            }
            else if (Time.realtimeSinceStartup >= _timeBeforeShowBuilding + _lastMoveTime 
                    && Time.realtimeSinceStartup >= _timeBeforeShowBuilding + _lastInputTime
                    && _buildingNameDisplay.IsHidden
                    && _currentHoveredStructure != null)
            {
                _buildingNameDisplay.SetAndShowDisplay((string)GameUtil.DataManager.GetBoatBuildingData(_currentHoveredStructure.originalScene)._componentNameLOC, _buildPointer.transform.position);
            }

            var isTakingInput = CanTakeInput();
            if (_controller.GetActionStart(_accept) && isTakingInput)
            {
                _lastInputTime = Time.realtimeSinceStartup;
                // The smallest structure under the cursor wins, with the hovered one as a
                // fallback.
                _currentStructure = CheckForComponent(_buildPointer.transform.position);
                if (_currentStructure == null && _currentHoveredStructure != null)
                {
                    _currentStructure = _currentHoveredStructure;
                }
                
                // Player can no longer move the StellaHome structure.
                if (_currentStructure != null && _currentStructure.name == "StellaHome")
                {
                    _currentStructure = null;
                }

                if (_currentStructure != null)
                {
                    _buildingNameDisplay.HideDisplay();
                    // Stored before the transition, because entering PLACING runs a placing update
                    // at once.
                    _currentStructureInitialPosition = _currentStructure.transform.position;
                    _buildPointer.transform.position = _currentStructure.Bounds.center;
                    _isCurrentStructureNew = false;
                    AudioManager.PlaySound("UI", "Grab");
                    TransitionToState(BuildModeState.PLACING);
                    // Recorded after the transition so ExitPlacingState can put the cursor back at
                    // the same spot relative to the building wherever it is dropped.
                    _grabbedBuildingOffset = _buildPointer.transform.position  - _currentStructure.transform.position;
                }
            }
            else if (_controller.GetAction(_delete) && isTakingInput && _currentHoveredStructure != null && !GameFlagManager.GetInstance().HasFlag(GameFlag.DEMO_FLOW))
            {
                var boatComponent = GameUtil.DataManager.GetBoatStructureData(_currentHoveredStructure.originalScene);
                if (boatComponent == null)
                {
                    boatComponent = GameUtil.DataManager.GetBoatBuildingData(_currentHoveredStructure.originalScene);
                }
                _buildingNameDisplay.HideDisplay();
                if (boatComponent != null && boatComponent._canBeDestroyed && boatComponent._destroyCondition.Evaluate())
                {
                    Vector3 currPosition = _currentHoveredStructure.transform.position;
                    _currentHoveredStructure.transform.position = new Vector3(currPosition.x, currPosition.y, 0);
                    SetZOfInsideBuildingGameObject(_currentHoveredStructure, false);
                    _isTransitioningToDestroyUI = true;
                    _destroyBuildingDisplay.Initialize(_currentHoveredStructure);
                    TransitionToState(BuildModeState.DELETE);
                }
            }
            else if (_controller.GetActionStart(_cancel) && isTakingInput)
            {
                if (_currentHoveredStructure != null)
                {
                    SetZOfInsideBuildingGameObject(_currentHoveredStructure, false);
                }
                AudioManager.PlaySound("UI", "Close");
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(_cancel);
                _buildingNameDisplay.HideDisplay();
                Interactable.InteractEnd(Interacting);
            }
        }
        else
        {
            // A structure still held on arrival in EDIT is moved to the build position and placed
            // again.
            _currentStructure.MoveStructure(_buildPosition.transform.position);
            TransitionToState(BuildModeState.PLACING);
        }
    }

    private void UpgradeStateUpdate()
    {
        if (!_upgradeDisplay.visible)
        {
            Interactable.InteractEnd(Interacting);
        }
    }

    /// <summary>
    /// The picker display receives directions, tab changes, accept or interact, and apply or
    /// commit; cancel closes it and ends the interaction. Cancel and accept are ignored while the
    /// display waits for a chosen structure to spawn. Direction is read on its own, while the
    /// button checks form one chain, so at most one button is handled per frame.
    /// </summary>
    private void PickerStateUpdate()
    {
        var isTakingInput = CanTakeInput();
        if (isTakingInput)
        {
            var normalizedDirection = _controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
            if (normalizedDirection != Vector2.zero)
            {
                AudioManager.PlaySound("UI", "Cycle");
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(normalizedDirection);
            }
            if (_controller.GetActionStart(_cancel) && !_display._isWaitingForBuildindSpawn)
            {
                AudioManager.PlaySound("UI", "Close");
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(_cancel);
                Interactable.InteractEnd(Interacting);
            }
            else if (_controller.GetActionStart(InputType.CHANGE_TAB_LEFT))
            {
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(InputType.CHANGE_TAB_LEFT);
                AudioManager.PlaySound("UI", "Side_Select");
            }
            else if (_controller.GetActionStart(InputType.CHANGE_TAB_RIGHT))
            {
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(InputType.CHANGE_TAB_RIGHT);
                AudioManager.PlaySound("UI", "Side_Select");
            }
            else if ((_controller.GetActionStart(_accept) || _controller.GetActionStart(InputType.INTERACT)) && !_display._isWaitingForBuildindSpawn)
            {
                _lastInputTime = Time.realtimeSinceStartup;
                // Interact is checked before accept, so if both start in the same frame only
                // interact is forwarded.
                if (_controller.GetActionStart(InputType.INTERACT))
                {
                    _display.UpdateDisplay(InputType.INTERACT);
                }
                else if (_controller.GetActionStart(_accept))
                {
                    _display.UpdateDisplay(_accept);
                }
            }
            else if (_controller.GetActionStart(InputType.UI_APPLY) || _controller.GetActionStart(InputType.UI_COMMIT_TRADE))
            {
                _lastInputTime = Time.realtimeSinceStartup;
                _display.UpdateDisplay(InputType.UI_APPLY);
            }
        }
    }

    /// <summary>
    /// Furnishing mode. Without a held structure it works like EDIT's cursor, with hover and name
    /// popup but no clamp to the grid, and accept opens the customization display for a building
    /// that can be customized and has a see-inside mask. With a structure held, directions, accept
    /// and apply go to that display, and cancel closes it and restores the cursor.
    /// </summary>
    private void CustomizeStateUpdate()
    {
        var isTakingInput = CanTakeInput();
        if (_currentStructure == null)
        {
            _currentHoveredStructure = CheckIfHoveringOverBuilding(_currentHoveredStructure, true, false);

            var addedMovement = GetCursorDeplacement();
            if (addedMovement != Vector3.zero)
            {
                AudioManager.PlaySound("UI", "Cycle");
                _buildPointer.transform.position += addedMovement;
                _buildingNameDisplay.HideDisplay();
            }
            else if (Time.realtimeSinceStartup >= _timeBeforeShowBuilding + _lastMoveTime 
                     && Time.realtimeSinceStartup >= _timeBeforeShowBuilding + _lastInputTime
                     && _buildingNameDisplay.IsHidden
                     && _currentHoveredStructure != null)
            {
                _buildingNameDisplay.SetAndShowDisplay((string)GameUtil.DataManager.GetBoatBuildingData(_currentHoveredStructure.originalScene)._componentNameLOC, _buildPointer.transform.position);
            }

            if (_controller.GetActionStart(_accept) && isTakingInput)
            {
                _savedCursorPosition = _buildPointer.transform.position;
                _lastInputTime = Time.realtimeSinceStartup;
                _currentStructure = CheckForComponent(_buildPointer.transform.position);
                if (_currentStructure == null && _currentHoveredStructure != null)
                {
                    _currentStructure = _currentHoveredStructure;
                }
                
                if (_currentStructure != null && _currentStructure._canCustomize &&
                    _currentStructure._seeInsideMask != null && _currentStructure.name != "StellaHome")
                {
                    _buildPointer.transform.position = _currentStructure.Bounds.center;
                    _savedCursorPosition = _buildPointer.transform.position;
                    _buildPointerSprite.enabled = false;
                    _buildingNameDisplay.HideDisplay();
                    _customizationDisplay.Initialize(_currentStructure);
                    _customizationDisplay.Open();
                    // Extents are half-sizes. For a 4 × 3 building with an offset of 1, the
                    // extents become (7.5, 4) and the centre moves 1.25 units left of the
                    // building's centre.
                    var bounds = new Vector3((_currentStructure.Bounds.size.x + _boundsOffset) * 1.5f,
                        _currentStructure.Bounds.size.y + _boundsOffset, 0);
                    _customizeCameraBounds._cameraBounds.extents = bounds;
                    _customizeCameraBounds._cameraBounds.center =
                        _currentStructure.Bounds.center - Vector3.right * (bounds.x / 6);
                    _customizeCameraBounds.transform.position = Vector3.zero;
                    _customizeCameraBounds.gameObject.SetActive(true);

                    foreach (var boatS in _components)
                    {
                        Vector3 componentPos = boatS.transform.localPosition;
                        boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
                        SetZOfInsideBuildingGameObject(boatS, false);
                    }

                    if (!_currentStructure._isStation)
                    {
                        // Moving the dummy manager 1000 units up before it enters the mask places
                        // it away from the boat; stations skip this step.
                        _dummyBehaviourManager.transform.position = Vector3.up * 1000;
                        _currentStructure._seeInsideMask.EnterInside(_dummyBehaviourManager, false);
                    }
                }
                else if (_currentStructure != null)
                {
                    // A structure that cannot be customized is dropped at once; only a missing
                    // mask is logged.
                    if (_currentStructure._seeInsideMask == null)
                    {
                        Debug.LogError("SeeInside in BoatBuilding is null");
                    }
                    _currentStructure = null;
                }
            }
            else if (_controller.GetActionStart(_cancel) && isTakingInput)
            {
                if (_currentHoveredStructure != null)
                {
                    SetZOfInsideBuildingGameObject(_currentHoveredStructure, false);
                }
                AudioManager.PlaySound("UI", "Close");
                _lastInputTime = Time.realtimeSinceStartup;
                _customizationDisplay.Close();
                _buildingNameDisplay.HideDisplay();
                Interactable.InteractEnd(Interacting);
            }
        }
        else if (isTakingInput)
        {
            var normalizedDirection = _controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
            if (normalizedDirection != Vector2.zero)
            {
                AudioManager.PlaySound("UI", "Cycle");
                _lastInputTime = Time.realtimeSinceStartup;
                _customizationDisplay.UpdateDisplay(normalizedDirection);
            }

            if (_controller.GetActionStart(_cancel))
            {
                _buildPointer.transform.position = _savedCursorPosition;
                _buildPointerSprite.enabled = true;
                AudioManager.PlaySound("UI", "Cancel");
                _lastInputTime = Time.realtimeSinceStartup;
                _customizationDisplay.UpdateDisplay(_cancel);
                _customizationDisplay.Close();
                _customizeCameraBounds.gameObject.SetActive(false);
                if (!_currentStructure._isStation)
                {
                    _dummyBehaviourManager.transform.position = Vector3.zero;
                    _currentStructure._seeInsideMask.ExitInside(_dummyBehaviourManager, false);
                }
                _currentStructure = null;
            }
            else if (_controller.GetActionStart(_accept))
            {
                _buildPointer.transform.position = _savedCursorPosition;
                // The cursor is snapped back to the saved position on accept as well, so the
                // display's actions leave it where customizing began.
                _savedCursorPosition = _buildPointer.transform.position;
                _lastInputTime = Time.realtimeSinceStartup;
                _customizationDisplay.UpdateDisplay(_accept);
            }
            else if ((_controller.GetActionStart(InputType.UI_APPLY) || _controller.GetActionStart(InputType.UI_COMMIT_TRADE)))
            {
                _lastInputTime = Time.realtimeSinceStartup;
                _customizationDisplay.UpdateDisplay(InputType.UI_APPLY);
            }
        }
    }

    /// <summary>
    /// Holds the given structure at the build position as a new one and switches to PICKER;
    /// EnterPickerState resets the new flag on entry.
    /// </summary>
    public void AddNewComponent(BoatStructure component)
    {
        _currentStructure = component;
        _currentStructure.transform.position = _buildPosition.transform.position;
        _lastInputTime = Time.realtimeSinceStartup;
        _isCurrentStructureNew = true;
        TransitionToState(BuildModeState.PICKER);
    }

    /// <summary>
    /// Receives a spawned structure from the picker display or SceneLoaded and puts it into PLACING
    /// as a new structure. If the structure held before is the first end of a zipline pair and the
    /// new one is also a zipline, the two are linked both ways by sub-ID and scene. The first
    /// becomes _otherZipline, and _secondZiplineJustSpawned makes the next placing exit play its
    /// smoke at the first zipline.
    /// </summary>
    private void OnComponentSpawned(BoatStructure boatStructure)
    {
        var tempCurrentStructure = _currentStructure;
        _currentStructure = boatStructure;
        _otherZipline = null;
        if (tempCurrentStructure != null)
        {
            if (tempCurrentStructure._isZipline && _currentStructure._isZipline)
            {
                if (tempCurrentStructure._automaticZipline.LinkedZipline.isSet && tempCurrentStructure._automaticZipline.LinkedZipline.isFirstZipline)
                {
                    _currentStructure._automaticZipline.SetLinkedZipline(false, tempCurrentStructure.IDComponent.GetSubID(), tempCurrentStructure.originalScene);
                    _otherZipline = tempCurrentStructure;
                    _otherZipline._automaticZipline.SetLinkedZipline(true, _currentStructure.IDComponent.GetSubID(), _currentStructure.originalScene);
                    _secondZiplineJustSpawned = true;
                }
            }
        }
        UpdateZipline(true);

        _currentStructure.transform.position = _buildPosition.transform.position;
        _lastInputTime = Time.realtimeSinceStartup;
        _isCurrentStructureNew = true;
        // Clears the picker's wait, so accept and cancel work again in PICKER.
        _display._isWaitingForBuildindSpawn = false;
        TransitionToState(BuildModeState.PLACING);
    }

    /// <summary>
    /// Rebuilds the rope between a held zipline and its partner, always from the second end toward
    /// the first. Only the second end can get a new mesh; when the held one is the first end, the
    /// partner is updated without one.
    /// </summary>
    public void UpdateZipline(bool createNewMesh = false)
    {
        if (_currentStructure._isZipline && _otherZipline != null)
        {
            if (!_currentStructure._automaticZipline.LinkedZipline.isFirstZipline)
            {
                _currentStructure._automaticZipline.UpdateZipline(_otherZipline._automaticZipline, createNewMesh);
            }
            else
            {
                _otherZipline._automaticZipline.UpdateZipline(_currentStructure._automaticZipline, false);
            }
        }
    }

    /// <summary>
    /// Destroys the partner of the held zipline, found by the linked ID among the boat's
    /// components, and removes it from the list. Nothing happens unless the held structure is a
    /// zipline whose partner is known or whose link is set.
    /// </summary>
    public void CheckDeleteOtherZipline()
    {
        if (_currentStructure._isZipline)
        {
            if (_otherZipline != null || _currentStructure._automaticZipline.LinkedZipline.isSet)
            {
                var boatComponents = GameUtil.BoatManager.GetBoatComponents<BoatStructure>();
                _otherZipline = boatComponents.Find(p =>
                    p.IDComponent.GetSubID() == _currentStructure._automaticZipline.LinkedZipline.linkedZiplineID);
                if (_otherZipline != null)
                {
                    _components.Remove(_otherZipline);
                    _otherZipline.DestroyComponent();
                    _otherZipline = null;
                }
            }
        }
    }

    public bool CanCancelActivity()
    {
        return true;
    }

    /// <summary>
    /// Takes a plain number; an out-of-range value runs the current exit step, stores the unknown
    /// state and runs no entry step.
    /// </summary>
    public void TransitionToState(int state)
    {
        TransitionToState((BuildModeState)state);
    }

    /// <summary>
    /// Every state change leaves the current state first and then enters the new one; moving to the
    /// same state runs both, which the swap uses to re-initialise PLACING. Stamping the input time
    /// means accept and cancel are ignored for 0.17 s after every change.
    /// </summary>
    private void TransitionToState(BuildModeState toState)
    {
        _lastInputTime = Time.realtimeSinceStartup;
        
        // exit current state
        switch (_currentState)
        {
            case BuildModeState.INACTIVE:
                ExitInactiveState();
                break;
            case BuildModeState.PICKER:
                ExitPickerState();
                break;
            case BuildModeState.PLACING:
                ExitPlacingState();
                break;
            case BuildModeState.EDIT:
                ExitEditState();
                break;
            case BuildModeState.CUSTOMIZE:
                ExitCustomizeState();
                break;
            case BuildModeState.UPGRADE:
                ExitUpgradeState();
                break;
            case BuildModeState.DELETE:
                ExitDeleteState();
                break;
            case BuildModeState.VIEW:
                ExitViewState();
                break;
        }
        
        _currentState = toState;

        // enter next state
        switch (toState)
        {
            case BuildModeState.INACTIVE:
                EnterInactiveState();
                break;
            case BuildModeState.PICKER:
                EnterPickerState();
                break;
            case BuildModeState.PLACING:
                EnterPlacingState();
                // An immediate update validates, colours and raises the structure in the same
                // frame it enters placing.
                PlacingStateUpdate();
                break;
            case BuildModeState.EDIT:
                EnterEditState();
                break;
            case BuildModeState.CUSTOMIZE:
                EnterCustomizeState();
                break;
            case BuildModeState.UPGRADE:
                EnterUpgradeState();
                break;
            case BuildModeState.DELETE:
                EnterDeleteState();
                break;
            case BuildModeState.VIEW:
                EnterViewState();
                break;
        }
    }

    private void EnterDeleteState()
    {
        _destroyBuildingDisplay.Open();
    }

    private void ExitDeleteState()
    {
        _destroyBuildingDisplay.Close();
    }

    /// <summary>
    /// Disables out-of-screen pointers for photo mode, swaps edit prompts for photo prompts, fits
    /// the photo bounds to the current camera bounds and forces a camera update; ExitViewState
    /// undoes each of these.
    /// </summary>
    private void EnterViewState()
    {
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_DISABLE_ALL_OUT_OF_SCREEN_POINTERS, true);
        _photoModePrompts.SetActive(true);
        _editPrompts.SetActive(false);
        _photoMode.SetPhotoModeBoundsToCurrentCameraBounds();
        _photoModeCameraBounds.SetActive(true);
        _buildmodeCameraController.UpdateCamera(true);
        AudioManager.PlaySound("UI", "Photo_In");
        _photoMode.TurnOffSFX();
    }

    private void ExitViewState()
    {
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DISABLE_ALL_OUT_OF_SCREEN_POINTERS);
        _photoModePrompts.SetActive(false);
        _editPrompts.SetActive(true);
        _photoModeCameraBounds.SetActive(false);
        _photoMode.TurnSFXBackOn();
        AudioManager.PlaySound("UI", "Photo_Out");
    }
    
    /// <summary>
    /// Shows and focuses the upgrade display, and hides the grid if it is showing.
    /// UpgradeStateUpdate ends the interaction once the display is no longer visible.
    /// </summary>
    private void EnterUpgradeState()
    {
        _upgradeDisplay.Show();
        _upgradeDisplay.Focus(_interacting._controller);
        
        if (_isGridActive)
        {
            _showGridSequence.SetActive(false);
            _hideGridSequence.SetActive(true);
            _isGridActive = false;
        }
    }

    private void ExitUpgradeState()
    {
        _upgradeDisplay.UnFocus();
        _upgradeDisplay.Hide();
    }

    /// <summary>
    /// Resets everything build mode changed in the scene: the cursor, camera bounds, picker
    /// display, grid and construct flag. Every structure is flattened to z 0, the structure
    /// references are cleared, and pathfinding is recalculated for the new layout.
    /// </summary>
    private void EnterInactiveState()
    {
        _buildPointerSprite.enabled = false;
        _cursorCameraBounds.SetActive(false);

        _display.Close();

        if (_isGridActive)
        {
            _showGridSequence.SetActive(false);
            _hideGridSequence.SetActive(true);
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_CONSTRUCT);
            _isGridActive = false;
        }

        foreach (var boatS in _components)
        {
            Vector3 componentPos = boatS.transform.localPosition;
            boatS.transform.localPosition = new Vector3(componentPos.x, componentPos.y, 0);
        }

        // Setting the list to null stops Update's pruning, and CheckForComponent returns null
        // until ExitInactiveState fills the list again.
        _components = null;
        _currentStructure = null;
        _currentHoveredStructure = null;

        _buildPointer.transform.position = _gridBounds.center;

        _buildPointerSprite.enabled = false;
        _cursorCameraBounds.SetActive(false);
        _placingCameraBounds.SetActive(false);

        GameUtil.PathfinderManager.UpdatePathfinding();
    }

    private void ExitInactiveState()
    {
        // FindObjectsOfType only returns active objects in loaded scenes; each one is flattened to
        // z 0 with its inside object reset.
        _components = FindObjectsOfType<BoatStructure>().ToList();
        
        foreach (var boatS in _components)
        {
            if (boatS != null)
            {
                boatS.transform.localPosition = new Vector3(boatS.transform.localPosition.x, boatS.transform.localPosition.y, 0);
                SetZOfInsideBuildingGameObject(boatS, false);
            }
        }
    }

    /// <summary>
    /// Opens the picker with controls on, shows the edit prompts, hides the salvage prompt and
    /// shows the grid with the construct flag. Entering PICKER always resets the new-structure
    /// flag.
    /// </summary>
    private void EnterPickerState()
    {
        _isCurrentStructureNew = false;
        _display.Open();
        _display.disableControls = false;
        
        _promptController.Hide();
        _buildingSelectedPrompts.SetActive(false);
        _editPrompts.SetActive(true);
        _promptController.Show();
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SHOW_SALVAGE_PROMPT);

        if (!_isGridActive)
        {
            _showGridSequence.SetActive(true);
            _hideGridSequence.SetActive(false);
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_CONSTRUCT, true);
            _isGridActive = true;
        }
    }

    private void ExitPickerState()
    {
        _display.disableControls = true;
    }

    /// <summary>
    /// Prepares the held structure for moving. It sets the move flag and prompts, shows salvage
    /// only for existing structures, snapshots all positions if the start spot is valid, and finds
    /// an existing zipline's partner. A new structure is moved to the grid's bottom-left corner
    /// keeping its own z, while an existing one stays put, and the start position is recorded.
    /// </summary>
    private void EnterPlacingState()
    {
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_MOVE, true);

        _promptController.Hide();
        _buildingSelectedPrompts.SetActive(true);
        _editPrompts.SetActive(false);
        _promptController.Show();

        if (!_isCurrentStructureNew)
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SHOW_SALVAGE_PROMPT, true);
        }
        else
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SHOW_SALVAGE_PROMPT);
        }

        // The snapshot is only replaced from a valid layout, so an invalid start keeps the
        // previous one. Dictionary.Add throws if two structures share a sub-ID.
        if (IsPlacingValid())
        {
            // Save the initial positions for placing methodology
            _initialBoatStructurePositions.Clear();
            foreach (var boatComponent in _components)
            {
                boatComponent.SetLastValidPosition(boatComponent.transform.position);
                _initialBoatStructurePositions.Add(boatComponent.IDComponent.GetSubID(), boatComponent.transform.position);
            }
        }

         if (_currentStructure._isZipline && !_isCurrentStructureNew)
         {
            _otherZipline = GameUtil.BoatManager.GetBoatComponents<BoatStructure>().Find(p =>
                p.IDComponent.GetSubID() == _currentStructure._automaticZipline.LinkedZipline.linkedZiplineID);
            if (_otherZipline != null)
            {
                _currentStructure._automaticZipline.UpdateZipline(_otherZipline._automaticZipline, false);
            }
         }

        _isSwitchingBuildings = false;
        _lastInputTime = Time.realtimeSinceStartup;
        _quad.SetActive(true);
        RenderBuildCamera();

        var newPosition = new Vector3(_buildGrid.transform.position.x, _buildGrid.transform.position.y, 0);
        if (_isCurrentStructureNew)
        {
            newPosition += Vector3.forward * _currentStructure.transform.position.z;
        }
        else
        {
            newPosition = _currentStructure.transform.position;
        }

        _currentStructure.MoveStructure(newPosition);
        _currentStructureInitialPosition = _currentStructure.transform.position;
        for (int i = 0; i < _components.Count; i++) // just to update all the components (ex: rope)
        {
            _components[i].MoveStructureBy(Vector3.zero, null);
        }

        // Turned off here so that ExitPlacingState can re-enable it to shake the screen.
        _buildShake.enabled = false;
    }

    /// <summary>
    /// Commits or abandons the placing session. The held structure is flattened; a new one runs
    /// CheckDependenciesThenLoad and has its zipline link written both ways. The cursor returns to
    /// the grab offset and the smoke moves to the structure, or to the partner after a second
    /// zipline spawns. The structure is dropped unless it is going to delete, being swapped or is a
    /// new zipline with a partner. Then the list is rebuilt and every structure records its
    /// position as the last valid one.
    /// </summary>
    private void ExitPlacingState()
    {
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_MOVE);
        if (_currentStructure != null)
        {
            _currentStructure.transform.localPosition = new Vector3(_currentStructure.transform.localPosition.x, _currentStructure.transform.localPosition.y, 0);
            if (_isCurrentStructureNew)
            {
                _currentStructure.CheckDependenciesThenLoad();
                if (_currentStructure._isZipline && _otherZipline != null)
                {
                    _currentStructure._automaticZipline.SetLinkedZipline(false, _otherZipline.IDComponent.GetSubID(), _otherZipline.originalScene);
                    _otherZipline._automaticZipline.SetLinkedZipline(true, _currentStructure.IDComponent.GetSubID(), _currentStructure.originalScene);
                }
            }
            _buildPointer.transform.position = _currentStructure.transform.position +
                                               _grabbedBuildingOffset;
            var isTwoZipCreated = _currentStructure._isZipline && _otherZipline != null;
            if (isTwoZipCreated && _isCurrentStructureNew && _secondZiplineJustSpawned)
            {
                _secondZiplineJustSpawned = false;
                Vector3 boundsCenter = new Vector3(_otherZipline.Bounds.center.x, _otherZipline.Bounds.center.y, 0f);
                _buildSmoke.transform.position = boundsCenter;
                _newBuildSmoke.transform.position = boundsCenter;
            }
            else
            {
                _buildSmoke.transform.position = _currentStructure.Bounds.center;
                _newBuildSmoke.transform.position = _currentStructure.Bounds.center;
            }
            
            if (!_isTransitioningToDestroyUI && !_isSwitchingBuildings)
            {
                // A new zipline with a partner stays held after the exit.
                if (!_isCurrentStructureNew || (_isCurrentStructureNew && !isTwoZipCreated))
                {
                    _currentStructure = null;
                }
            }
            
            // New structures play the new-build smoke; moved ones play the normal smoke and swap
            // sound, except when going to the salvage dialog.
            if (_isCurrentStructureNew)
            {
                _newBuildSmoke.Play();
                _buildShake.enabled = true;
            }
            else if(!_isTransitioningToDestroyUI)
            {
                _buildSmoke.Play();
                _buildShake.enabled = true;
                AudioManager.PlaySound("UI", "Shipyard_Swap");
            }
        }

        _isTransitioningToDestroyUI = false;
        _components = FindObjectsOfType<BoatStructure>().ToList();
        foreach (var component in _components)
        {
            component.SetLastValidPosition(component.transform.localPosition);
            component.Refresh();
        }
        
        _placingCameraBounds.SetActive(false);
        _quad.SetActive(false);
        
        // Otherwise the tallies are off afterwards unless the building selection menu has been opened
        _display.UpdateCost();
    }

    /// <summary>
    /// Also run by EnterCustomizeState, which is why the salvage prompt depends on the furnish
    /// flag. It shows the grid without the construct flag, clears the start position, enables the
    /// cursor and its camera bounds, and closes the picker.
    /// </summary>
    private void EnterEditState()
    {
        _isCurrentStructureNew = false;
        _promptController.Hide();
        _buildingSelectedPrompts.SetActive(false);
        _editPrompts.SetActive(true);
        _promptController.Show();

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_FURNISH))
        {
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_SHOW_SALVAGE_PROMPT);
        }
        else
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_SHOW_SALVAGE_PROMPT, true);
        }
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_EDIT, true);

        if (!_isGridActive)
        {
            _showGridSequence.SetActive(true);
            _hideGridSequence.SetActive(false);
            _isGridActive = true;
        }

        _currentStructureInitialPosition = Vector3.zero;
        _buildPointerSprite.enabled = true;
        _cursorCameraBounds.SetActive(true);

        _display.Close();

        var preSmoothedPos = _buildPointer.transform.position;
        // Floors the cursor to the cell grid: with a cell size of 1, x = 3.7 becomes 3 and x =
        // −0.2 becomes −1.
        _buildPointer.transform.position = new Vector3(
            Mathf.Floor(preSmoothedPos.x / (float) _cellSize) * _cellSize,
            Mathf.Floor(preSmoothedPos.y / (float) _cellSize) * _cellSize,
            preSmoothedPos.z);
    }

    private void ExitEditState()
    {
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_EDIT);

        _buildPointerSprite.enabled = false;
        _cursorCameraBounds.SetActive(false);
        _quad.SetActive(false);
    }

    private void EnterCustomizeState()
    {
        // The furnish flag is set before EnterEditState reads it, so the salvage prompt stays
        // hidden while customizing.
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_BUILD_MODE_FURNISH, true);
        _isCurrentStructureNew = false;
        EnterEditState();
    }

    private void ExitCustomizeState()
    {
        _customizationDisplay.Close();
        _customizeCameraBounds.gameObject.SetActive(false);
        // A held structure leaves its see-inside view through the dummy manager and is dropped.
        if (_currentStructure != null)
        {
            _dummyBehaviourManager.transform.position = Vector3.zero;
            _currentStructure._seeInsideMask.ExitInside(_dummyBehaviourManager, false);
            _currentStructure = null;
        }
        
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BUILD_MODE_FURNISH);
        ExitEditState();
    }

    /// <summary>
    /// Returns the structure whose bounds contain the point, ignoring depth through a z extent of
    /// 50000. When several overlap, the smallest by x × y area wins: inside a 4 × 3 house holding a
    /// 1 × 1 item, the item is returned. On equal areas the earlier one in the list is kept.
    /// </summary>
    private BoatStructure CheckForComponent(Vector2 position)
    {
        if (_components == null)
        {
            return null;
        }

        BoatStructure closestStruct = null;
        for (int i = 0; i < _components.Count; i++)
        {
            BoatStructure boat = _components[i];
            var bounds = boat.Bounds;
            bounds.extents = new Vector3(bounds.extents.x, bounds.extents.y, 50000);
            
            if (bounds.Contains(position))
            {
                var closeStructBounds = new Bounds();
                if (closestStruct != null)
                {
                    closeStructBounds = closestStruct.Bounds;
                    closeStructBounds.extents = new Vector3(closeStructBounds.extents.x, closeStructBounds.extents.y, 50000);
                }
               if (closestStruct == null)
               {
                   closestStruct = boat;
               }
               else
               {
                   float boeatSize = bounds.size.x * bounds.size.y;
                   float closeSize = closeStructBounds.size.x * closeStructBounds.size.y;
                   
                   if (boeatSize < closeSize)
                   {
                       closestStruct = boat;
                   }
               }
            }
        }
        
        return closestStruct;
    }

    /// <summary>
    /// Tests the held structure: its bounds must lie inside the grid, pieces of non-colliding
    /// structures must not overlap, and ground-only structures must rest on layer 10 or 12. For
    /// zipline pairs, all poles are shown so their sprites count in the bounds; where two ziplines
    /// overlap, the pole with the lower rope attachment is hidden, and equal heights make the spot
    /// invalid.
    /// </summary>
    private bool IsPlacingValid()
    {
        //get all zipline components
        var ziplines = _components.FindAll(p => p._isZipline);
        // force show the poles to be able to get the correct sprie global bounds.
        if (_currentStructure._isZipline)
        {
            _currentStructure._automaticPole.ShowPole();
            foreach (var zipline in ziplines)
            {
                zipline._automaticPole.ShowPole();
            }
        }
        var bounds = _currentStructure.Bounds;
        // Puts the bounds on z 0 before the containment test, since the grid bounds have zero
        // depth.
        bounds.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
        if (!_gridBounds.Contains(bounds.min) || !_gridBounds.Contains(bounds.max))
        {
            return false;
        }

        if (!_currentStructure.CanCollideWithOtherComponents())
        {
            _currentStructBounds = _currentStructure.GetSeparateBoundsWithAppliedZValue(0);
            for (int i = 0; i < _components.Count; i++)
            {
                if (_components[i] != _currentStructure && !_components[i].CanCollideWithOtherComponents())
                {
                    _componentBounds = _components[i].GetSeparateBoundsWithAppliedZValue(0);
                    if (_currentStructBounds.Intersect(_componentBounds, _boundsComparer).Count() > 0)
                    {
                        if (_currentStructure._isZipline)
                        {
                            // Ziplines involved in an overlap are taken out of the list, so the
                            // loop after this one re-shows poles only on the others and keeps the
                            // hidden lower pole hidden.
                            ziplines.Remove(_currentStructure);
                            if (_components[i]._isZipline)
                            {
                                ziplines.Remove(_components[i]);
                                if (_currentStructure._automaticZipline._ropeAttachPosition.position.y > _components[i]._automaticZipline._ropeAttachPosition.position.y)
                                {
                                    _components[i]._automaticPole.HidePole();
                                    _currentStructure._automaticPole.ShowPole();
                                }
                                else if (_currentStructure._automaticZipline._ropeAttachPosition.position.y < _components[i]._automaticZipline._ropeAttachPosition.position.y)
                                {
                                    _currentStructure._automaticPole.HidePole();
                                    _components[i]._automaticPole.ShowPole();
                                }
                                else
                                {
                                    _components[i]._automaticPole.ShowPole();
                                    _currentStructure._automaticPole.ShowPole();
                                    return false;
                                }
                            } 
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        if (_currentStructure._isZipline)
        {
            foreach (var zipline in ziplines)
            {
                zipline._automaticPole.ShowPole();
            }
        }

        if (_currentStructure.CanOnlyBeOnTheGround())
        {
            // The ray goes down from the structure's pivot with no distance limit. It is valid if
            // any of up to 5 hits lies within half a cell vertically; with a cell size of 1, a hit
            // 0.3 below counts and one 0.7 below does not.
            var resultNum = Physics2D.Raycast(_currentStructure.transform.position, Vector2.down, _filter, _results);

            var foundValid = false;
            for (int i = 0; i < resultNum; i++)
            {
                var result = _results[i];
                if (Mathf.Abs(_currentStructure.transform.position.y - result.point.y) < _cellSize * 0.5f)
                {
                    foundValid = true;
                }
            }
            return foundValid;
        }
        return true;
    }

    /// <summary>
    /// Among structures whose separate bounds overlap the held one, returns the one whose first
    /// bounds centre is nearest the held one's first bounds centre. Returns null if the held
    /// structure sticks out of the grid or overlaps nothing.
    /// </summary>
    private BoatStructure FindClosestCollidingBuilding()
    {
        var bounds = _currentStructure.Bounds;
        if (!_gridBounds.Contains(bounds.min) || !_gridBounds.Contains(bounds.max))
        {
            return null;
        }

        _currentStructBounds = _currentStructure.GetSeparateBoundsWithAppliedZValue(0);
        float closestComponentMagnitude = float.MaxValue;
        BoatStructure closestComponent = null;
        for (int i = 0; i < _components.Count; i++)
        {
            if (_components[i] != _currentStructure)
            {
                _componentBounds = _components[i].GetSeparateBoundsWithAppliedZValue(0);
                if (_currentStructBounds.Intersect(_componentBounds, _boundsComparer).Count() > 0)
                {
                    var componentMagnitude = Vector2.Distance(_currentStructBounds[0].center, _componentBounds[0].center);
                    if (componentMagnitude < closestComponentMagnitude)
                    {
                        closestComponent = _components[i];
                        closestComponentMagnitude = componentMagnitude;
                    }
                }
            }
        }

        return closestComponent;
    }

    /// <summary>
    /// True if the held structure overlaps any non-colliding structure other than the given swap
    /// target; PlacingStateUpdate uses this to refuse swaps that would leave a third overlap.
    /// </summary>
    private bool IsCollidingOtherBuildingThanCurrent(BoatStructure currentSwitchStructure)
    {
        _currentStructBounds = _currentStructure.GetSeparateBoundsWithAppliedZValue(0);
        for (int i = 0; i < _components.Count; i++)
        {
            if (_components[i] != _currentStructure 
                && _components[i] != currentSwitchStructure
                && !_components[i].CanCollideWithOtherComponents())
            {
                _componentBounds = _components[i].GetSeparateBoundsWithAppliedZValue(0);
                if (_currentStructBounds.Intersect(_componentBounds, _boundsComparer).Count() > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Scene-load callback used only while ActivateSelectedItemAsync runs: the first root object of
    /// the loaded scene carrying a BoatStructure is handed to OnComponentSpawned, and the remaining
    /// roots are ignored.
    /// </summary>
    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        for (int i = 0; i < scene.rootCount; i++)
        {
            var comp = scene.GetRootGameObjects()[i].GetComponent<BoatStructure>();
            if (comp != null)
            {
                OnComponentSpawned(comp);
                return;
            }
        }
    }

    /// <summary>
    /// Loads the building's scene additively to spawn the second zipline. The callback is attached
    /// before the load starts and detached once it completes.
    /// </summary>
    IEnumerator ActivateSelectedItemAsync(BoatComponentData data)
    {
        var scene = data.scene;
        Debug.Log("Loading scene for " + (string)scene);
        SceneManager.sceneLoaded += SceneLoaded;

        yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    /// <summary>
    /// Offset from the grabbed building's position to the cursor, applied when placing ends.
    /// </summary>
    private Vector3 _grabbedBuildingOffset = new Vector3();
    /// <summary>
    /// Cursor position saved when customizing starts, restored on cancel and accept in that mode.
    /// </summary>
    private Vector3 _savedCursorPosition = new Vector3();
    /// <summary>
    /// The other end of the held zipline pair; set by OnComponentSpawned, EnterPlacingState and
    /// CheckDeleteOtherZipline, and cleared after the pair is finished or destroyed.
    /// </summary>
    private BoatStructure _otherZipline = null;
    /// <summary>
    /// True between a second zipline spawning and the next placing exit, which uses it to place the
    /// smoke at the first zipline.
    /// </summary>
    private bool _secondZiplineJustSpawned = false;

    /// <summary>
    /// Turns the stick into at most one cell per axis per step, with a dead zone of 0.6 on each
    /// axis, so (0.7, 0.7) moves one cell right and one cell up. Steps are limited by
    /// CanMoveCursor, and only a real step updates the last move time.
    /// </summary>
    private Vector3 GetCursorDeplacement()
    {
        var globalCorner = _controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
        var addedDeplacement = Vector3.zero;

        if (CanMoveCursor())
        {
            if (globalCorner.x > 0.6f)
            {
                addedDeplacement += Vector3.right * _cellSize;
            }

            if (globalCorner.x < -0.6f)
            {
                addedDeplacement += Vector3.left * _cellSize;
            }

            if (globalCorner.y > 0.6f)
            {
                addedDeplacement += Vector3.up * _cellSize;
            }

            if (globalCorner.y < -0.6f)
            {
                addedDeplacement += Vector3.down * _cellSize;
            }
        }

        if (addedDeplacement != Vector3.zero)
        {
            _lastMoveTime = Time.realtimeSinceStartup;
        }

        return addedDeplacement;
    }

    bool CanTakeInput()
    {
        // Accept, cancel and similar inputs are ignored until 0.17 s after the last handled input
        // or state change.
        return Time.realtimeSinceStartup > _lastInputTime + 0.17f;
    }

    bool CanMoveCursor()
    {
        return Time.realtimeSinceStartup > _lastMoveTime + 1 / (float)_buildPointerSpeed;
    }

    /// <summary>
    /// The start of a scene load ends build mode, which runs OnActivityEnd and its rollback.
    /// </summary>
    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        if (flag == GameFlag.TEMP_SCENE_LOADING)
        {
            if (hasFlag)
            {
                EndActivity();
            }
        }
    }

    public bool IsTemporary()
    {
        return true;
    }

    /// <summary>
    /// What RecordCharacterStates learned about one character. The had-flags hold whether a support
    /// existed at freeze time, so RestoreCharacterStates can tell an object that was never there
    /// from one that has since been destroyed.
    /// </summary>
    private struct CharacterBuildState
    {
        public bool hadTouchingCollider;
        public Collider2D touchingCollider;

        public bool hadStructure;
        public BoatStructure structure;

        public bool inside;

        /// <summary>
        /// World x and y of the supporting building at freeze time.
        /// </summary>
        public Vector2 buildingPositionBeforeMove;

        public SpiritManager spiritManager;

        /// <summary>
        /// Its see-inside mask is left when a respawned player or cat is reset.
        /// </summary>
        public IsInsideCollider insideCollider;
    }
}
