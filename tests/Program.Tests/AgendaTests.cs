/*
 * Builds spirits out of bare GameObjects and checks how their agendas pick entries, claim world
 * targets and set flags, and how the AttentionManager serves its seekers. A spirit is an Agenda
 * whose child objects are its entries in priority order. An entry's conditions and side effects
 * are further components on its object, and spots are WorldAgendaTarget objects placed in the
 * world. Objects are kept inactive while they are built, so their scripts wake fully set up. The
 * last two tests build whole walking spirits (body, animations, behaviours, NPCController and
 * pathfinder) and check that they go to a station and work there as game time passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Spirits' agendas: entries picked by their conditions, targets locked in the world, and the player's attention handed out.
public class AgendaTests
{
    /// <summary>
    /// Only the run is started here; each test starts the game itself.
    /// </summary>
    public AgendaTests()
    {
        NewRun.Start();
    }

    // A spirit holding an agenda whose entries (child objects, first has priority) are built before the agenda wakes.
    static Agenda Spirit(SpiritType type, params GameObject[] entries)
    {
        var spirit = new GameObject(type.ToString());
        spirit.SetActive(false);
        var agenda = spirit.AddComponent<Agenda>();
        agenda._spiritType = type;
        foreach (GameObject entry in entries)
        {
            entry.transform.SetParent(spirit.transform);
        }
        spirit.SetActive(true);
        return agenda;
    }

    static T Entry<T>(string name, AgendaTarget target = AgendaTarget.SELF) where T : BaseAgendaEntry
    {
        // All entries search with CLOSEST_SELF and differ only in the kind of target.
        var go = new GameObject(name);
        T entry = go.AddComponent<T>();
        entry._target = new SearchableAgendaTarget { target = target, type = AgendaTargetSearchType.CLOSEST_SELF };
        return entry;
    }

    static WorldAgendaTarget Spot(AgendaTarget target, Vector3 position)
    {
        var go = new GameObject(target.ToString());
        // Position and target are set while the object is inactive, so the spot wakes already
        // holding both.
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<WorldAgendaTarget>().agendaTarget = target;
        go.SetActive(true);
        return go.GetComponent<WorldAgendaTarget>();
    }

    [Fact]
    public void SpiritGoesToItsSpotOnceItsStatusFlagIsSetAndFlagsTheGameWhileThere()
    {
        NewRun.StartGame();
        WorldAgendaTarget welcome = Spot(AgendaTarget.WELCOME, new Vector3(5f, 0f, 0f));
        var wait = Entry<IdleActionAgendaEntry>("Wait at welcome", AgendaTarget.WELCOME);
        var onBoard = wait.gameObject.AddComponent<StatusFlagAgendaCondition>();
        onBoard._statusFlag = StatusFlag.ON_BOARD;
        onBoard._state = FlagState.ENABLED;
        var sitting = wait.gameObject.AddComponent<FlagWhileEntryIsActive>();
        sitting._flag = new SearchableGameFlag { flag = GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR };
        var idle = Entry<DoNothingAgendaEntry>("Idle");
        Agenda agenda = Spirit(SpiritType.DEER, wait.gameObject, idle.gameObject);

        // ON_BOARD is not set yet, so the wait entry's condition fails and the agenda falls to the
        // idle entry.
        EngineHost.Step(2);
        Assert.Same(idle, agenda.activeEntry);

        SpiritsStateManager.GetInstance().AddFlag(SpiritType.DEER, StatusFlag.ON_BOARD);
        EngineHost.Step();
        Assert.Same(wait, agenda.activeEntry);
        // Once the flag is up, the higher entry wins. Its target is the welcome spot, its position
        // is that spot's x and y, and the spot is locked. Being active alone does not raise the
        // game flag.
        Assert.Same(welcome, wait.activeTarget);
        Assert.Equal(new Vector2(5f, 0f), wait.GetTargetPosition());
        Assert.True(GameUtil.AgendaTargetManager.IsLocked(welcome));
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR));

        // Arriving at the target is what raises the flag that FlagWhileEntryIsActive holds.
        wait.HasReachedTargetPosition();
        Assert.True(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR));

        // Clearing ON_BOARD hands the agenda back to idle. The wait entry, as it ends, lowers the
        // game flag and unlocks the spot.
        SpiritsStateManager.GetInstance().RemoveFlag(SpiritType.DEER, StatusFlag.ON_BOARD);
        EngineHost.Step();
        Assert.Same(idle, agenda.activeEntry);
        Assert.False(wait.isActive);
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR));
        Assert.False(GameUtil.AgendaTargetManager.IsLocked(welcome));
    }

    [Fact]
    public void CooldownStartedOnTheActiveEntryHandsTheAgendaToTheNextEntryUntilItsTimeHasPassed()
    {
        NewRun.StartGame();
        var sit = Entry<IdleActionAgendaEntry>("Sit");
        var cooldown = sit.gameObject.AddComponent<CooldownAgendaCondition>();
        cooldown._cooldown = 1f;
        var idle = Entry<DoNothingAgendaEntry>("Idle");
        Agenda agenda = Spirit(SpiritType.OWL, sit.gameObject, idle.gameObject);
        int ended = 0;
        // Counts how often the sit entry ends; starting the cooldown must end it exactly once.
        sit.Ended += _ => ended++;

        EngineHost.Step();
        Assert.Same(sit, agenda.activeEntry);

        // What the sit / cook interaction responses do when the spirit's interaction ends.
        agenda.activeEntry.GetComponent<CooldownAgendaCondition>().UpdateCondition();
        EngineHost.Step();
        Assert.Same(idle, agenda.activeEntry);
        Assert.Equal(1, ended);

        // 0.9 s is short of the 1 s cooldown, so idle still runs; 0.15 s more passes the cooldown
        // and the sit entry returns.
        EngineHost.Run(0.9f);
        Assert.Same(idle, agenda.activeEntry);
        EngineHost.Run(0.15f);
        Assert.Same(sit, agenda.activeEntry);
        Assert.True(sit.isActive);
    }

    [Fact]
    public void TimerEndsTheEntryOnlyAfterTheSpiritHasStayedItsTime()
    {
        NewRun.StartGame();
        var stay = Entry<IdleActionAgendaEntry>("Stay");
        stay.gameObject.AddComponent<TimerAgendaCondition>()._maxTimeToStayInAgendaEntry = 1f;
        var idle = Entry<DoNothingAgendaEntry>("Idle");
        Agenda agenda = Spirit(SpiritType.FROG, stay.gameObject, idle.gameObject);
        var changes = new List<BaseAgendaEntry>();
        // Every change of active entry is recorded, in order.
        agenda.AgendaEntryChanged += changes.Add;
        float started = 0f, ended = 0f;
        // Only the first start time and the first end time are kept.
        stay.Started += _ => started = started == 0f ? Time.time : started;
        stay.Ended += _ => ended = ended == 0f ? Time.time : ended;

        EngineHost.Run(0.9f);
        // At 0.9 s only the change to stay has happened.
        Assert.Equal(new BaseAgendaEntry[] { stay }, changes);

        EngineHost.Run(0.2f);
        Assert.Contains(idle, changes);
        // The entry ended no earlier than its 1 s and at most 0.05 s after.
        Assert.InRange(ended - started, 1f, 1.05f);
    }

    [Fact]
    public void ExclusiveSpotIsHeldByOneAgendaAndPassesToTheNextWhenReleased()
    {
        NewRun.StartGame();
        WorldAgendaTarget chair = Spot(AgendaTarget.INTERACTABLE_CHAIR, Vector3.zero);
        var deerSit = Entry<IdleActionAgendaEntry>("Sit", AgendaTarget.INTERACTABLE_CHAIR);
        Agenda deer = Spirit(SpiritType.DEER, deerSit.gameObject, Entry<DoNothingAgendaEntry>("Idle").gameObject);
        var owlSit = Entry<IdleActionAgendaEntry>("Sit", AgendaTarget.INTERACTABLE_CHAIR);
        var owlIdle = Entry<DoNothingAgendaEntry>("Idle");
        Agenda owl = Spirit(SpiritType.OWL, owlSit.gameObject, owlIdle.gameObject);

        // After one step the deer, built first, holds the chair. The owl's sit entry finds no free
        // chair and reports NO_TARGET, so the owl idles.
        EngineHost.Step();
        Assert.Same(deerSit, deer.activeEntry);
        Assert.Same(chair, deerSit.activeTarget);
        Assert.Same(owlIdle, owl.activeEntry);
        Assert.Equal(AgendaEntryAvailabilityResult.NO_TARGET, owlSit.GetAvailability());

        // Deactivating the deer releases its lock, and on the next step the chair goes to the owl.
        deer.gameObject.SetActive(false);
        EngineHost.Step();
        Assert.Same(owlSit, owl.activeEntry);
        Assert.Same(chair, owlSit.activeTarget);
    }

    [Fact]
    public void AttentionGoesToOneSeekerAtATimeHighestPriorityFirst()
    {
        NewRun.StartGame();
        AttentionManager manager = GameUtil.AttentionManager;
        // The manager that GameUtil gives is the one found in the scene.
        Assert.Same(UnityEngine.Object.FindObjectOfType<AttentionManager>(), manager);
        var served = new List<string>();
        Seeker Make(string name, AttentionManager.Priority priority)
        {
            var seeker = new GameObject(name).AddComponent<Seeker>();
            seeker.priority = (int)priority;
            seeker.served = served;
            return seeker;
        }
        // First is enqueued alone and is served on the next step.
        Seeker first = Make("first", AttentionManager.Priority.LOW);
        manager.Enqueue(first);
        EngineHost.Step();

        Seeker low = Make("low", AttentionManager.Priority.LOW);
        Seeker high = Make("high", AttentionManager.Priority.HIGH);
        Seeker medium = Make("medium", AttentionManager.Priority.MEDIUM);
        // High is enqueued twice, yet it is served only once below.
        manager.Enqueue(low);
        manager.Enqueue(high);
        manager.Enqueue(medium);
        manager.Enqueue(high);
        EngineHost.Step(2);
        // While first holds attention, nobody else is served, whatever their priority.
        Assert.Equal(new[] { "first" }, served);

        // Each finish frees attention for the highest waiting seeker: high, then medium. Medium is
        // destroyed instead of finishing, and that frees attention too, so low is served last.
        first.Finish();
        EngineHost.Step();
        high.Finish();
        EngineHost.Step();
        UnityEngine.Object.Destroy(medium.gameObject);
        EngineHost.Step(2);
        Assert.Equal(new[] { "first", "high", "medium", "low" }, served);
    }

    /// <summary>
    /// A seeker that records its name in the shared list when it is given attention, and that can
    /// be told to finish. All seekers share the Celebration type and differ only in priority.
    /// </summary>
    class Seeker : MonoBehaviour, IAttentionSeeker
    {
        public int priority;
        public List<string> served;

        public ActionDelegate<Action> AttentionFinished { get; set; } = new ActionDelegate<Action>();
        public ActionDelegate<Action> AttentionGiven { get; set; } = new ActionDelegate<Action>();
        public int Priority => priority;
        public AttentionManager.SeekerType Type => AttentionManager.SeekerType.Celebration;

        public void OnAttentionGiven()
        {
            served.Add(name);
        }

        public void Finish()
        {
            // Firing AttentionFinished is what the manager takes as the end of this seeker's turn.
            ActionDelegateOverride.Invoke(AttentionFinished);
        }
    }

    // A spirit as the game's prefabs hold it: its body on the NPC layer, its Character and inventory, its sprite with its
    // animations (idle, run and interact, then the given ones; idle, run and work loop), the behaviours its BehaviourManager chooses between,
    // and its NPCController driven by its agenda, whose entries (first has priority) are built before it wakes.
    static Character Walker(SpiritType type, float x, string[] clips, params GameObject[] entries)
    {
        // The root stays inactive until every part is added, so all its scripts wake together with
        // their fields set.
        var root = new GameObject(type.ToString()) { layer = (int)LayerType.NPC };
        root.SetActive(false);
        root.transform.position = new Vector3(x, 2f, 0f);
        root.AddComponent<Rigidbody2D>();
        var body = root.AddComponent<CapsuleCollider2D>();
        body.size = new Vector2(0.6f, 1.6f);
        var physics = root.AddComponent<PhysicsManager>();
        physics._bodyCollider = body;
        // OnValidate is non-public and would only be called by the editor, so it is run here by
        // reflection, after _bodyCollider is set.
        typeof(PhysicsManager).GetMethod("OnValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(physics, null);
        root.AddComponent<Character>()._characterType = CharacterType.NPC;
        Child(root, "Inventory").AddComponent<Inventory>();
        GameObject sprite = Child(root, "Sprite");
        sprite.AddComponent<tk2dSprite>();
        var library = sprite.AddComponent<tk2dSpriteAnimation>();
        string[] loops = { "Idle", "Run", "Work" };
        // Clip order fixes the clip ids used below: 0 Idle, 1 Run, 2 Interact, then the given
        // names from 3. Only Idle, Run and Work loop; any other clip plays once and lasts 4 frames
        // / 12 fps ≈ 0.33 s.
        library.clips = Array.ConvertAll(new[] { "Idle", "Run", "Interact" }.Concat(clips).ToArray(), name => new tk2dSpriteAnimationClip
        {
            name = name, fps = 12f, frames = new tk2dSpriteAnimationFrame[4],
            wrapMode = Array.IndexOf(loops, name) >= 0 ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once,
        });
        sprite.AddComponent<tk2dSpriteAnimator>().Library = library;
        GameObject behaviours = Child(root, "Behaviours");
        behaviours.AddComponent<BehaviourManager>();
        // Each behaviour's clipId indexes the library above.
        behaviours.AddComponent<PlayerIdleBehaviour>()._animation = new BehaviourAnimation { clipId = 0 };
        var move = behaviours.AddComponent<PlayerMoveBehaviour>();
        move._priority = 1;
        move._loopAnimation = move._changeDirectionAnimation = new BehaviourAnimation { clipId = 1 };
        var interact = behaviours.AddComponent<PlayerInteractBehaviour>();
        interact._priority = 6;
        interact._animation = new BehaviourAnimation { clipId = 2 };
        GameObject controller = Child(root, "Controller");
        var npc = controller.AddComponent<NPCController>();
        // The agenda sits on the controller object, so the entries parented there below become its
        // entries.
        npc._components.agenda = controller.AddComponent<Agenda>();
        npc._components.agenda._spiritType = type;
        npc._components.physicsManager = physics;
        npc._components.pathfinder = controller.AddComponent<AStarPathfinder>();
        foreach (GameObject entry in entries)
        {
            entry.transform.SetParent(controller.transform, false);
        }
        root.SetActive(true);
        return root.GetComponent<Character>();
    }

    // A child made under its (still inactive) parent, so that its scripts wake with the whole object.
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // A station's spirit side: its trigger on the INTERACTABLE layer, the response, the Interaction a spirit's
    // PlayerInteractBehaviour starts by itself, and the agenda target that leads the spirit to it.
    static T Station<T>(AgendaTarget target, float x) where T : InteractionResponse
    {
        // The station is returned inactive: the caller sets up its response and then activates it.
        var station = new GameObject(typeof(T).Name) { layer = (int)LayerType.INTERACTABLE };
        station.SetActive(false);
        station.transform.position = new Vector3(x, 2f, 0f);
        station.AddComponent<BoxCollider2D>().isTrigger = true;
        T response = station.AddComponent<T>();
        var spot = station.AddComponent<WorldAgendaTarget>();
        spot.agendaTarget = target;
        spot._interactWith = station.AddComponent<Interaction>();
        return response;
    }

    static ItemData Item(string name, params ItemProperty[] properties)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.name = name;
        item.properties.AddRange(properties);
        return item;
    }

    // A forge's table turns each ore into an ingot a second after the spirit took it up, checked at each game hour.
    [Fact]
    public void SpiritSentToProduceItemsWalksToItsStationWithItsOreAndMakesIngotsOverTheHours()
    {
        NewRun.StartGame();
        GameUtil.DayScheduleManager.modifier = 20f; // time sped up as while Stella sleeps: an hour each 3 s
        ItemData ore = Item("Ore"), ingot = Item("Ingot");
        var forge = Station<NPCDummyMinigame>(AgendaTarget.STATION_FORGE, 4f);
        forge._transitionInAnimation = "Work_In";
        forge._busyAnimation = "Work";
        forge._endAnimation = "Work_End";
        forge._transformationTable = ScriptableObject.CreateInstance<NPCMinigameTransformationTable>();
        // One ore gives one ingot after exactly one game hour, since the range runs from 1 to 1.
        forge._transformationTable._table = new List<NPCDummyTransformation> { new NPCDummyTransformation { itemIn = new ItemStack(ore, 1), itemCreated = ingot, gameTimeWait = new ValueRange(1f, 1f) } };
        forge.gameObject.SetActive(true);
        string[] clips = { "Work_In", "Work", "Work_End" };
        Spot(AgendaTarget.WELCOME, new Vector3(-5f, 1.2f, 0f));
        // The deer carries the forge entry first and a home entry at the welcome spot after it;
        // the owl has the same forge entry but otherwise only idles.
        Character smith = Walker(SpiritType.DEER, -5f, clips, Entry<ProduceItemsAgendaEntry>("Smith", AgendaTarget.STATION_FORGE).gameObject, Entry<IdleActionAgendaEntry>("Home", AgendaTarget.WELCOME).gameObject);
        Character idler = Walker(SpiritType.OWL, -7f, clips, Entry<ProduceItemsAgendaEntry>("Smith", AgendaTarget.STATION_FORGE).gameObject, Entry<DoNothingAgendaEntry>("Idle").gameObject);
        // Two ore, so the forge should turn out two ingots.
        smith._inventory.AddItem(ore, 2);
        var ingots = new List<int>(); // at each hour, before its work
        // Records the smith's ingot count at every game hour.
        GameUtil.DayScheduleManager.OnHourElapsed += hour => ingots.Add(smith._inventory.GetItemCount(ingot));

        EngineHost.Run(4f);
        // Within 4 s the smith has walked from x -5 to the forge at x 4 and started working it.
        Assert.InRange(smith.transform.position.x, 3f, 5f);
        Assert.True(forge.running);
        Assert.Same(smith, forge.interactingCharacter);
        EngineHost.Run(10f);
        // At 3 s an hour, 10 s covers about three hours. Counts rise 0, 1, 2 and exactly one hour
        // sees 1, so the ingots come an hour apart. Both ore are used up and the forge stops.
        Assert.Equal(new[] { 0, 1, 2 }, ingots.Distinct());
        Assert.Single(ingots, 1);
        Assert.Equal(0, smith._inventory.GetItemCount(ore));
        Assert.False(forge.running);
        EngineHost.Run(3f);
        // With the work done, the smith's next entry takes it home to the welcome spot at -5; the
        // owl stayed at its start of -7 throughout.
        Assert.InRange(smith.transform.position.x, -6f, -4f);
        Assert.InRange(idler.transform.position.x, -7.5f, -6.5f);

        // The other spirit, holding nothing the forge transforms, made to work there: it ends its interaction.
        idler.ForceInteraction(forge.GetComponent<Interaction>());
        EngineHost.Run(1f);
        Assert.False(forge.running);
        Assert.Null(idler._currentInteraction);
        Assert.Null(idler._forcedInteraction);
    }

    // The kitchen's spirit side: a stew for one of the spirit's cooking ingredients, each time the spirit cooks there.
    [Fact]
    public void SpiritAtTheKitchenCooksOneStewPerFishAndNoneWithout()
    {
        NewRun.StartGame();
        ItemData fish = Item("Fish", ItemProperty.COOKING_INGREDIENT), stew = Item("Stew");
        var kitchen = Station<NPCCookFood>(AgendaTarget.STATION_KITCHEN_NPC_INTERACT, 3f);
        kitchen._animation = "Cook";
        kitchen._lootTable = ScriptableObject.CreateInstance<ConditionalLootSelectionTable>();
        // A single loot entry, whose EventCondition is left at its defaults, giving stew.
        kitchen._lootTable._lootTables.Add(new ConditionalLootSelectionTable.ConditionalLootTable { conditions = new EventCondition(), item = stew });
        kitchen.gameObject.SetActive(true);
        Character cook = Walker(SpiritType.FROG, -3f, new[] { "Cook" }, Entry<InteractAgendaEntry>("Cook", AgendaTarget.STATION_KITCHEN_NPC_INTERACT).gameObject);
        // Two fish, so two cooking turns yield two stews and use up both fish.
        cook._inventory.AddItem(fish, 2);

        EngineHost.Run(6f);

        // In 6 s the cook walked from x -3 to the kitchen at x 3.
        Assert.InRange(cook.transform.position.x, 2f, 4f);
        Assert.Equal(0, cook._inventory.GetItemCount(fish));
        Assert.Equal(2, cook._inventory.GetItemCount(stew));
    }
}
