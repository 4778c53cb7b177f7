/*
 * Drives the running game with simulated input and checks how the player character and the cat
 * respond. xUnit builds a new instance for every test, so the constructor starts a fresh run each
 * time. Most tests then reach the first floor through StartOnGround, set Rewired buttons and axes
 * through Press and ReInput.Host.SetAxis, and advance time with EngineHost.Step or EngineHost.Run.
 * They then assert on positions, animation clips and the manager's _lastBehaviour. Record hooks
 * the manager's BehaviourChanged event so a test can check the order in which behaviours started.
 * Interactables are built inactive in code and switched on only after their fields are set.
 */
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
        // xUnit creates a new CharacterTests for every test, so NewRun.Start runs once before each
        // one.
        NewRun.Start();
    }

    // A new game, the characters on the first level's floor.
    static BehaviourManager StartOnGround()
    {
        NewRun.StartGame();
        // Five steps let the player settle before any input. Callers then expect
        // PlayerIdleBehaviour to be current and a resting height of 2, as the landing tests
        // assert.
        EngineHost.Step(5);
        // Returns the player's manager so a test can read _lastBehaviour and subscribe to
        // BehaviourChanged.
        return GameUtil.PlayerCharacter._behaviourManager;
    }

    static void Press(InputType action, bool pressed = true)
    {
        // The action id is the enum value cast to int, set on Rewired player 0, which drives the
        // player character (the cat's controller has id 1). The value stays set until a later call
        // changes it, so tests that press a button again release it and step once in between.
        ReInput.Host.SetButton(0, (int)action, pressed);
    }

    static List<BaseBehaviour> Record(BehaviourManager manager)
    {
        var started = new List<BaseBehaviour>();
        // Adding the list's Add as the handler appends every behaviour the manager starts after
        // this call, in order. Behaviours started earlier, such as the idle one reached in
        // StartOnGround, are not in the list.
        manager.BehaviourChanged += started.Add;
        return started;
    }

    [Fact]
    public void PlayerDrivenByInputMovesJumpsAndDashesThroughItsBehaviours()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        // The player character is driven by the main player controller; the cat's controller is a
        // PlayerController bound to Rewired player 1.
        Assert.Same(GameUtil.PlayerCharacter._controller, GameUtil.MainPlayerController);
        Assert.Equal(1, ((PlayerController)GameUtil.CatCharacter._controller)._playerId);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
        List<BaseBehaviour> started = Record(manager);

        // Full right on the horizontal axis for six steps must switch to moving, play the Run clip
        // and carry her more than 0.2 along x.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step(6);
        Assert.IsType<PlayerMoveBehaviour>(manager._lastBehaviour);
        Assert.Equal("Run", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        Assert.True(player.position.x > 0.2f);
        // Releasing the axis and stepping twice returns her to idle, the second entry expected in
        // started.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);

        // The height before the jump; ten steps after the press she must be more than 1 above it.
        float floor = player.position.y;
        Press(InputType.JUMP);
        EngineHost.Step(10);
        Assert.IsType<PlayerJumpBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > floor + 1f);

        // The dash must carry her more than 1.5 along x within ten steps, in the direction she
        // last faced.
        float x = player.position.x;
        Press(InputType.DASH);
        EngineHost.Step(10);
        Assert.IsType<PlayerDashBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.x > x + 1.5f);
        // Half a second is enough for the dash to end; the assert only requires that some other
        // behaviour has taken over.
        EngineHost.Run(0.5f);
        Assert.IsNotType<PlayerDashBehaviour>(manager._lastBehaviour);

        // Only the first four entries are compared, so whatever starts after the dash has no
        // effect on the result.
        Assert.Equal(new[] { typeof(PlayerMoveBehaviour), typeof(PlayerIdleBehaviour), typeof(PlayerJumpBehaviour), typeof(PlayerDashBehaviour) },
            started.GetRange(0, 4).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void CatWithoutASecondPlayerFollowsStellaWhenSheRuns()
    {
        StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform, cat = GameUtil.CatCharacter.transform;
        // With no second player, the cat's controller has an NPCController beneath it.
        Assert.NotNull(GameUtil.CatCharacter._controller.GetComponentInChildren<NPCController>());

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(1f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        // After she stops, two more seconds with no input give the cat time to close the gap.
        EngineHost.Run(2f);

        Assert.True(player.position.x > 4f);
        // The gap is checked one way: the cat's x must lie between 2.5 behind hers and hers, so it
        // is never ahead of her.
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
        // JUMP is held for 1.1 s, past the top of the jump, so she must be gliding and falling at
        // between 1.5 and 3 per second.
        EngineHost.Run(1.1f);
        Assert.IsType<PlayerGlideBehaviour>(manager._lastBehaviour);
        Assert.InRange(GameUtil.PlayerCharacter.GetComponent<Rigidbody2D>().velocity.y, -3f, -1.5f);
        float y = player.position.y;
        // Release, one step, then press again makes the button go down anew. That second press in
        // the air gives the double jump, which must lift her more than 1.5 within 0.3 s.
        Press(InputType.JUMP, false);
        EngineHost.Step();
        Press(InputType.JUMP);
        EngineHost.Run(0.3f);
        Assert.IsType<PlayerDoubleJumpBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > y + 1.5f);
        Press(InputType.JUMP, false);
        // With JUMP released, 1.5 s is enough to fall back to the resting height of 2, compared to
        // two decimal places.
        EngineHost.Run(1.5f);

        Assert.Equal(2f, player.position.y, 2);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
        // The filter keeps entries by is. The double jump can therefore appear in this list only
        // as a subtype of one of those two classes, and idle or fall entries are left out.
        Assert.Equal(new[] { typeof(PlayerJumpBehaviour), typeof(PlayerGlideBehaviour), typeof(PlayerDoubleJumpBehaviour) },
            started.FindAll(b => b is PlayerJumpBehaviour || b is PlayerGlideBehaviour).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void PlayerClimbsALadderTeleportsToTheCatAndExpandsHerEverlight()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        // A trigger on the LADDER layer, 1 wide and 8 tall around (0.3, 3), spans x -0.2 to 0.8
        // and y -1 to 7, so the player near x 0 stands inside it from the start.
        var ladder = new GameObject("Ladder") { layer = (int)LayerType.LADDER };
        ladder.transform.position = new Vector3(0.3f, 3f, 0f);
        var rungs = ladder.AddComponent<BoxCollider2D>();
        rungs.isTrigger = true;
        rungs.size = new Vector2(1f, 8f);
        List<BaseBehaviour> started = Record(manager);

        // Holding up for 0.5 s starts the climb. She must be above 3.5 and snapped to the ladder's
        // centre x of 0.3, to two places.
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);
        Assert.IsType<PlayerLadderBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > 3.5f);
        Assert.Equal(0.3f, player.position.x, 2);

        // The teleport brings the cat onto her, to within 0.01, in two steps.
        Press(InputType.TELEPORT_TO_PLAYER);
        EngineHost.Step(2);
        Assert.True(Vector2.Distance(GameUtil.CatCharacter.transform.position, player.position) < 0.01f);

        // The EverlightCircle child must show within five steps of the press and be hidden again a
        // second later.
        Press(InputType.EXPAND_EVERLIGHT);
        EngineHost.Step(5);
        Assert.True(GameUtil.PlayerCharacter.transform.Find("EverlightCircle").gameObject.activeSelf);
        EngineHost.Run(1f);
        Assert.False(GameUtil.PlayerCharacter.transform.Find("EverlightCircle").gameObject.activeSelf);
        // Idle entries are filtered out, so the list must hold exactly the climb, the teleport and
        // the expand, in that order.
        Assert.Equal(new[] { typeof(PlayerLadderBehaviour), typeof(PlayerTeleportToOtherPlayerBehaviour), typeof(PlayerExpandEverlightBehaviour) },
            started.FindAll(b => !(b is PlayerIdleBehaviour)).ConvertAll(b => b.GetType()));
    }

    [Fact]
    public void PlayerRunningLeftTurnsToFaceLeftAndDashesLeft()
    {
        BehaviourManager manager = StartOnGround();
        Character player = GameUtil.PlayerCharacter;

        // Full left for 0.5 s plays the Run clip with the sprite flipped on X, which is how facing
        // left shows.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, -1f);
        EngineHost.Run(0.5f);
        Assert.Equal("Run", player._animator.CurrentClip.name);
        Assert.True(player._animator.Sprite.FlipX);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);

        // The dash is pressed with no axis held and must still go left, more than 1.5, so it
        // follows the way she faces.
        float x = player.transform.position.x;
        Press(InputType.DASH);
        EngineHost.Step(10);
        Assert.IsType<PlayerDashBehaviour>(manager._lastBehaviour);
        Assert.True(player.transform.position.x < x - 1.5f);
    }

    [Fact]
    public void PlayerWalkedByACommandBlockTakesHerOwnInputBackWhenItEnds()
    {
        BehaviourManager manager = StartOnGround();
        BaseController controller = GameUtil.PlayerCharacter._controller;
        Transform player = GameUtil.PlayerCharacter.transform;
        // One command: push right for 0.3 s through virtual input.
        var block = new BaseController.CommandBlock { commands = new List<BaseController.Command> { new BaseController.Command { duration = 0.3f, inputDirection = Vector2.right } } };

        controller.ExecuteCommands(block);
        // 0.8 s covers the command's 0.3 s with room to spare. After it the controller must have
        // left both command mode and virtual input.
        EngineHost.Run(0.8f);
        Assert.False(controller.commandsExecuting);
        Assert.False(controller.useVirtualInput);

        float x = player.position.x;
        // Her own input works again: holding left moves her more than 0.2 left of where the
        // command left her.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, -1f);
        EngineHost.Run(0.5f);
        Assert.IsType<PlayerMoveBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.x < x - 0.2f);
    }

    [Fact]
    public void PlayerInteractsAndTheResponseRunsToItsEnd()
    {
        BehaviourManager manager = StartOnGround();
        // The object stays inactive while its parts are added and set. Unity holds back Awake and
        // OnEnable on inactive objects, so these run only once _animations is filled in.
        var loom = new GameObject("Loom") { layer = (int)LayerType.INTERACTABLE };
        loom.SetActive(false);
        // At (0.5, 2), the trigger's default 1 by 1 box spans x 0 to 1 and y 1.5 to 2.5, reaching
        // the player standing near x 0.
        loom.transform.position = new Vector3(0.5f, 2f, 0f);
        loom.AddComponent<BoxCollider2D>().isTrigger = true;
        var response = loom.AddComponent<PlayAnimationsInteractionResponse>();
        response._animations = new List<string> { "Interact" };
        var interaction = loom.AddComponent<InputInteraction>();
        loom.SetActive(true);
        int ended = 0;
        // Counts InteractionEnded calls; the interaction must end exactly once.
        response.InteractionEnded += () => ended++;
        // Gives time for her overlap with the trigger to register; the response must not start on
        // its own meanwhile.
        EngineHost.Run(0.3f);
        Assert.False(response.running);

        // Within two steps the press must start the interact behaviour, run the response with its
        // Interact clip, and make this her current interaction.
        Press(InputType.INTERACT);
        EngineHost.Step(2);
        Assert.IsType<PlayerInteractBehaviour>(manager._lastBehaviour);
        Assert.True(response.running);
        Assert.Same(interaction, GameUtil.PlayerCharacter._currentInteraction);
        Assert.Equal("Interact", GameUtil.PlayerCharacter._animator.CurrentClip.name);

        // 0.6 s lets the Interact clip finish. The response then ends once, and the interaction,
        // her reference to it and her behaviour all reset.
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
        // The bubble is made through CreatePrefab and handed to the conversation manager as its
        // template; the test later finds the shown bubble by type.
        var bubble = EngineHost.CreatePrefab("Bubble").AddComponent<ConversationBubble>();
        bubble._text = bubble.gameObject.AddComponent<TextMeshPro>();
        bubble._bubbleContainer = bubble._anchoredToTalker = bubble.transform;
        bubble._activation = new GameObject("Open");
        bubble._deactivation = new GameObject("Close");
        var closing = bubble._deactivation.AddComponent<SequenceDelay>(); // its close animation
        // The close lasts 0.5 s of game time, which is why a bubble can still be found right after
        // the fourth press.
        closing._sequenceDelay = 0.5f;
        closing._timeMode = TimeMode.GAME_TIME;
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
        // The manual conversation's text holds three lines separated by newlines; the asserts
        // expect one bubble text per line, in order.
        talk._manualConversation = ScriptableObject.CreateInstance<Conversation>();
        talk._manualConversation.locText = "Hello there\nA fine day\nFarewell";
        spirit.AddComponent<InputInteraction>();
        spirit.SetActive(true);
        EngineHost.Run(0.3f);

        var shown = new List<string>();
        var open = new List<bool>();
        // Four presses for three lines. Each press is held two steps and released, and a bubble is
        // looked for at once. One second later the shown text is read, or null once talk has
        // stopped running.
        for (int i = 0; i < 4; i++)
        {
            Press(InputType.INTERACT);
            EngineHost.Step(2);
            Press(InputType.INTERACT, false);
            open.Add(Object.FindObjectOfType<ConversationBubble>() != null);
            EngineHost.Run(1f);
            shown.Add(talk.running ? Object.FindObjectOfType<ConversationBubble>()._text.text : null);
        }

        // The fourth press ends the conversation, so nothing is read after it.
        Assert.Equal(new[] { "Hello there", "A fine day", "Farewell", null }, shown);
        Assert.Equal(new[] { true, true, true, true }, open); // the last bubble plays its close animation before it goes
        // After the last second the closing bubble is gone and she has no current interaction.
        Assert.Null(Object.FindObjectOfType<ConversationBubble>());
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
    }

    // A lever whose interaction plays its sequence, a step of which toggles its lamp; the interaction ends with the sequence.
    [Fact]
    public void LeverPlaysItsSequenceWhichTogglesItsLampThenEndsTheInteraction()
    {
        StartOnGround();
        var lever = new GameObject("Lever") { layer = (int)LayerType.INTERACTABLE };
        lever.SetActive(false);
        lever.transform.position = new Vector3(0.5f, 2f, 0f);
        lever.AddComponent<BoxCollider2D>().isTrigger = true;
        var response = lever.AddComponent<PlaySequenceInteractionResponse>();
        // The sequence is a child of the lever and gets one phase holding the toggle step.
        response._sequence = new GameObject("Sequence").AddComponent<PlaySequence>();
        response._sequence.transform.SetParent(lever.transform);
        var step = new GameObject("Toggle");
        // The step object starts inactive. The lamp also starts inactive, so finding it active
        // afterwards shows the toggle ran.
        step.SetActive(false);
        step.transform.SetParent(response._sequence.transform);
        var lamp = new GameObject("Lamp");
        lamp.SetActive(false);
        var toggle = step.AddComponent<SequenceToggleOnEnable>();
        toggle._gameObjects = new[] { lamp };
        response._sequence._phases.Add(new PlaySequence.SequencePhase { _sequenceObjects = { toggle } });
        lever.AddComponent<InputInteraction>();
        lever.SetActive(true);
        EngineHost.Run(0.3f);

        Press(InputType.INTERACT);
        EngineHost.Step(2);
        Press(InputType.INTERACT, false);
        // Half a second is enough for the one-phase sequence to end, and the interaction ends with
        // it.
        EngineHost.Run(0.5f);

        Assert.True(lamp.activeSelf);
        Assert.False(response.running);
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
    }

    [Fact]
    public void WalkingUpToAnInteractableShowsItsOutline()
    {
        StartOnGround();
        var barrel = new GameObject("Barrel") { layer = (int)LayerType.INTERACTABLE };
        barrel.SetActive(false);
        // At x 2 the barrel is out of reach of the player near x 0, so the display starts hidden.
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

        // Walking right for 0.3 s brings the barrel within reach, and two steps later the display
        // must be on.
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
        // A 1 s everlight cooldown gates the dash.
        player().GetComponent<EverlightCooldown>()._cooldown = 1f;

        // First dash at time 0. The second press comes about 0.5 s plus a step later and is
        // watched for 0.2 s, about 0.7 s in all, inside the 1 s, so only one dash may have
        // started.
        Press(InputType.DASH);
        EngineHost.Run(0.5f);
        Press(InputType.DASH, false);
        EngineHost.Step();
        Press(InputType.DASH);
        EngineHost.Run(0.2f);
        Assert.Single(started.FindAll(b => b is PlayerDashBehaviour));
        Press(InputType.DASH, false);
        // Another 0.5 s puts the next fresh press at about 1.2 s after the first, past the
        // cooldown, so a second dash starts.
        EngineHost.Run(0.5f);
        Press(InputType.DASH);
        EngineHost.Step(2);
        Assert.Equal(2, started.FindAll(b => b is PlayerDashBehaviour).Count);

        // Lifted to y 7, five above the resting height of 2. After 0.3 s she is still in the air,
        // and JUMP must not start a jump there.
        player().position = new Vector3(0f, 7f, 0f);
        EngineHost.Run(0.3f);
        Press(InputType.JUMP);
        EngineHost.Step(3);
        // The check compares exact types, so a subtype of PlayerJumpBehaviour started here would
        // not fail it.
        Assert.DoesNotContain(started, b => b.GetType() == typeof(PlayerJumpBehaviour));

        // A static local function, callable above its declaration, so each use reads the current
        // player transform.
        static Transform player() => GameUtil.PlayerCharacter.transform;
    }

    [Fact]
    public void PlayerFallsLandsOnTheFloorAndJumpsAgainOnceLanded()
    {
        // StartGame is called without StartOnGround's settling steps, and Record runs before any
        // step, so the behaviours of the first fall are captured too.
        NewRun.StartGame();
        BehaviourManager manager = GameUtil.PlayerCharacter._behaviourManager;
        List<BaseBehaviour> started = Record(manager);
        Transform player = GameUtil.PlayerCharacter.transform;
        // Placed 2.7 above the resting height of 2; one second is enough to land and be idle.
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
        // The last three entries must be jump, fall, idle: the jump turns into a fall past its
        // top, and the landing into idle.
        Assert.Equal(new[] { typeof(PlayerJumpBehaviour), typeof(PlayerFallBehaviour), typeof(PlayerIdleBehaviour) }, started.ConvertAll(b => b.GetType()).GetRange(started.Count - 3, 3));

        // A fresh press after landing must start a jump within two steps, so landing restores the
        // ability to jump.
        Press(InputType.JUMP);
        EngineHost.Step(2);
        Assert.IsType<PlayerJumpBehaviour>(manager._lastBehaviour);
    }

    /// <summary>
    /// A behaviour steered by the test. can decides CanExecute, interruptible decides
    /// CanBeInterrupted, and initiated counts InitiateInternal calls, so a test can tell whether a
    /// behaviour ever started.
    /// </summary>
    class Scripted : BaseBehaviour
    {
        public bool can;
        public bool interruptible = true;
        public int initiated;

        /// <summary>
        /// Exposes the base class's _isExecuting flag.
        /// </summary>
        public bool running => _isExecuting;

        protected override void InitiateInternal() => initiated++;

        public override bool CanExecute() => can;

        public override bool CanBeInterrupted() => interruptible;
    }

    [Fact]
    public void ManagerRunsTheHighestPriorityBehaviourAndRespectsUninterruptibleOnes()
    {
        var root = new GameObject("NPC");
        // A bare NPC root with a BaseController, kept inactive until all behaviours are added and
        // given priorities.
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
        // Priorities: idle 0, walk and talk 2 (talk with sub-priority 1), hug 5. Only idle can run
        // at first, so it must be chosen.
        Scripted idle = Add(0, 0), walk = Add(2, 0), talk = Add(2, 1), hug = Add(5, 0);
        idle.can = true;
        root.SetActive(true);
        EngineHost.Step();
        Assert.Same(idle, manager._lastBehaviour);

        // Walk and talk become able together. Of the two at priority 2 the higher sub-priority
        // wins, so talk runs, idle stops, and walk is never initiated.
        talk.can = walk.can = true;
        EngineHost.Step();
        Assert.Same(talk, manager._lastBehaviour);
        Assert.False(idle.running);
        EngineHost.Step(3);
        Assert.Equal(0, walk.initiated);

        // With talk uninterruptible, the higher-priority hug waits: three steps later talk still
        // runs and hug was never initiated.
        talk.interruptible = false;
        hug.can = true;
        EngineHost.Step(3);
        Assert.Same(talk, manager._lastBehaviour);
        Assert.Equal(0, hug.initiated);

        // Once talk allows interruption, one step is enough for hug to take over and talk to stop.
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
        // The response gives a behaviour flag to the character set here, and the test reads TRADE
        // on her manager.
        var response = statue.AddComponent<FlagBehaviourInteractionResponse>();
        response._characterToGiveBehaviourTo = player;
        // A plain Interaction, started directly below rather than through input.
        var interaction = statue.AddComponent<Interaction>();
        statue.SetActive(true);

        interaction.StartInteraction(player);
        Assert.True(manager.HasBehaviourFlags(BehaviourFlag.TRADE));
        // While the response is locked, a cancel press leaves it running. Unlocking then ends it
        // at once, without a further step, and clears TRADE.
        response.Lock();
        Press(InputType.ACTION_CANCEL);
        EngineHost.Step(2);
        Assert.True(response.running);
        response.Unlock();
        Assert.False(response.running);
        Assert.False(manager.HasBehaviourFlags(BehaviourFlag.TRADE));

        // In the second round _cancelable is off. Cancel is released and pressed anew so it reads
        // as a fresh press, and the response must keep running.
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
        // Kept inactive until the effector and the navigation child are in place.
        platform.SetActive(false);
        platform.transform.position = position;
        var box = platform.AddComponent<BoxCollider2D>();
        // 4 wide and 0.2 tall, so the top face lies 0.1 above the given position.
        box.size = new Vector2(4f, 0.2f);
        // usedByEffector hands the collider to the PlatformEffector2D, whose default one-way
        // setting lets bodies pass up from below.
        box.usedByEffector = true;
        platform.AddComponent<PlatformEffector2D>();
        var navigation = new GameObject("Navigation") { layer = (int)LayerType.NAVIGATION };
        navigation.transform.SetParent(platform.transform, false);
        // The edge runs from x -2 to 2 at local y 0.1, along the box's top face; SetParent with
        // false keeps the child at local zero.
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

        // Up held with JUMP: she passes up through the platform, whose top is at 4.8 + 0.1 = 4.9.
        // The top sits 3.7 above her feet at 1.2, so her position is 0.8 above her feet, and
        // standing on it gives 4.9 + 0.8 = 5.7.
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        Press(InputType.JUMP);
        EngineHost.Run(1.5f);
        Assert.Contains(started, b => b is PlayerGrabLedgeBehaviour);
        Assert.Equal(5.7f, player.position.y, 1);

        // Up and JUMP are released, then JUMP is pressed anew. The plain jump must rise past 6.5
        // and land back at 5.7, since the platform holds from above.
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

    // FLY held with a direction: she flies; down alone: she crouches; ACTION_ACCEPT_ALTERNATIVE held 1.5 s in a meditation
    // zone: she meditates, levitating, until she lets go.
    [Fact]
    public void PlayerFliesCrouchesAndMeditatesInAMeditationZone()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        // FLY held with up for 0.5 s: the fly behaviour with its Fly clip, and more than 1.5 above
        // the resting height.
        Press(InputType.FLY);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        EngineHost.Run(0.5f);
        Assert.IsType<PlayerFlyBehaviour>(manager._lastBehaviour);
        Assert.Equal("Fly", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        Assert.True(player.position.y > 3.5f);

        // With FLY let go and down held for 1.5 s, she must end in a crouch with the Crouch clip.
        Press(InputType.FLY, false);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, -1f);
        EngineHost.Run(1.5f);
        Assert.IsType<PlayerCrouchBehaviour>(manager._lastBehaviour);
        Assert.Equal("Crouch", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);

        // The zone is recognised by its tag, on the layer that collides only with the player. Its
        // default 1 by 1 box at (0, 2) covers where she stands.
        var zone = new GameObject("MeditateZone") { layer = (int)LayerType.COLLIDE_PLAYER_ONLY, tag = "MeditateZone" };
        zone.transform.position = new Vector3(0f, 2f, 0f);
        zone.AddComponent<BoxCollider2D>().isTrigger = true;
        EngineHost.Step(2);
        // 2.5 s of holding exceeds the 1.5 s needed; she must be meditating and risen above 2.2.
        Press(InputType.ACTION_ACCEPT_ALTERNATIVE);
        EngineHost.Run(2.5f);
        Assert.IsType<PlayerMeditateBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > 2.2f);
        // Letting go ends it: within a second she is back at 2 and idle.
        Press(InputType.ACTION_ACCEPT_ALTERNATIVE, false);
        EngineHost.Run(1f);
        Assert.Equal(2f, player.position.y, 2);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
    }

    // On a ladder JUMP throws her off it; dropped onto a slope she slides down it; dropped onto a bouncing surface she
    // bounces back up.
    [Fact]
    public void PlayerJumpsOffALadderSlidesDownASlopeAndBouncesOffABouncingSurface()
    {
        BehaviourManager manager = StartOnGround();
        Transform player = GameUtil.PlayerCharacter.transform;
        List<BaseBehaviour> started = Record(manager);
        var ladder = new GameObject("Ladder") { layer = (int)LayerType.LADDER };
        var rungs = ladder.AddComponent<BoxCollider2D>();
        rungs.isTrigger = true;
        // This ladder, 4 tall around y 3, spans y 1 to 5, covering her standing position.
        rungs.size = new Vector2(1f, 4f);
        ladder.transform.position = new Vector3(0f, 3f, 0f);
        var slope = new GameObject("Slope") { layer = (int)LayerType.LEVEL_BOUND };
        slope.AddComponent<BoxCollider2D>().size = new Vector2(6f, 0.5f);
        slope.transform.position = new Vector3(8f, 3f, 0f);
        // The slope is 6 long, turned 40 degrees clockwise about (8, 3). Its ends lie near (5.70,
        // 4.93) and (10.30, 1.07), so it falls to the right.
        slope.transform.rotation = Quaternion.Euler(0f, 0f, -40f);
        var bouncer = new GameObject("Bouncer") { layer = (int)LayerType.LEVEL_BOUND };
        bouncer.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.5f);
        bouncer.AddComponent<BouncingSurface>();
        // The bouncer's box, 0.5 tall at y 1.45, spans y 1.2 to 1.7.
        bouncer.transform.position = new Vector3(-8f, 1.45f, 0f);

        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 1f);
        EngineHost.Run(0.3f);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);
        Assert.IsType<PlayerLadderBehaviour>(manager._lastBehaviour);
        float y = player.position.y;
        // JUMP on the ladder must start a ladder jump and lift her more than 1.5 within 0.3 s.
        Press(InputType.JUMP);
        EngineHost.Run(0.3f);
        Assert.IsType<PlayerLadderJumpBehaviour>(manager._lastBehaviour);
        Assert.True(player.position.y > y + 1.5f);
        Press(InputType.JUMP, false);

        // Dropped at (7, 6), above the upper part of the slope, she must slide down it past x 10,
        // near its lower end.
        player.position = new Vector3(7f, 6f, 0f);
        EngineHost.Run(1f);
        Assert.Contains(started, b => b is PlayerSlideBehaviour);
        Assert.True(player.position.x > 10f);

        // Dropped at (-8, 7) over the bouncer, within 0.65 s she must have bounced and be back
        // above y 3.
        player.position = new Vector3(-8f, 7f, 0f);
        EngineHost.Run(0.65f);
        Assert.Contains(started, b => b is PlayerBounceBehaviour);
        Assert.True(player.position.y > 3f);
    }

    // Crouching beside the cat offers its hug; INTERACT: Stella hugs it, the cat answers with its clip, and the hug ends.
    [Fact]
    public void PlayerCrouchingBesideTheCatHugsItAndTheHugEndsOnItsOwn()
    {
        StartOnGround();
        Character cat = GameUtil.CatCharacter;
        var played = new List<string>();
        // Both animators report completed clips tagged with who played them, so the order across
        // the two characters can be checked.
        GameUtil.PlayerCharacter._animator.AnimationCompleted += (animator, clip) => played.Add("Stella " + clip.name);
        cat._animator.AnimationCompleted += (animator, clip) => played.Add("Cat " + clip.name);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, -1f);
        EngineHost.Run(0.5f);
        Press(InputType.INTERACT);
        EngineHost.Step(2);
        Assert.Equal("Hug_Cat", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        // The cat's manager carries the HUG flag while the hug runs.
        Assert.True(cat._behaviourManager.HasBehaviourFlags(BehaviourFlag.HUG));

        EngineHost.Run(1f);
        // Filtering on Hug keeps only the hug clips: hers must finish first, then the cat's
        // transition. Afterwards the flag is off and she has no current interaction.
        Assert.Equal(new[] { "Stella Hug_Cat", "Cat Transition_Stella_and_Cat_Hug" }, played.FindAll(p => p.Contains("Hug")));
        Assert.False(cat._behaviourManager.HasBehaviourFlags(BehaviourFlag.HUG));
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
    }

    // OPEN_INVENTORY pressed and released opens her inventory window, ACTION_CANCEL closes it; OPEN_REQUEST_LOG opens her quest
    // log, ACTION_CANCEL closes it.
    [Fact]
    public void PlayerOpensAndClosesHerInventoryAndHerQuestLog()
    {
        BehaviourManager manager = StartOnGround();
        Character player = GameUtil.PlayerCharacter;
        // Passing true also finds the quest log beneath inactive objects.
        var questLog = player.GetComponentInChildren<QuestLog>(true);
        // Both screens go through the same steps: press and release to open, check visible and
        // active in the hierarchy, cancel, then check hidden with the player idle again.
        foreach ((InputType open, UIPiece screen) in new (InputType, UIPiece)[] { (InputType.OPEN_INVENTORY, player._inventoryDisplay), (InputType.OPEN_REQUEST_LOG, questLog) })
        {
            Press(open);
            EngineHost.Step(2);
            Press(open, false);
            EngineHost.Run(0.3f);
            Assert.True(screen.visible && screen.gameObject.activeInHierarchy);
            Press(InputType.ACTION_CANCEL);
            EngineHost.Step(2);
            Press(InputType.ACTION_CANCEL, false);
            EngineHost.Run(0.3f);
            Assert.False(screen.visible);
            Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
        }
    }

    // Her inventory holding a shell, a letter and a stone: a tap of right selects the letter and shows its read prompt; ACTION_ACCEPT
    // reads it (its title and text, marked opened), ACTION_CANCEL goes back to the list, and again closes the window.
    [Fact]
    public void PlayerReadsALetterFromHerInventoryGoesBackToTheListAndClosesIt()
    {
        BehaviourManager manager = StartOnGround();
        var inventory = (PlayerInventoryUI)GameUtil.PlayerCharacter._inventoryDisplay;
        var letter = ScriptableObject.CreateInstance<DocumentData>();
        letter.displayName = "Letter";
        letter._locDocumentText = "Dear Stella";
        // The letter is second of three items, and the test expects one tap right after opening to
        // select it.
        GameUtil.MainInventory.AddItem(ActivityTests.Item("Shell"), 1);
        GameUtil.MainInventory.AddItem(letter, 1);
        GameUtil.MainInventory.AddItem(ActivityTests.Item("Stone"), 1);
        // Each input is tapped for 0.1 s and released; HORIZONTAL is set as a button on its action
        // id, the tap right. Before each tap the window must be hidden only for the opening input.
        // After each, the document view must be up only after ACTION_ACCEPT.
        foreach (InputType input in new[] { InputType.OPEN_INVENTORY, InputType.HORIZONTAL, InputType.ACTION_ACCEPT, InputType.ACTION_CANCEL, InputType.ACTION_CANCEL })
        {
            Assert.Equal(input != InputType.OPEN_INVENTORY, inventory.visible);
            Press(input);
            EngineHost.Run(0.1f);
            Press(input, false);
            EngineHost.Run(0.3f);
            Assert.Equal(input == InputType.ACTION_ACCEPT, inventory._components.documentUI.visible);
        }
        // Afterwards the letter is still the selected object, its view showed its name and text,
        // it is marked opened, and the second cancel closed the window.
        Assert.Same(letter, inventory.selectedObject.Item);
        PlayerOpenDocumentUI.Components document = inventory._components.documentUI._components;
        Assert.Equal(("Letter", "Dear Stella"), (document.windowTitle.text, document.documentDescription.text));
        Assert.True(GameUtil.DocumentManager.HasBeenOpened(letter));
        Assert.False(inventory.visible);
        Assert.IsType<PlayerIdleBehaviour>(manager._lastBehaviour);
    }

    // A garden plot, with its music region, where Stella (on a gamepad) plants a seed; holding OPEN_INVENTORY 1.5 s beside it
    // starts the music minigame, whose notes show their controller's glyph, and the notes she plays as they cross its target make the
    // plant grow faster; ACTION_CANCEL ends the music with its out clip, and she walks again.
    [Fact]
    public void HoldingTheMusicInputBesideAGrowingPlantStartsTheMinigameAndNotesPlayedGrowItFaster()
    {
        BehaviourManager manager = StartOnGround();
        // A joystick is connected so each note has a controller whose glyph it can show.
        ReInput.Host.ConnectJoystick("Gamepad");
        var planting = ScriptableObject.CreateInstance<PlantingMinigameData>();
        planting.growsInto = ActivityTests.Item("Carrot");
        planting.growTime = 100f;
        planting.progressSprites = new List<Sprite> { null, null };
        PlantingMinigameGrower grower = ActivityTests.GardenPlot();
        var region = new GameObject("MusicRegion") { layer = (int)LayerType.COLLIDE_CHARACTERS_ONLY, tag = "GrowPlantMusic" };
        region.transform.SetParent(grower.transform, false);
        region.AddComponent<BoxCollider2D>().isTrigger = true;
        new GameObject("MinigamePosition").transform.SetParent(region.transform, false);
        grower.gameObject.SetActive(true);
        GameUtil.MainInventory.AddItem(ActivityTests.Item("CarrotSeed", 1, planting), 1);
        // Interact, accept and commit trade plant the seed, each pressed for two steps and
        // followed by 0.3 s.
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_ACCEPT, InputType.UI_COMMIT_TRADE })
        {
            Press(input);
            EngineHost.Step(2);
            Press(input, false);
            EngineHost.Run(0.3f);
        }
        // Advances time one step at a time for the given seconds and returns how far the seed's
        // progress moved. Each step it looks for a note not yet played within 0.1 of the target's
        // x, and holds only that note's key while releasing the others. With no minigame open,
        // every key stays released.
        float Grow(float seconds)
        {
            float progress = grower.growingSeed.progress;
            MusicMinigame game = Object.FindObjectOfType<MusicMinigame>();
            for (float end = Time.time + seconds; Time.time < end; EngineHost.Step())
            {
                MusicPrompt note = game == null ? null : System.Array.Find(Object.FindObjectsOfType<MusicPrompt>(),
                    n => !n._wasInputted && Mathf.Abs(n.transform.position.x - game._target.transform.position.x) < 0.1f);
                foreach (InputType key in new[] { InputType.MUSIC_NOTE_TOP, InputType.MUSIC_NOTE_MID, InputType.MUSIC_NOTE_BOT })
                {
                    Press(key, note != null && note.input == key);
                }
            }
            return grower.growingSeed.progress - progress;
        }
        // Baseline growth over one second with no music; it must be positive for the later ratio
        // to mean anything.
        float normal = Grow(1f);
        Assert.True(normal > 0f);

        // OPEN_INVENTORY is held 1.7 s, over the 1.5 s needed. Held this long it starts the music,
        // and the inventory must not be left open.
        Press(InputType.OPEN_INVENTORY);
        EngineHost.Run(1.7f);
        Press(InputType.OPEN_INVENTORY, false);
        Assert.IsType<PlayerMusicBehaviour>(manager._lastBehaviour);
        Assert.True(Object.FindObjectOfType<MusicMinigame>() != null);
        float faster = 0f;
        // Runs up to ten one-second rounds and stops as soon as one grows more than three times
        // the baseline; with a baseline of 0.01, a round above 0.03 is needed.
        for (int second = 0; second < 10 && faster <= 3f * normal; second++)
        {
            faster = Grow(1f); // faster from the first note played
        }
        Assert.True(faster > 3f * normal);
        Assert.False(GameUtil.PlayerCharacter._inventoryDisplay.visible);
        // Every note on screen must have a controller for its glyph.
        Assert.All(Object.FindObjectsOfType<MusicPrompt>(), note => Assert.NotNull(note.CurrentlyUsedController));

        // Cancel must switch to the MusicEnd clip. After 0.5 s more she moves again, more than 0.5
        // to the right in 0.3 s.
        Press(InputType.ACTION_CANCEL);
        EngineHost.Step(2);
        Press(InputType.ACTION_CANCEL, false);
        Assert.Equal("MusicEnd", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        EngineHost.Run(0.5f);
        float x = GameUtil.PlayerCharacter.transform.position.x;
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.3f);
        Assert.IsType<PlayerMoveBehaviour>(manager._lastBehaviour);
        Assert.True(GameUtil.PlayerCharacter.transform.position.x > x + 0.5f);
    }

    // In a pool she swims at its surface; down + JUMP dives, and after the dive she resurfaces and swims on.
    [Fact]
    public void PlayerSwimmingDivesOnDownAndJumpAndResurfaces()
    {
        BehaviourManager manager = StartOnGround();
        var water = new GameObject("Pool") { layer = (int)LayerType.WATER };
        // The pool, 6 by 1 at y 1.7, spans y 1.2 to 2.2, so it covers her standing position at y 2
        // and she starts swimming within 0.5 s.
        water.transform.position = new Vector3(0f, 1.7f, 0f);
        var pool = water.AddComponent<BoxCollider2D>();
        pool.isTrigger = true;
        pool.size = new Vector2(6f, 1f);
        EngineHost.Run(0.5f);
        Assert.IsType<PlayerSwimBehaviour>(manager._lastBehaviour);

        // Down with JUMP for two steps must start the dive with its Dive clip.
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, -1f);
        Press(InputType.JUMP);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, (int)InputType.VERTICAL, 0f);
        Press(InputType.JUMP, false);
        Assert.IsType<PlayerDiveBehaviour>(manager._lastBehaviour);
        Assert.Equal("Dive", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        // 1.3 s later the Resurface clip plays, and 0.5 s after that she is swimming again.
        EngineHost.Run(1.3f);
        Assert.Equal("Resurface", GameUtil.PlayerCharacter._animator.CurrentClip.name);
        EngineHost.Run(0.5f);
        Assert.IsType<PlayerSwimBehaviour>(manager._lastBehaviour);
    }

    // A spirit (its body on the NPC layer) standing in her way: she runs through it.
    [Fact]
    public void PlayerRunsThroughASpiritStandingInHerWay()
    {
        StartOnGround();
        var spirit = new GameObject("Spirit") { layer = (int)LayerType.NPC };
        spirit.transform.position = new Vector3(1.5f, 2f, 0f);
        // A dynamic body with a 0.6 by 1.6 capsule, at x 1.5 in her path.
        spirit.AddComponent<Rigidbody2D>();
        spirit.AddComponent<CapsuleCollider2D>().size = new Vector2(0.6f, 1.6f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        // After a second running right she must be past x 3 while the spirit stays at 1.5, so
        // neither body pushed the other.
        EngineHost.Run(1f);
        Assert.True(GameUtil.PlayerCharacter.transform.position.x > 3f);
        Assert.Equal(1.5f, spirit.transform.position.x, 2);
    }

    // A loom as its station holds it (its clips here Stella's "Interact"): its thread basket filled through her trade window, then
    // its intro clip, after which the thread follows her hand, the attach point of her sprite that the loom looks up by name.
    [Fact]
    public void LoomStartedWithAThreadAttachesItsThreadToStellasHand()
    {
        StartOnGround();
        var data = ScriptableObject.CreateInstance<LoomMinigameData>();
        // Minigame data for the thread: one unit required, a 0.5 wide zone, a constant needle
        // speed and a single yield breakpoint at accuracy 0.5.
        data.quantityRequired = 1;
        data.zoneWidth = 0.5f;
        data.needleSpeedOverDistance = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        data.yields = new List<LoomMinigameData.YieldBreakpoint> { new LoomMinigameData.YieldBreakpoint { accuracy = 0.5f } };
        var thread = ScriptableObject.CreateInstance<ItemData>();
        // The data is attached to the thread item as its additional data.
        thread.AdditionalData = new ScriptableObject[] { data };
        var go = new GameObject("Loom") { layer = (int)LayerType.INTERACTABLE };
        go.SetActive(false);
        go.transform.position = new Vector3(0.5f, 2f, 0f);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var loom = go.AddComponent<LoomMinigame>();
        go.AddComponent<InputInteraction>();
        // Makes a child of the loom carrying a new component of the given type.
        T Part<T>(string name) where T : Component
        {
            var part = new GameObject(name);
            part.transform.SetParent(go.transform, false);
            return part.AddComponent<T>();
        }
        // Both clip names are Interact, a clip the player has. attachPointName Hand is the key the
        // final assert looks up in her _attachPoints.
        loom._parameters = new LoomMinigame.Parameters { cutInput = Characters.Press(InputType.ACTION_ACCEPT), pushInput = Characters.Press(InputType.INTERACT), cancelInput = Characters.Press(InputType.ACTION_CANCEL),
            cyclesPerThread = 1, loomIntroAnimationName = "Interact", loomDynamicAnimationName = "Interact", attachPointName = "Hand" };
        var vfx = Part<FX_LoomVFXController>("VFX");
        vfx._gameplayMovingLine = vfx.gameObject.AddComponent<FX_LightFlare>();
        vfx._trackBlock = vfx.transform;
        vfx._trackblockOffsetCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
        vfx._threadGfxStack = vfx.cutMeasureSprites = new List<SpriteRenderer>();
        // The thread basket is the loom's own Inventory, and the DirectTradeHandler is its trade
        // handler.
        loom._components = new LoomMinigame.Components { threadBasket = go.AddComponent<Inventory>(), zoneIndicator = go.transform, zoneIndicatorLeft = Part<SpriteRenderer>("Left"),
            zoneIndicatorRight = Part<SpriteRenderer>("Right"), scaleWithLeftZoneIndicator = new List<SpriteRenderer>(), scaleWithRightZoneIndiciator = new List<SpriteRenderer>(),
            needleTrack = Part<SpriteRenderer>("Track"), needle = new GameObject("Needle").transform, tradeHandler = go.AddComponent<DirectTradeHandler>(),
            threadAttacher = Part<LineRenderer>("Thread").gameObject.AddComponent<LineRendererTransformAttachment>(), _loomVFX = vfx };
        loom._toggles = new LoomMinigame.Toggles { enabledWhileWithinZone = new List<GameObject>(), enabledWhileInUse = new List<GameObject>(), enabledWhileInMostAccurateYield = new List<GameObject>() };
        go.SetActive(true);
        GameUtil.MainInventory.AddItem(thread, 1);
        // Interact, accept and commit trade open the trade window, move the thread and commit it.
        // The 0.5 s after each press gives the intro clip time to finish by the end.
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_ACCEPT, InputType.UI_COMMIT_TRADE })
        {
            Press(input);
            EngineHost.Step(2);
            Press(input, false);
            EngineHost.Run(0.5f);
        }

        // The line's follow target must be the very Transform registered under Hand.
        Assert.Same(GameUtil.PlayerCharacter._attachPoints["Hand"], loom._components.threadAttacher.followTransform);
    }
}
