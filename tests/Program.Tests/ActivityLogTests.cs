/*
 * Drives the game's activity log through the game's own sources of messages and checks the message
 * components that appear under it. Each test begins from a new run with the game started and one
 * engine step taken. EngineHost.Step and Run then advance frames and game time, and ReInput.Host
 * stands in for the player's stick. The sources are a pickup on the floor, the quest manager, the
 * currency manager, a meteor's glim orbs and the pinned building quest manager. Messages are read
 * as components under the log, and only those not yet expired count as shown.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

// The activity log of the start's managers (CylevoActivityLog) and the pinned building quests, as the game joins them.
public class ActivityLogTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own new run.
    /// </summary>
    public ActivityLogTests()
    {
        NewRun.Start();
        NewRun.StartGame();
        EngineHost.Step();
    }

    static ItemData Item(string name)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.name = name;
        // The display name matches the asset name, so a message's name text can be compared with
        // the plain string, as with "Shell" below.
        item.displayName = new LocalizedString(name);
        return item;
    }

    static T[] Shown<T>() where T : ActivityLogMessage
    {
        // Expired messages may still sit under the log, so they are filtered out here.
        return GameUtil.ActivityLog.GetComponentsInChildren<T>().Where(m => !m.expired).ToArray();
    }

    // Stella holding three kinds of items: a pickup of two Shells (its body resting on the ground, its trigger collecting)
    // dropped on the first level's floor lies there; she walks into it and holds a fourth kind.
    [Fact]
    public void ItemDroppedOnTheFloorLiesThereAndStellaWalkingIntoItHoldsAFourthKindWhoseMessageNamesIt()
    {
        foreach (string kind in new[] { "Rope", "Plank", "Seed" })
        {
            GameUtil.MainInventory.AddItem(Item(kind), 1);
        }
        ItemData shell = Item("Shell");
        var pickupObject = new GameObject("Pickup", typeof(Rigidbody2D));
        // The pickup stays inactive until all its fields are filled, so its scripts wake with them
        // already set.
        pickupObject.SetActive(false);
        pickupObject.transform.position = new Vector3(2f, 4f, 0f);
        var graphics = new GameObject("Graphics").transform;
        graphics.SetParent(pickupObject.transform);
        var pickup = pickupObject.AddComponent<ItemPickup>();
        pickup._item = shell;
        pickup._quantity = 2;
        pickup._sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
        pickup._sprite.transform.SetParent(graphics);
        pickup._spriteBackground = new GameObject("Background").AddComponent<SpriteRenderer>();
        pickup.defaultSlurpCurve = ScriptableObject.CreateInstance<CurveData>();
        pickup.defaultSlurpCurve.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        pickup._groundCollider = pickupObject.AddComponent<CapsuleCollider2D>();
        pickup._groundCollider.size = new Vector2(0.5f, 0.5f);
        pickup._pickupTrigger = pickupObject.AddComponent<CircleCollider2D>();
        pickup._pickupTrigger.isTrigger = true;
        pickupObject.SetActive(true);

        EngineHost.Run(1f);
        // 1.45 is the floor's top at 1.2 plus half of the 0.5-high ground capsule. The last
        // argument rounds both values to one decimal.
        Assert.Equal(1.45f, pickupObject.transform.position.y, 1); // on the floor, whose top is at 1.2
        // Full right on player 0's horizontal axis for half a second walks Stella into the pickup.
        // The axis is then released, and a second is allowed for the collection to finish.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Run(1f);

        // Two is the pickup's quantity; the three kinds added before make Shell the fourth kind
        // held.
        Assert.Equal(2, GameUtil.MainInventory.GetItemCount(shell));
        ItemCollectActivityMessage message = Shown<ItemCollectActivityMessage>().Single(m => m.currentlyDisplaying == shell);
        Assert.Equal(("Shell", "+2"), (message._itemNameText.text, message._countText.text));
        // A destroyed UnityEngine.Object compares equal to null, so this checks that the pickup
        // was destroyed once collected.
        Assert.True(pickupObject == null);
    }

    [Fact]
    public void AQuestStartingAndCompletingShowsBothStatusesInTheLog()
    {
        var graph = ScriptableObject.CreateInstance<QuestGraph>();
        BaseQuest quest = graph.AddNode<BaseQuest>();
        quest.id = 12;
        quest._descriptionLOC = new LocalizedString("Find the lost cat");

        // A plain quest has nothing left to do once active, so the QuestManager completes it at once.
        GameUtil.QuestManager.ForceChangeQuestStatus(quest, false, true, QuestStatus.ACTIVE, false);

        QuestStatusActivityMessage[] messages = Shown<QuestStatusActivityMessage>();
        // The sequence is compared in order, so the start must be logged before the completion.
        Assert.Equal(new[] { QuestStatusMessage.MessageType.STARTED, QuestStatusMessage.MessageType.COMPLETED }, messages.Select(m => m.messageType));
        Assert.All(messages, m => Assert.Same(quest, m.quest));
    }

    [Fact]
    public void MessagesExpireAfterTheirDurationAndTheOldestGoBeyondTheMaximumShown()
    {
        CylevoActivityLog log = GameUtil.ActivityLog;
        // With at most two messages shown, the third send pushes out the oldest.
        log._maxDisplayedMessages = 2;
        ItemData shell = Item("Shell"), rope = Item("Rope"), plank = Item("Plank");

        log.SendItemCollectMessage(shell);
        log.SendItemCollectMessage(rope);
        log.SendItemCollectMessage(plank);
        // Shell, sent first, is gone; rope and plank remain, in the order they were sent.
        Assert.Equal(new[] { rope, plank }, Shown<ItemCollectActivityMessage>().Select(m => m.currentlyDisplaying));

        // One second before the first messages run out, rope is sent again with 3: its message is
        // reused and the count goes 1 + 3 = 4. After 1.5 s more, plank is half a second past its
        // duration and has expired, while rope's message, its time started again, is the only one
        // left.
        EngineHost.Run(log._itemCollectMessagePrefab._displayDuration - 1f);
        log.SendItemCollectMessage(rope, 3);
        EngineHost.Run(1.5f);
        ItemCollectActivityMessage kept = Assert.Single(Shown<ItemCollectActivityMessage>());
        Assert.Equal(4, kept.currentCount);

        // After a further full display and fade-out, no message object remains under the log,
        // inactive ones included.
        EngineHost.Run(log._itemCollectMessagePrefab._displayDuration + log._itemCollectMessagePrefab._fadeOutDuration);
        Assert.Empty(log.GetComponentsInChildren<ActivityLogMessage>(true));
        log.SendItemCollectMessage(rope);
        // A new send now starts a new message at 1, not on from the old 4.
        Assert.Equal(1, Assert.Single(Shown<ItemCollectActivityMessage>()).currentCount);
    }

    [Fact]
    public void GlimGainsAddUpInOneMessageThatIsReusedOnceItHasGone()
    {
        CurrencyManager glim = GameUtil.CurrencyManager;
        // Only gains add up: 5 + 3 = 8, and the loss of 4 leaves the message at 8.
        glim.currency += 5;
        glim.currency += 3;
        glim.currency -= 4;
        GlimCollectActivityMessage message = Assert.Single(Shown<GlimCollectActivityMessage>());
        Assert.Equal(8, message.currentCount);

        // Once past its display and fade-out, the message object is deactivated rather than
        // destroyed.
        EngineHost.Run(message._displayDuration + message._fadeOutDuration + 0.1f);
        Assert.False(message.gameObject.activeSelf);

        glim.currency += 2;
        // The next gain brings back the same component, with its count started again at 2.
        Assert.Same(message, Assert.Single(Shown<GlimCollectActivityMessage>()));
        Assert.Equal(2, message.currentCount);
    }

    [Fact]
    public void AMeteorStellaRunsIntoSendsHerItsGlimOrbsWhoseGlimTheLogShows()
    {
        // The glim orb prefab: its body, its graphics and light, its flare.
        var orb = EngineHost.CreatePrefab("GlimOrb").AddComponent<GlimCollectParticle>();
        orb.gameObject.AddComponent<Rigidbody2D>();
        orb.gfx = new GameObject("Gfx").transform;
        orb.gfx.SetParent(orb.transform);
        orb.lightsource = orb.gfx.gameObject.AddComponent<SpriteRenderer>();
        orb.flare = orb.gfx.gameObject.AddComponent<SpriteRenderer>();
        orb.flareOpacityOverTime = orb.flareOpacityOverTimeBeforeSeek = AnimationCurve.Constant(0f, 1f, 1f);
        // A meteor of the level's meteor shower falling beside Stella, 40 glim in orbs of 10.
        var shower = new GameObject("MeteorShower");
        shower.SetActive(false);
        var spawner = shower.AddComponent<MeteorSpawner>();
        spawner._cameraAngleChange = shower.AddComponent<ChangeCameraAngle>();
        spawner._meteorsSpawned = new System.Collections.Generic.List<MeteorCollectible>();
        var meteorObject = new GameObject("Meteor");
        meteorObject.SetActive(false);
        meteorObject.AddComponent<BoxCollider2D>().isTrigger = true;
        var meteor = meteorObject.AddComponent<MeteorCollectible>();
        meteor._meteorTrail = meteorObject.AddComponent<TrailRenderer>();
        meteor._coloredSection = meteorObject.AddComponent<SpriteRenderer>();
        meteor._onGroundParticles = new GameObject("GroundParticles").AddComponent<ParticleSystem>();
        meteor._onGroundCenterParticles = new GameObject("CenterParticles").AddComponent<ParticleSystem>();
        meteor._rewardDisappearTime = 30f;
        meteor.StartPoint = new Vector2(2f, 10f);
        meteor.EndPoint = new Vector2(2f, 2f);
        meteor.Speed = 100f;
        meteor.MeteorSpawner = spawner;
        meteor._rewardSpawner = meteorObject.AddComponent<CollectibleRewardSpawner>();
        meteor._rewardSpawner._glimCollect.glimParticles = orb;
        meteor._rewardSpawner._glimCollect.nbGlimsToSpawn = 40;
        meteorObject.SetActive(true);
        // Five steps let the active meteor fall at x 2 from y 10 to y 2 before Stella moves.
        EngineHost.Step(5);

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        GlimCollectParticle[] orbs = { };
        // Stella walks right for at most 60 frames, stopping as soon as any orb exists.
        for (int frame = 0; frame < 60 && orbs.Length == 0; frame++)
        {
            EngineHost.Step();
            orbs = Object.FindObjectsOfType<GlimCollectParticle>();
        }
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        // 40 glim in orbs of 10 gives 4 orbs.
        Assert.Equal(4, orbs.Length);
        // Each orb waits up to a second, then flies to Stella for a second, its light fading as it goes.
        EngineHost.Run(1.05f);
        // Just past the first second, every orb still has some light.
        Assert.All(orbs, o => Assert.True(o.lightsource.color.a > 0f));

        EngineHost.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<GlimCollectParticle>());
        // One second more and all orbs are gone, their glim summed in one message: 4 × 10 = +40.
        Assert.Equal("+40", Assert.Single(Shown<GlimCollectActivityMessage>())._quantityText.text);
    }

    [Fact]
    public void APinnedBuildingQuestIsDroppedWhenItCompletes()
    {
        var kitchen = ScriptableObject.CreateInstance<BoatBuildingData>();
        kitchen._componentNameLOC = new LocalizedString("Kitchen");
        PinnedBuildingQuestManager pins = GameUtil.PinnedBuildingQuestManager;

        // Creating the pin adds one PinnedBuildingQuest node to the manager's own graph and makes
        // it active at once; the pin itself is seen after two steps.
        pins.CreatePinnedBuildingQuest("Kitchen", kitchen);
        BaseQuest quest = pins._questGraph.nodes.OfType<PinnedBuildingQuest>().Single();
        Assert.Equal(QuestStatus.ACTIVE, GameUtil.QuestManager.GetQuestStatus(quest));
        EngineHost.Step(2);
        Assert.True(pins.HasPinnedQuest("Kitchen"));

        // After the quest is forced complete, one step drops the pin, removes the node from the
        // graph and unregisters the quest's id.
        GameUtil.QuestManager.ForceChangeQuestStatus(quest, false, true, QuestStatus.COMPLETE, false);
        EngineHost.Step();

        Assert.False(pins.HasPinnedQuest("Kitchen"));
        Assert.Empty(pins._questGraph.nodes);
        Assert.Null(GameUtil.QuestManager.GetQuestById(quest.id));
    }
}
