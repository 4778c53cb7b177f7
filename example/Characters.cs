// The start's characters: the player (Stella, tagged "Player") and the cat (tagged "Cat"), built as the
// game's scenes hold them: a persistent root with its body (Rigidbody2D, collider, PhysicsManager, one-way platform
// manager, everlight sparkles) and Character, a "Controller" child with its controller, the player's camera bounds,
// a "Sprite" child with the tk2d sprite, animator and everlight, and a
// "Behaviours" child with the BehaviourManager and the player behaviours it chooses between.
using System.Reflection;
using Rewired;
using UnityEngine;

public static class Characters
{
    // The clips of the characters' animation library, in the order of their ids.
    public static readonly string[] Clips = { "Idle", "Run", "Turn", "Jump", "JumpEnd", "Fall", "Dash", "Interact" };

    // The Rewired actions the controllers read (the Rewired Input Manager's actions), by InputType.
    static readonly InputType[] Actions = { InputType.HORIZONTAL, InputType.VERTICAL, InputType.JUMP, InputType.DASH, InputType.INTERACT, InputType.ACTION_CANCEL };

    // Builds the player and the cat, both still inactive: the scene wakes them with its other objects.
    public static (GameObject player, GameObject cat) Build()
    {
        foreach (InputType action in Actions)
        {
            ReInput.Host.DefineAction((int)action, action.ToString());
        }
        tk2dSpriteAnimation library = Library();

        GameObject player = Character("Stella", "Player", CharacterType.Player, library, new Vector3(0f, 0f, 0f));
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

        GameObject cat = Character("Cat", "Cat", CharacterType.AdditionalPlayer, library, new Vector3(-1.5f, 0f, 0f));
        var catController = Child(cat, "Controller").AddComponent<AdditionalPlayerController>();
        catController._playerId = 1;
        catController._backupController = Child(cat, "Backup").AddComponent<BaseController>();
        catController._enableIfPlayerControlled = new GameObject[0];
        catController._disableIfPlayerControlled = new GameObject[0];
        return (player, cat);
    }

    static GameObject Character(string name, string tag, CharacterType type, tk2dSpriteAnimation library, Vector3 position)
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

        GameObject sprite = Child(root, "Sprite");
        sprite.AddComponent<tk2dSprite>();
        sprite.AddComponent<tk2dSpriteAnimator>().Library = library;
        Child(sprite, "Everlight").AddComponent<tk2dSprite>();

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
        return root;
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
            bool loops = Clips[i] == "Idle" || Clips[i] == "Run" || Clips[i] == "Fall";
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
        return library;
    }
}
