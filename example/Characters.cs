// The start's characters: the player (Stella, named "MainCharacter" and tagged "Player") and the cat (tagged "Cat"), built as the
// game's scenes hold them: a persistent root with its body (Rigidbody2D, collider, PhysicsManager, one-way platform
// manager, everlight sparkles and radius) and Character, a "Controller" child with its controller (the cat's holds the follower
// that drives it while no second player plays), the player's camera bounds, a "Sprite" child with the tk2d sprite, animator, palette
// swap, attach points and everlight, a "Behaviours" child with the BehaviourManager and the player behaviours it chooses between, and a
// "TradeWindows" child with the game's trade windows. Build also defines the Rewired actions.
using System.Reflection;
using Rewired;
using UnityEngine;

public static class Characters
{
    // The clips of the characters' animation library, in the order of their ids.
    public static readonly string[] Clips = { "Idle", "Run", "Turn", "Jump", "JumpEnd", "Fall", "Dash", "Interact", "Glide", "GrabLedge", "Swim", "Dive", "Resurface", "Climb", "ClimbIdle", "Zipline", "Everlight" };

    // The clips that loop.
    static readonly string[] Loops = { "Idle", "Run", "Fall", "Glide", "Swim", "Dive", "Climb", "ClimbIdle", "Zipline" };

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
        move._loopAnimation = Animation("Run");
        move._changeDirectionAnimation = Animation("Turn");
        var fall = behaviours.AddComponent<PlayerFallBehaviour>();
        fall._priority = 3;
        fall._animation = Animation("Fall");
        fall._sidewaySpeed = new BalanceDataProperty(5f);
        fall._sidewayAdjustSpeed = new BalanceDataProperty(30f);
        var jump = behaviours.AddComponent<PlayerJumpBehaviour>();
        jump._priority = 4;
        jump._animation = Animation("Jump");
        jump._endAnimation = Animation("JumpEnd");
        jump._jumpSpeed = new BalanceDataProperty(12f);
        jump._jumpAttenuationSpeed = new BalanceDataProperty(40f);
        jump._sidewaySpeed = new BalanceDataProperty(5f);
        jump._sidewayAdjustSpeed = new BalanceDataProperty(30f);
        var interact = behaviours.AddComponent<PlayerInteractBehaviour>();
        interact._priority = 6;
        interact._animation = Animation("Interact");
        var dash = behaviours.AddComponent<PlayerDashBehaviour>();
        dash._priority = 9;
        dash._animation = Animation("Dash");
        dash._terminateOnAnimationEnd = true;
        dash._initialImpulseX = new BalanceDataProperty(15f);
        dash._initialImpulseY = new BalanceDataProperty(2f);
        var doubleJump = Behaviour<PlayerDoubleJumpBehaviour>(behaviours, 8, "Jump");
        doubleJump._subPriority = 1;
        doubleJump._endAnimation = Animation("JumpEnd");
        doubleJump._jumpSpeed = new BalanceDataProperty(12f);
        doubleJump._jumpAttenuationSpeed = new BalanceDataProperty(40f);
        doubleJump._sidewaySpeed = new BalanceDataProperty(5f);
        doubleJump._sidewayAdjustSpeed = new BalanceDataProperty(30f);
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
        dive._diveTime = 1f;
        dive._treaureCollisionLayer = LayerType.INTERACTABLE;
        Behaviour<PlayerTeleportToOtherPlayerBehaviour>(behaviours, 7);
        // The everlight grows a trigger around the character and shows its circle while it expands.
        var everlight = Behaviour<PlayerExpandEverlightBehaviour>(behaviours, 7, "Everlight");
        everlight._bodyCollider = Child(root, "EverlightRadius").AddComponent<CapsuleCollider2D>();
        everlight._bodyCollider.isTrigger = true;
        everlight._tempCircleSprite = Child(root, "EverlightCircle").AddComponent<SpriteRenderer>();
        return root;
    }

    // The character's trade windows, hidden until a trade shows one: the game's windows (the small and quantity trades
    // use the simple one), each with its prompts, its list of the character's items and its list of the other inventory's slots.
    static void TradeWindows(Character character)
    {
        GameObject windows = Child(character.gameObject, "TradeWindows");
        var slot = EngineHost.CreatePrefab("ItemSlot").AddComponent<ItemStackSelectablePiece>();
        slot.displayImage = slot.gameObject.AddComponent<UnityEngine.UI.Image>();
        Validate(slot);
        character._simpleTradeDisplay = character._simpleTradeDisplaySmall = character._simpleTradeDisplayQuantity =
            character._simpleTradeDisplayQuantitySmall = TradeWindow<SimplePlayerTradeUI>(windows, slot);
        character._cookingTradeDisplay = TradeWindow<PlayerCookingTradeUI>(windows, slot);
        var buySell = TradeWindow<BuySellPlayerTradeUI>(windows, slot);
        buySell._valueItemPiece = Child(buySell.gameObject, "Value").AddComponent<UIPiece>();
        character._buySellDisplay = buySell;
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

    public static ConfigurableInput Axis(ConfigurableInput.AxisDirection direction)
    {
        return new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = direction };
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

    static BehaviourAnimation Animation(string clip)
    {
        return new BehaviourAnimation { clipId = System.Array.IndexOf(Clips, clip) };
    }

    // The characters' animation library: looping idle, run and fall, the rest played once; the jump's end
    // marks its apex, the dash lets its behaviour end on its last frame.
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
        return library;
    }
}
