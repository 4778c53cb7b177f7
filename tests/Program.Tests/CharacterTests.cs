using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

// The player as the start creates it: Rewired input read by its PlayerController, behaviours chosen by its
// BehaviourManager, and interactions answered by the game's InteractionResponses.
public class CharacterTests
{
    public CharacterTests()
    {
        NewRun.Start();
    }

    // A new game, the characters on the first level's floor.
    static BehaviourManager StartOnGround()
    {
        NewRun.StartGame();
        EngineHost.Step(5);
        return GameUtil.PlayerCharacter._behaviourManager;
    }

    static void Press(InputType action, bool pressed = true)
    {
        ReInput.Host.SetButton(0, (int)action, pressed);
    }

    static List<BaseBehaviour> Record(BehaviourManager manager)
    {
        var started = new List<BaseBehaviour>();
        manager.BehaviourChanged += started.Add;
        return started;
    }

    [Fact]
    public void PlayerDrivenByInputMovesJumpsAndDashesThroughItsBehaviours()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        Assert.Same(GameUtil.PlayerCharacter._controller, GameUtil.MainPlayerController);
        Assert.Equal(1, ((PlayerController)GameUtil.CatCharacter._controller)._playerId);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
        List<BaseBehaviour> started = Record(manager);

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step(6);
        Assert.IsType<PlayerMoveBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.x > 0.2f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);

        float floor = player.position.y;
        Press(InputType.JUMP);
        EngineHost.Step(10);
        Assert.IsType<PlayerJumpBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > floor + 1f);

        float x = player.position.x;
        Press(InputType.DASH);
        EngineHost.Step(10);
        Assert.IsType<PlayerDashBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.x > x + 1.5f);
        EngineHost.Run(0.5f);
        Assert.IsNotType<PlayerDashBehaviour>(manager._lastBehaviour);

        Assert.Equal(new[] { typeof(PlayerMoveBehaviour), typeof(PlayerIdleBehaviour), typeof(PlayerJumpBehaviour), typeof(PlayerDashBehaviour) },
            started.GetRange(0, 4).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void CatWithoutASecondPlayerFollowsStellaWhenSheRuns()
    {
        StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform, cat = GameUtil.CatCharacter.transform;
        Assert.NotNull(GameUtil.CatCharacter._controller.GetComponentInChildren<NPCController>());

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(1f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Run(2f);

        Assert.True(player.position.x > 4f);
        Assert.InRange(player.position.x - cat.position.x, 0f, 2.5f);
    }

    // JUMP held: the jump, then a glide on the way down; pressed again after a second in the air, a double jump.
    [Fact]
    public void PlayerHoldingJumpGlidesDownAndPressingItAgainDoubleJumpsThenLands()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        List<BaseBehaviour> started = Record(manager);

        Press(InputType.JUMP);
        EngineHost.Run(1.1f);
        Assert.IsType<PlayerGlideBehaviour>(manager._lastBehaviour);
        Assert.InRange(GameUtil.PlayerCharacter.GetComponent<Rigidbody2D>().velocity.y, -3f, -1.5f);
        float y = player.position.y;
        Press(InputType.JUMP, false);
        EngineHost.Step();
        Press(InputType.JUMP);
        EngineHost.Run(0.3f);
        Assert.IsType<PlayerDoubleJumpBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > y + 1.5f);
        Press(InputType.JUMP, false);
        EngineHost.Run(1.5f);

        Assert.Equal(2f, player.position.y, 2);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
        Assert.Equal(new[] { typeof(PlayerJumpBehaviour), typeof(PlayerGlideBehaviour), typeof(PlayerDoubleJumpBehaviour) },
            started.FindAll(b => b is PlayerJumpBehaviour || b is PlayerGlideBehaviour).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void PlayerClimbsALadderTeleportsToTheCatAndExpandsHerEverlight()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        var ladder = new GameObject("Ladder") { layer = (int)LayerType.LADDER };
        ladder.transform.position = new Vector3(0.3f, 3f, 0f);
        var rungs = ladder.AddComponent<BoxCollider2D>();
        rungs.isTrigger = true;
        rungs.size = new Vector2(1f, 8f);
        List<BaseBehaviour> started = Record(manager);

        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);
        Assert.IsType<PlayerLadderBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > 3.5f);
        Assert.Equal(0.3f, player.position.x, 2);

        Press(InputType.TELEPORT_TO_PLAYER);
        EngineHost.Step(2);
        Assert.True(Vector2.Distance(GameUtil.CatCharacter.transform.position, player.position) < 0.01f);

        Press(InputType.EXPAND_EVERLIGHT);
        EngineHost.Step(5);
        Assert.True(GameUtil.PlayerCharacter.transform.Find("EverlightCircle").gameObject.activeSelf);
        EngineHost.Run(1f);
        Assert.False(GameUtil.PlayerCharacter.transform.Find("EverlightCircle").gameObject.activeSelf);
        Assert.Equal(new[] { typeof(PlayerLadderBehaviour), typeof(PlayerTeleportToOtherPlayerBehaviour), typeof(PlayerExpandEverlightBehaviour) },
            started.FindAll(b => !(b is PlayerIdleBehaviour)).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void PlayerRunningLeftTurnsToFaceLeftAndDashesLeft()
    {
        BehaviourManager manager = StartOnGround();
        Character player = GameUtil.PlayerCharacter;

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, -1f);
        EngineHost.Run(0.5f);
        Assert.Equal("Run", player._animator.CurrentClip.name);
        Assert.True(player._animator.Sprite.FlipX);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);

        float x = player.transform.position.x;
        Press(InputType.DASH);
        EngineHost.Step(10);
        Assert.IsType<PlayerDashBehaviour>(manager._lastBehaviour);
        Assert.True(player.transform.position.x < x - 1.5f);
    }

    [Fact]
    public void PlayerInteractsAndTheResponseRunsToItsEnd()
    {
        BehaviourManager manager = StartOnGround();
        var loom = new GameObject("Loom") { layer = (int)LayerType.INTERACTABLE };
        loom.SetActive(false);
        loom.transform.position = new Vector3(0.5f, 2f, 0f);
        loom.AddComponent<BoxCollider2D>().isTrigger = true;
        var response = loom.AddComponent<PlayAnimationsInteractionResponse>();
        response._animations = new List<string> { "Interact" };
        var interaction = loom.AddComponent<InputInteraction>();
        loom.SetActive(true);
        int ended = 0;
        response.InteractionEnded += () => ended++;
        EngineHost.Run(0.3f);
        Assert.False(response.running);

        Press(InputType.INTERACT);
        EngineHost.Step(2);
        Assert.IsType<PlayerInteractBehaviour>(manager._lastBehaviour);
        Assert.True(response.running);
        Assert.Same(interaction, GameUtil.PlayerCharacter._currentInteraction);
        Assert.Equal("Interact", GameUtil.PlayerCharacter._animator.CurrentClip.name);

        EngineHost.Run(0.6f);
        Assert.Equal(1, ended);
        Assert.False(response.running);
        Assert.False(interaction._running);
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
    }

    // A spirit holding the talk response, its conversation manager and its speech bubble (a prefab).
    [Fact]
    public void SpiritTalkedToShowsItsConversationOneLineEachInteractThenEndsTheInteraction()
    {
        StartOnGround();
        var bubble = EngineHost.CreatePrefab("Bubble").AddComponent<ConversationBubble>();
        bubble._text = bubble.gameObject.AddComponent<TextMeshPro>();
        bubble._bubbleContainer = bubble._anchoredToTalker = bubble.transform;
        bubble._activation = new GameObject("Open");
        bubble._deactivation = new GameObject("Close");
        bubble._boundary = bubble.gameObject.AddComponent<BoxCollider2D>();
        var spirit = new GameObject("Spirit") { layer = (int)LayerType.INTERACTABLE };
        spirit.SetActive(false);
        spirit.transform.position = new Vector3(0.5f, 2f, 0f);
        spirit.AddComponent<BoxCollider2D>().isTrigger = true;
        var talk = spirit.AddComponent<QueryConversationResponse>();
        talk._conversationManager = spirit.AddComponent<ConversationManager>();
        talk._conversationManager._bubblePosition = spirit.transform;
        talk._conversationManager._conversationBubbleTemplate = bubble;
        talk._disableQuery = true;
        talk._manualConversation = ScriptableObject.CreateInstance<Conversation>();
        talk._manualConversation.locText = "Hello there\nA fine day\nFarewell";
        spirit.AddComponent<InputInteraction>();
        spirit.SetActive(true);
        EngineHost.Run(0.3f);

        var shown = new List<string>();
        for (int i = 0; i < 4; i++)
        {
            Press(InputType.INTERACT);
            EngineHost.Step(2);
            Press(InputType.INTERACT, false);
            EngineHost.Run(1f);
            shown.Add(talk.running ? Object.FindObjectOfType<ConversationBubble>()._text.text : null);
        }

        Assert.Equal(new[] { "Hello there", "A fine day", "Farewell", null }, shown);
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
    }

    [Fact]
    public void WalkingUpToAnInteractableShowsItsOutline()
    {
        StartOnGround();
        var barrel = new GameObject("Barrel") { layer = (int)LayerType.INTERACTABLE };
        barrel.SetActive(false);
        barrel.transform.position = new Vector3(2f, 2f, 0f);
        barrel.AddComponent<BoxCollider2D>().isTrigger = true;
        var outlinable = barrel.AddComponent<Outlinable>();
        outlinable.OutlineColor = ScriptableObject.CreateInstance<ColorData>();
        outlinable.outlineTheseRenderers = new Renderer[] { barrel.AddComponent<SpriteRenderer>() };
        barrel.AddComponent<PlayAnimationsInteractionResponse>();
        barrel.AddComponent<InputInteraction>();
        barrel.SetActive(true);
        EngineHost.Step(2);
        // The zone makes its display at the first render (LutManager.BeforeRender), hidden while nothing is in reach.
        MeshRenderer display = GameUtil.PlayerCharacter._outlineRenderZone.GetComponentInChildren<MeshRenderer>();
        Assert.False(display.enabled);

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.3f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);
        Assert.True(display.enabled);
    }

    [Fact]
    public void DashWaitsForTheEverlightCooldownAndJumpNeedsGround()
    {
        BehaviourManager manager = StartOnGround();
        List<BaseBehaviour> started = Record(manager);
        player().GetComponent<EverlightCooldown>()._cooldown = 1f;

        Press(InputType.DASH);
        EngineHost.Run(0.5f);
        Press(InputType.DASH, false);
        EngineHost.Step();
        Press(InputType.DASH);
        EngineHost.Run(0.2f);
        Assert.Single(started.FindAll(b => b is PlayerDashBehaviour));
        Press(InputType.DASH, false);
        EngineHost.Run(0.5f);
        Press(InputType.DASH);
        EngineHost.Step(2);
        Assert.Equal(2, started.FindAll(b => b is PlayerDashBehaviour).Count);

        player().position = new Vector3(0f, 7f, 0f);
        EngineHost.Run(0.3f);
        Press(InputType.JUMP);
        EngineHost.Step(3);
        Assert.DoesNotContain(started, b => b.GetType() == typeof(PlayerJumpBehaviour));

        static Transform player() => GameUtil.PlayerCharacter.transform;
    }

    [Fact]
    public void PlayerFallsLandsOnTheFloorAndJumpsAgainOnceLanded()
    {
        NewRun.StartGame();
        BehaviourManager manager = GameUtil.PlayerCharacter._behaviourManager;
        List<BaseBehaviour> started = Record(manager);
        Transform player = GameUtil.PlayerCharacter.transform;
        player.position = new Vector3(0f, 4.7f, 0f);

        EngineHost.Run(1f);
        Assert.Equal(2f, player.position.y, 2);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);

        Press(InputType.JUMP);
        EngineHost.Step(10);
        Assert.True(player.position.y > 3f);
        Press(InputType.JUMP, false);
        EngineHost.Run(1.5f);
        Assert.Equal(2f, player.position.y, 2);
        Assert.Equal(new[] { typeof(PlayerJumpBehaviour), typeof(PlayerFallBehaviour), typeof(PlayerIdleBehaviour) }, started.ConvertAll(b => b.GetType()).GetRange(started.Count - 3, 3));

        Press(InputType.JUMP);
        EngineHost.Step(2);
        Assert.IsType<PlayerJumpBehaviour>(manager._lastBehaviour);
    }

    class Scripted : BaseBehaviour
    {
        public bool can;
        public bool interruptible = true;
        public int initiated;

        public bool running => _isExecuting;

        protected override void InitiateInternal() => initiated++;

        public override bool CanExecute() => can;

        public override bool CanBeInterrupted() => interruptible;
    }

    [Fact]
    public void ManagerRunsTheHighestPriorityBehaviourAndRespectsUninterruptibleOnes()
    {
        var root = new GameObject("NPC");
        root.SetActive(false);
        root.AddComponent<BaseController>();
        var manager = root.AddComponent<BehaviourManager>();
        Scripted Add(int priority, int sub)
        {
            var b = root.AddComponent<Scripted>();
            b._priority = priority;
            b._subPriority = sub;
            return b;
        }
        Scripted idle = Add(0, 0), walk = Add(2, 0), talk = Add(2, 1), hug = Add(5, 0);
        idle.can = true;
        root.SetActive(true);
        EngineHost.Step();
        Assert.Same(idle, manager._lastBehaviour);

        talk.can = walk.can = true;
        EngineHost.Step();
        Assert.Same(talk, manager._lastBehaviour);
        Assert.False(idle.running);
        EngineHost.Step(3);
        Assert.Equal(0, walk.initiated);

        talk.interruptible = false;
        hug.can = true;
        EngineHost.Step(3);
        Assert.Same(talk, manager._lastBehaviour);
        Assert.Equal(0, hug.initiated);

        talk.interruptible = true;
        EngineHost.Step();
        Assert.Same(hug, manager._lastBehaviour);
        Assert.False(talk.running);
    }

    [Fact]
    public void CancelWhileLockedWaitsForUnlockAndUncancelableResponsesIgnoreIt()
    {
        BehaviourManager manager = StartOnGround();
        Character player = GameUtil.PlayerCharacter;
        var statue = new GameObject("Statue");
        statue.SetActive(false);
        var response = statue.AddComponent<FlagBehaviourInteractionResponse>();
        response._characterToGiveBehaviourTo = player;
        var interaction = statue.AddComponent<Interaction>();
        statue.SetActive(true);

        interaction.StartInteraction(player);
        Assert.True(manager.HasBehaviourFlags(BehaviourFlag.TRADE));
        response.Lock();
        Press(InputType.ACTION_CANCEL);
        EngineHost.Step(2);
        Assert.True(response.running);
        response.Unlock();
        Assert.False(response.running);
        Assert.False(manager.HasBehaviourFlags(BehaviourFlag.TRADE));

        response._cancelable = false;
        interaction.StartInteraction(player);
        Press(InputType.ACTION_CANCEL, false);
        EngineHost.Step();
        Press(InputType.ACTION_CANCEL);
        EngineHost.Step(2);
        Assert.True(response.running);
    }

    // A thin one-way platform as a level holds it: on the PASSTHROUGH layer, its collider used by its PlatformEffector2D,
    // its navigation edge along its top.
    internal static GameObject OneWayPlatform(Vector3 position)
    {
        var platform = new GameObject("Platform") { layer = (int)LayerType.PASSTHROUGH };
        platform.SetActive(false);
        platform.transform.position = position;
        var box = platform.AddComponent<BoxCollider2D>();
        box.size = new Vector2(4f, 0.2f);
        box.usedByEffector = true;
        platform.AddComponent<PlatformEffector2D>();
        var navigation = new GameObject("Navigation") { layer = (int)LayerType.NAVIGATION };
        navigation.transform.SetParent(platform.transform, false);
        navigation.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-2f, 0.1f), new Vector2(2f, 0.1f) };
        navigation.AddComponent<UpdatePathfindingOnEnable>();
        platform.SetActive(true);
        return platform;
    }

    // Jumping with UP held under a one-way platform above her reach, Stella passes up through it, grabs its ledge and
    // stands on it; jumping again, she lands back on it from above.
    [Fact]
    public void PlayerJumpsUpThroughAOneWayPlatformGrabsItsLedgeAndLandsBackOnIt()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        OneWayPlatform(new Vector3(0f, 4.8f, 0f)); // its top 3.7 above her feet
        List<BaseBehaviour> started = Record(manager);

        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        Press(InputType.JUMP);
        EngineHost.Run(1.5f);
        Assert.Contains(started, b => b is PlayerGrabLedgeBehaviour);
        Assert.Equal(5.7f, player.position.y, 1);

        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);
        Press(InputType.JUMP, false);
        EngineHost.Step();
        Press(InputType.JUMP);
        EngineHost.Step(10);
        Assert.True(player.position.y > 6.5f);
        Press(InputType.JUMP, false);
        EngineHost.Run(1.5f);
        Assert.Equal(5.7f, player.position.y, 1);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
    }
}
