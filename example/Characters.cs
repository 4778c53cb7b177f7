// The start's characters: the player (Stella, named "MainCharacter" and tagged "Player") and the cat (tagged "Cat"), built as the
// game's scenes hold them: a persistent root with its body (Rigidbody2D, collider, PhysicsManager, one-way platform
// manager, everlight sparkles and radius) and Character, a "Controller" child with its controller (the cat's holds the follower
// that drives it while no second player plays), the player's camera bounds, a "Sprite" child with the tk2d sprite, animator, palette
// swap, attach points and everlight, a "Behaviours" child with the BehaviourManager and the player behaviours it chooses between, and a
// "TradeWindows" child with the game's trade windows; Stella also holds her inventory and quest log screens, the cat the
// interaction of her hug. Build also defines the Rewired actions.
using System.Reflection;
using Rewired;
using UnityEngine;

public static class Characters
{
    // The clips of the characters' animation library, in the order of their ids.
    public static readonly string[] Clips = { "Idle", "Run", "Turn", "Jump", "JumpEnd", "Fall", "Dash", "Interact", "Glide", "GrabLedge", "Swim", "Dive", "Resurface", "Climb", "ClimbIdle", "Zipline", "Everlight", "Fly", "CrouchIn", "Crouch", "Slide", "Meditate", "Music", "MusicEnd", "Hug_Cat", "Transition_Stella_and_Cat_Hug", "Idle_Passive", "Idle_Passive_Neutral", "Door_Enter", "Door_Exit", "Stepback" };

    // The clips that loop.
    static readonly string[] Loops = { "Idle", "Run", "Fall", "Glide", "Swim", "Dive", "Climb", "ClimbIdle", "Zipline", "Fly", "Crouch", "Slide", "Meditate", "Music", "Idle_Passive", "Idle_Passive_Neutral" };

    // Besides the UI actions, the actions the menus read while the DEFAULT category is off: pausing, a save
    // slot's delete and autosave load in the start menu, and the cancel that closes the cheat display.
    static readonly InputType[] MenuActions = { InputType.PAUSE, InputType.DELETE_GAME, InputType.LOAD_AUTOSAVE, InputType.ACTION_CANCEL };

    // Builds the player and the cat, both still inactive: the scene wakes them with its other objects.
    public static (GameObject player, GameObject cat) Build()
    {
        // The Rewired Input Manager's actions, one for each InputType; the menu actions and the UI actions are in the UI category, the
        // UI actions under Rewired's default names, which its UI input module reads (UIHorizontal, UIVertical, UISubmit, ...).
        foreach (InputType action in System.Enum.GetValues(typeof(InputType)))
        {
            string name = action.ToString();
            bool ui = name.StartsWith("UI_");
            ReInput.Host.DefineAction((int)action, ui ? "UI" + System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name.Substring(3).ToLowerInvariant()).Replace("_", "") : name,
                (int)(ui || System.Array.IndexOf(MenuActions, action) >= 0 ? CategoryType.UI : CategoryType.DEFAULT));
        }
        tk2dSpriteAnimation library = Library();

        GameObject player = Character("MainCharacter", "Player", CharacterType.Player, library, new Vector3(0f, 0f, 0f), "Hand", "Cat");
        Child(player, "Controller").AddComponent<PlayerController>()._playerId = 0;
        Child(player, "CameraBounds").AddComponent<CameraBounds>().gameObject.tag = "StaticCameraBounds";
        // The interaction outline: its zone with the camera it draws with, and the display prefab it shows the outline on.
        GameObject outline = Child(player, "OutlineRenderZone");
        Child(outline, "Camera").AddComponent<Camera>();
        var zone = outline.AddComponent<OutlineRenderZone>();
        zone.displayTemplate = EngineHost.CreatePrefab("OutlineDisplay");
        zone.displayTemplate.AddComponent<UnityEngine.Rendering.SortingGroup>();
        Child(zone.displayTemplate, "Line").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        player.GetComponent<Character>()._outlineRenderZone = zone;
        player.AddComponent<WorldAgendaTarget>().agendaTarget = AgendaTarget.PLAYER;

        // Without a second player the cat is the game's follower: an NPCController whose agenda follows Stella.
        GameObject cat = Character("Cat", "Cat", CharacterType.AdditionalPlayer, library, new Vector3(-1.5f, 0f, 0f), "Hand");
        GameObject controller = Child(cat, "Controller");
        var catController = controller.AddComponent<AdditionalPlayerController>();
        catController._playerId = 1;
        GameObject follower = Child(controller, "Follower");
        var npc = follower.AddComponent<NPCController>();
        npc._components.agenda = follower.AddComponent<Agenda>();
        npc._components.physicsManager = cat.GetComponent<PhysicsManager>();
        npc._components.pathfinder = follower.AddComponent<AStarPathfinder>();
        npc._parameters.verticalJumpRange = npc._parameters.horizontalJumpRange = 3f; // it takes the JumpNodes within its jump
        // Above its following (the agenda runs its first available entry): a co-op activity's second side, once shown.
        Child(follower, "Join Co-op Activity").AddComponent<InteractAgendaEntry>()._target.target = AgendaTarget.JOIN_COOPACTIVITY;
        var follow = Child(follower, "Follow Stella").AddComponent<FollowTargetAgendaEntry>();
        follow._target.target = AgendaTarget.PLAYER;
        follow._followRange = 1.5f;
        catController._backupController = npc;
        Screens(player.GetComponent<Character>());
        // The hug Stella gives the cat, offered while she crouches beside it: her crouch enables its interaction.
        GameObject hug = Child(cat, "HugInteraction");
        hug.layer = (int)LayerType.INTERACTABLE;
        var reach = hug.AddComponent<BoxCollider2D>();
        reach.isTrigger = true;
        reach.size = new Vector2(4f, 1.6f);
        var hugResponse = hug.AddComponent<CatHugInteractionResponse>();
        hugResponse._cat = cat.GetComponent<Character>();
        hugResponse._behaviourManager = cat.GetComponentInChildren<BehaviourManager>(true);
        hug.AddComponent<InputInteraction>();
        hug.SetActive(false);
        player.GetComponentInChildren<PlayerCrouchBehaviour>(true)._hugInputInteraction = hug;
        return (player, cat);
    }

    static GameObject Character(string name, string tag, CharacterType type, tk2dSpriteAnimation library, Vector3 position, params string[] attachPoints)
    {
        var root = new GameObject(name) { tag = tag, layer = (int)LayerType.PLAYER };
        root.SetActive(false);
        root.AddComponent<PersistentObject>();
        root.transform.position = position;
        root.AddComponent<Rigidbody2D>().gravityScale = 1f; // the game's gravity: PhysicsManager's WorldGravity times this scale
        var body = root.AddComponent<CapsuleCollider2D>();
        body.size = new Vector2(0.6f, 1.6f);
        var physics = root.AddComponent<PhysicsManager>();
        physics._bodyCollider = body;
        // The contact filters as PhysicsManager.OnValidate wrote them into the scene.
        typeof(PhysicsManager).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(physics, null);
        root.AddComponent<PlayerOneWayPlatformManager>();
        Child(root, "Sparkles").AddComponent<ParticleSystem>();
        root.AddComponent<EverlightFXController>();
        root.AddComponent<EverlightCooldown>();
        var character = root.AddComponent<Character>();
        character._characterType = type;
        character._useMainInventory = true;
        TradeWindows(character);

        GameObject sprite = Child(root, "Sprite");
        sprite.AddComponent<tk2dSprite>();
        sprite.AddComponent<tk2dSpriteAnimator>().Library = library;
        sprite.AddComponent<PaletteSwap>(); // the character's colours, which the colour menu edits
        Child(sprite, "Everlight").AddComponent<tk2dSprite>();
        // The sprite's attach points, named as the minigames look them up: the hand the loom's thread follows, and on
        // Stella the spot woodcutting holds the cat at.
        var points = sprite.AddComponent<tk2dSpriteAttachPoint>();
        foreach (string point in attachPoints)
        {
            points.attachPoints.Add(Child(sprite, point).transform);
        }

        GameObject behaviours = Child(root, "Behaviours");
        behaviours.AddComponent<BehaviourManager>();
        var idle = behaviours.AddComponent<PlayerIdleBehaviour>();
        idle._animation = Animation("Idle");
        var move = behaviours.AddComponent<PlayerMoveBehaviour>();
        move._priority = 1;
        move._inAnimation = move._loopAnimation = Animation("Run");
        move._changeDirectionAnimation = Animation("Turn");
        var fall = behaviours.AddComponent<PlayerFallBehaviour>();
        fall._priority = 3;
        fall._animation = Animation("Fall");
        fall._sidewaySpeed = new BalanceDataProperty(5f);
        fall._sidewayAdjustSpeed = new BalanceDataProperty(30f);
        Jump<PlayerJumpBehaviour>(behaviours, 4);
        var interact = behaviours.AddComponent<PlayerInteractBehaviour>();
        interact._priority = 6;
        interact._animation = Animation("Interact");
        var dash = behaviours.AddComponent<PlayerDashBehaviour>();
        dash._priority = 9;
        dash._animation = Animation("Dash");
        dash._terminateOnAnimationEnd = true;
        dash._initialImpulseX = new BalanceDataProperty(15f);
        dash._initialImpulseY = new BalanceDataProperty(2f);
        Jump<PlayerDoubleJumpBehaviour>(behaviours, 8)._subPriority = 1;
        var glide = Behaviour<PlayerGlideBehaviour>(behaviours, 3, "Glide");
        glide._subPriority = 1;
        glide._glideLoopAnimation = Animation("Glide");
        glide._glideTurnAnimation = Animation("Turn");
        glide._startLerpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        glide._fallSpeed = new BalanceDataProperty(2f);
        glide._sidewaySpeed = new BalanceDataProperty(5f);
        glide._sidewayAdjustSpeed = new BalanceDataProperty(30f);
        var ledge = Behaviour<PlayerGrabLedgeBehaviour>(behaviours, 5, "GrabLedge");
        ledge._horizontalSpeed = new BalanceDataProperty(2f);
        ledge._horiztonalAcceleration = new BalanceDataProperty(20f);
        ledge._allowedGroundOverlap = new BalanceDataProperty(1.3f); // past half the body: the grab holds her root, the capsule's centre, on the ledge
        ledge._animationAdjustSpeed = new BalanceDataProperty(10f);
        var ladder = Behaviour<PlayerLadderBehaviour>(behaviours, 5);
        ladder._climbLeftAnimation = ladder._climbRightAnimation = Animation("Climb");
        ladder._idleLeftAnimation = ladder._idleRightAnimation = Animation("ClimbIdle");
        ladder._climbSpeed = new BalanceDataProperty(4f);
        ladder._slideSpeed = new BalanceDataProperty(8f);
        ladder._animationAdjustSpeed = new BalanceDataProperty(10f);
        Behaviour<PlayerSwimBehaviour>(behaviours, 5, "Swim");
        Behaviour<PlayerZiplineBehaviour>(behaviours, 5, "Zipline");
        var dive = Behaviour<PlayerDiveBehaviour>(behaviours, 7);
        dive._diveAnimation = Animation("Dive");
        dive._resurfaceAnimation = dive._resurfaceWithTreasureAnimation = Animation("Resurface");
        dive._diveTime = 0.02f; // in the day clock's hours (NORMAL_TIME): 1.2 s
        dive._treaureCollisionLayer = LayerType.INTERACTABLE;
        Behaviour<PlayerTeleportToOtherPlayerBehaviour>(behaviours, 7);
        // The everlight grows a trigger around the character and shows its circle while it expands.
        var everlight = Behaviour<PlayerExpandEverlightBehaviour>(behaviours, 7, "Everlight");
        everlight._bodyCollider = Child(root, "EverlightRadius").AddComponent<CapsuleCollider2D>();
        everlight._bodyCollider.isTrigger = true;
        everlight._tempCircleSprite = Child(root, "EverlightCircle").AddComponent<SpriteRenderer>();
        // Flying (a debug input, above all while held), crouching, sliding down slopes, bouncing off bouncing surfaces, jumping
        // off a ladder, meditating in a meditation zone, and playing music to the plants.
        var fly = Behaviour<PlayerFlyBehaviour>(behaviours, 10);
        fly._inAnimation = fly._loopAnimation = Animation("Fly");
        fly._changeDirectionAnimation = Animation("Turn");
        fly._verticalSpeedModifier = new BalanceDataProperty(1f);
        var crouch = Behaviour<PlayerCrouchBehaviour>(behaviours, 2, "Crouch");
        crouch._crouchIn = Animation("CrouchIn");
        crouch._catHug = Animation("Hug_Cat");
        var slide = Behaviour<PlayerSlideBehaviour>(behaviours, 3, "Slide");
        slide._speed = new BalanceDataProperty(8f);
        slide._acceleration = new BalanceDataProperty(20f);
        slide._minSlideAngle = new BalanceDataProperty(25f);
        slide._maxSlideAngle = new BalanceDataProperty(60f);
        var bounce = Jump<PlayerBounceBehaviour>(behaviours, 4);
        bounce._subPriority = 1;
        bounce._autoJumpTreshold = new BalanceDataProperty(5f);
        bounce._autoJumpButtonBonus = new BalanceDataProperty(4f);
        bounce._maxBounceSpeed = new BalanceDataProperty(20f);
        Jump<PlayerLadderJumpBehaviour>(behaviours, 5)._subPriority = 1;
        Behaviour<PlayerMeditateBehaviour>(behaviours, 5, "Meditate");
        Music(behaviours);
        return root;
    }

    // The character's trade windows, hidden until a trade shows one: the game's windows (the small and quantity trades
    // use the simple one), each with its prompts, its list of the character's items and its list of the other inventory's slots.
    static void TradeWindows(Character character)
    {
        GameObject windows = Child(character.gameObject, "TradeWindows");
        ItemStackSelectablePiece slot = Slot();
        character._simpleTradeDisplay = character._simpleTradeDisplaySmall = character._simpleTradeDisplayQuantity =
            character._simpleTradeDisplayQuantitySmall = TradeWindow<SimplePlayerTradeUI>(windows, slot);
        character._cookingTradeDisplay = TradeWindow<PlayerCookingTradeUI>(windows, slot);
        var buySell = TradeWindow<BuySellPlayerTradeUI>(windows, slot);
        buySell._valueItemPiece = Child(buySell.gameObject, "Value").AddComponent<UIPiece>();
        character._buySellDisplay = buySell;
    }

    // An item slot (a prefab).
    static ItemStackSelectablePiece Slot()
    {
        var slot = EngineHost.CreatePrefab("ItemSlot").AddComponent<ItemStackSelectablePiece>();
        slot.displayImage = slot.gameObject.AddComponent<UnityEngine.UI.Image>();
        Validate(slot);
        return slot;
    }

    // Stella's screens, hidden until her behaviours show them: her inventory (the game's window over a grid of her items, with
    // its prompts, the selected item's description, its document reader and the prompt to read a selected document) and her
    // quest log, each with the behaviour that opens it.
    static void Screens(Character character)
    {
        GameObject behaviours = character.transform.Find("Behaviours").gameObject;
        GameObject go = Child(character.gameObject, "Inventory");
        go.SetActive(false);
        var inventory = go.AddComponent<PlayerInventoryUI>();
        inventory._promptController = Child(go, "Prompts").AddComponent<InputPromptControllerPiece>();
        inventory._controls = new PlayerInventoryUI.Controls { back = Press(InputType.ACTION_CANCEL), altBack = Press(InputType.OPEN_INVENTORY), confirmSelect = Press(InputType.ACTION_ACCEPT) };
        var document = Child(go, "Document").AddComponent<PlayerOpenDocumentUI>();
        document._controls = new PlayerOpenDocumentUI.Controls { back = Press(InputType.ACTION_CANCEL) };
        // The selected item's name and description, which a document opened rewrites when its texts change once opened.
        var description = Child(go, "ItemDescription").AddComponent<ItemDescriptionPiece>();
        description._itemStackSelector = ItemList(go, "Items", Slot());
        description._itemNameText = Child(description.gameObject, "Name").AddComponent<TMPro.TextMeshProUGUI>();
        description._itemDescriptionText = Child(description.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        document._components = new PlayerOpenDocumentUI.Components { windowTitle = Child(document.gameObject, "Title").AddComponent<TMPro.TextMeshProUGUI>(), documentDescription = Child(document.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>(), itemDescriptionPiece = description };
        var read = Child(go, "ReadPrompt").AddComponent<InputPromptUI>();
        read.buttonIcon = Child(read.gameObject, "Button").AddComponent<UnityEngine.UI.Image>();
        read.buttonIcon.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
        read.text = Child(read.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        read.promptController = inventory._promptController;
        read.input = InputType.ACTION_ACCEPT;
        inventory._components = new PlayerInventoryUI.Components { itemStackSelector = description._itemStackSelector, documentUI = document, selectConfirmPrompt = read, mouseRaycaster = go.AddComponent<UnityEngine.UI.GraphicRaycaster>() };
        character._inventoryDisplay = inventory;
        var browseInventory = Behaviour<PlayerBrowseInventoryBehaviour>(behaviours, 6, "Idle");
        browseInventory._open = new ConfigurableInput { type = ConfigurableInput.Type.Action, action = InputType.OPEN_INVENTORY, activeTime = ConfigurableInput.ActionType.FullPress };
        var questLog = Child(character.gameObject, "QuestLog").AddComponent<QuestLog>();
        questLog._questsText = Child(questLog.gameObject, "Quests").AddComponent<TMPro.TextMeshProUGUI>();
        questLog._back = Press(InputType.ACTION_CANCEL);
        var browseQuestLog = Behaviour<PlayerBrowseQuestLogBehaviour>(behaviours, 6, "Idle");
        browseQuestLog._display = questLog;
        browseQuestLog._open = Press(InputType.OPEN_REQUEST_LOG);
    }

    static T TradeWindow<T>(GameObject windows, ItemStackSelectablePiece slot) where T : SimplePlayerTradeUI
    {
        GameObject go = Child(windows, typeof(T).Name);
        go.SetActive(false); // hidden
        var window = go.AddComponent<T>();
        window._promptController = Child(go, "Prompts").AddComponent<InputPromptControllerPiece>();
        window._controls = new SimplePlayerTradeUI.Controls { back = Press(InputType.ACTION_CANCEL), moveItem = Press(InputType.ACTION_ACCEPT), commitTrade = Press(InputType.UI_COMMIT_TRADE) };
        window._components = new SimplePlayerTradeUI.Components
        {
            itemStackSelector = ItemList(go, "Items", slot),
            tradeTargetItemStackSelector = ItemList(go, "Target", slot),
            windowTitle = Child(go, "Title").AddComponent<TMPro.TextMeshProUGUI>(),
            originalCategoryDisplay = Child(go, "Category"),
            overrideCategoryDisplay = Child(go, "CategoryOverride"),
        };
        return window;
    }

    // A list of item slots: the game's grid (which moves its selection off a stack that leaves it), in one row.
    static GridItemStackSelectorPiece ItemList(GameObject window, string name, ItemStackSelectablePiece slot)
    {
        var list = Child(window, name).AddComponent<GridItemStackSelectorPiece>();
        var content = Child(list.gameObject, "Content").AddComponent<RectTransform>();
        list._selectorSettings = new GridObjectSelectorSettings { selectableTemplate = slot };
        list._gridSettings = new GridSelectorUtility.GridSettings { viewport = (RectTransform)list.transform, content = content, orientation = GridSelectorUtility.Orientation.Horizontal, orientationConstraint = 1 };
        list._gridControls = new GridSelectorUtility.GridControls { moveRight = Axis(ConfigurableInput.AxisDirection.Right), moveLeft = Axis(ConfigurableInput.AxisDirection.Left), moveUp = Axis(ConfigurableInput.AxisDirection.Up), moveDown = Axis(ConfigurableInput.AxisDirection.Down) };
        Validate(list);
        return list;
    }

    // The piece's rect transform, as its OnValidate wrote it into the prefab.
    public static void Validate(UIPiece piece)
    {
        typeof(UIPiece).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(piece, null);
    }

    // An input read as an action's press.
    public static ConfigurableInput Press(InputType action)
    {
        return new ConfigurableInput { type = ConfigurableInput.Type.Action, action = action };
    }

    // An input read as an axis's direction, repeating at the input's cooldown while held (as the game's lists do).
    public static ConfigurableInput Axis(ConfigurableInput.AxisDirection direction)
    {
        return new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = direction, cooldownType = ConfigurableInput.CooldownType.Repeating };
    }

    // A child object, made under its (still inactive) parent so that its scripts wake with the whole character.
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.SetActive(false);
        child.transform.SetParent(parent.transform, false);
        child.SetActive(true);
        return child;
    }

    static T Behaviour<T>(GameObject behaviours, int priority, string clip = null) where T : BaseBehaviour
    {
        T behaviour = behaviours.AddComponent<T>();
        behaviour._priority = priority;
        if (clip != null)
        {
            behaviour._animation = Animation(clip);
        }
        return behaviour;
    }

    // A jump (the plain one, the double jump, a bounce, off a ladder): its clips, speeds and control in the air.
    static T Jump<T>(GameObject behaviours, int priority) where T : PlayerJumpBehaviour
    {
        T jump = Behaviour<T>(behaviours, priority, "Jump");
        jump._endAnimation = Animation("JumpEnd");
        jump._jumpSpeed = new BalanceDataProperty(12f);
        jump._jumpAttenuationSpeed = new BalanceDataProperty(40f);
        jump._sidewaySpeed = new BalanceDataProperty(5f);
        jump._sidewayAdjustSpeed = new BalanceDataProperty(30f);
        return jump;
    }

    // Playing music: held 1.5 s (the inventory's input, as on a gamepad), then near growing plants the game's music minigame,
    // whose notes hit make the closest plant grow faster; released away from plants, or cancelled, it ends with its out clip.
    static void Music(GameObject behaviours)
    {
        var music = Behaviour<PlayerMusicBehaviour>(behaviours, 6, "Music");
        music._transitionOutAnimation = Animation("MusicEnd");
        music._terminateOnAnimationEnd = true; // it ends with its out clip
        music._growFastTimeScale = new BalanceDataProperty(4f);
        music._startInput = new ConfigurableInput { type = ConfigurableInput.Type.Action, action = InputType.OPEN_INVENTORY, activeTime = ConfigurableInput.ActionType.AnyFrameDown };
        music._endInput = new ConfigurableInput { type = ConfigurableInput.Type.Action, action = InputType.OPEN_INVENTORY, activeTime = ConfigurableInput.ActionType.FirstFrameUp };
        music._cancelInput = Press(InputType.ACTION_CANCEL);
        music._plantProgressSpriteAnimationParams = music._earthPlantAnimationParams = new PlantAnimation { minPlantScale = 0.9f, maxPlantScale = 1.1f, plantLerpScaleSpeed = 2f, plantLerpRotationSpeed = 1f, plantRotationAngle = 5f };
        music._musicAudioManager = Child(behaviours, "Music").AddComponent<AudioManager>();
        Program.LinkAssets(music._musicAudioManager);
        music._musicMinigame = MusicMinigame();
    }

    // The music minigame (a prefab): its chart, whose notes move from the spawn point through the target zone (between the
    // enter and leave targets), spawned on the five staff lines from the three note prompts, its bars, the target and its glow,
    // the hit particles, the shake, the mask revealing it and its prompts.
    static MusicMinigame MusicMinigame()
    {
        var game = EngineHost.CreatePrefab("MusicMinigame").AddComponent<MusicMinigame>();
        GameObject go = game.gameObject;
        game._speed = 3f;
        game._noteChart = Child(go, "Chart");
        game._notesHolder = Child(game._noteChart, "Notes").transform;
        game._topNotePrompt = Note(game._notesHolder, InputType.MUSIC_NOTE_TOP, InputType.VERTICAL, true);
        game._midNotePrompt = Note(game._notesHolder, InputType.MUSIC_NOTE_MID, InputType.HORIZONTAL, true);
        game._bottomNotePrompt = Note(game._notesHolder, InputType.MUSIC_NOTE_BOT, InputType.VERTICAL, false);
        // Its partition (an asset), looped: a bar of three notes up the staff and a rest.
        var partition = ScriptableObject.CreateInstance<PartitionData>();
        foreach ((InputType input, int position, global::Note note) in new[] { (InputType.MUSIC_NOTE_BOT, 1, global::Note.C1), (InputType.MUSIC_NOTE_MID, 4, global::Note.E1), (InputType.MUSIC_NOTE_TOP, 7, global::Note.G1), (InputType.NONE, 0, global::Note.C1) })
        {
            partition._partition.Add(new MusicBeat { input = input, notePosition = position, noteToPlay = note });
        }
        game._partitions.Add(partition);
        game._barHolder = Child(game._noteChart, "Bars").transform;
        game._bar = Child(game._barHolder.gameObject, "Bar");
        game._bar.SetActive(false);
        game._linesHolder = Child(go, "Lines").transform;
        for (int i = 0; i < 5; i++)
        {
            Child(game._linesHolder.gameObject, "Line").transform.localPosition = new Vector3(0f, i * 0.5f - 1f, 0f);
        }
        game._spawnPosition = Point(go, "Spawn", 3f);
        game._enterTarget = Point(go, "Enter", 0.5f);
        game._leaveTarget = Point(go, "Leave", -0.5f);
        game._textFadePointRight = Point(go, "FadeRight", 2.5f);
        game._textFadePointLeft = Point(go, "FadeLeft", -2.5f);
        game._target = Child(go, "Target").AddComponent<SpriteRenderer>();
        game._targetGlow = Child(go, "TargetGlow").AddComponent<SpriteRenderer>();
        game._targetGlow.gameObject.AddComponent<FX_UIBounce>();
        game._textMask = Child(go, "TextMask").AddComponent<SpriteRenderer>();
        game._mask = Child(go, "Mask").AddComponent<SpriteMask>().transform;
        game._maskGrowCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        game._goodHitParticles = Child(go, "GoodHit").AddComponent<ParticleSystem>();
        game._badHitParticles = Child(go, "BadHit").AddComponent<ParticleSystem>();
        game._shake = Child(go, "Shake");
        game._shake.SetActive(false);
        game._inputPromptControllerPiece = Child(go, "Prompts").AddComponent<InputPromptControllerPiece>();
        return game;
    }

    // A note prompt of the music minigame (hidden, spawned copies show): the gamepad's note or the keyboard's direction, its
    // button (bouncing when hit), its key text and its glow.
    static MusicPrompt Note(Transform notes, InputType input, InputType key, bool positive)
    {
        GameObject go = Child(notes.gameObject, input.ToString());
        go.SetActive(false);
        var note = go.AddComponent<MusicPrompt>();
        note.input = input;
        note.keyBoardInput = key;
        note._isKeyBoardPositiveInput = positive;
        note._isPositiveOrNegativeInput = key == InputType.VERTICAL;
        note._buttonSprite = Child(go, "Button").AddComponent<SpriteRenderer>();
        note._buttonSprite.gameObject.AddComponent<FX_UIBounce>();
        note._keyText = Child(go, "Key").AddComponent<TMPro.TextMeshPro>();
        go.AddComponent<FX_LightFlare>();
        return note;
    }

    static Transform Point(GameObject parent, string name, float x)
    {
        Transform point = Child(parent, name).transform;
        point.localPosition = new Vector3(x, 0f, 0f);
        return point;
    }

    static BehaviourAnimation Animation(string clip)
    {
        return new BehaviourAnimation { clipId = System.Array.IndexOf(Clips, clip) };
    }

    // The characters' animation library: looping idle, run and fall, the rest played once; the jump's end
    // marks its apex, the dash lets its behaviour end on its last frame, Stella's hug of the cat hands over to the cat's clip on its last.
    static tk2dSpriteAnimation Library()
    {
        var library = EngineHost.CreatePrefab("CharacterAnimations").AddComponent<tk2dSpriteAnimation>();
        library.clips = new tk2dSpriteAnimationClip[Clips.Length];
        for (int i = 0; i < Clips.Length; i++)
        {
            bool loops = System.Array.IndexOf(Loops, Clips[i]) >= 0;
            var clip = new tk2dSpriteAnimationClip { name = Clips[i], fps = 12f, wrapMode = loops ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once };
            clip.frames = new tk2dSpriteAnimationFrame[4];
            for (int f = 0; f < clip.frames.Length; f++)
            {
                clip.frames[f] = new tk2dSpriteAnimationFrame { spriteId = f };
            }
            library.clips[i] = clip;
        }
        library.clips[System.Array.IndexOf(Clips, "JumpEnd")].frames[2] = new tk2dSpriteAnimationFrame { spriteId = 2, triggerEvent = true, eventInfo = "Apex" };
        library.clips[System.Array.IndexOf(Clips, "Dash")].frames[3] = new tk2dSpriteAnimationFrame { spriteId = 3, triggerEvent = true, eventInfo = "CanEnd" };
        library.clips[System.Array.IndexOf(Clips, "GrabLedge")].frames[3] = new tk2dSpriteAnimationFrame { spriteId = 3, triggerEvent = true, eventInfo = "GrabEnd" };
        library.clips[System.Array.IndexOf(Clips, "Hug_Cat")].frames[3] = new tk2dSpriteAnimationFrame { spriteId = 3, triggerEvent = true, eventInfo = "CatEndOfHug" };
        return library;
    }
}
