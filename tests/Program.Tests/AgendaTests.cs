using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Spirits' agendas: entries picked by their conditions, targets locked in the world, and the player's attention handed out.
public class AgendaTests
{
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
        var go = new GameObject(name);
        T entry = go.AddComponent<T>();
        entry._target = new SearchableAgendaTarget { target = target, type = AgendaTargetSearchType.CLOSEST_SELF };
        return entry;
    }

    static WorldAgendaTarget Spot(AgendaTarget target, Vector3 position)
    {
        var go = new GameObject(target.ToString());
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

        EngineHost.Step(2);
        Assert.Same(idle, agenda.activeEntry);

        SpiritsStateManager.GetInstance().AddFlag(SpiritType.DEER, StatusFlag.ON_BOARD);
        EngineHost.Step();
        Assert.Same(wait, agenda.activeEntry);
        Assert.Same(welcome, wait.activeTarget);
        Assert.Equal(new Vector2(5f, 0f), wait.GetTargetPosition());
        Assert.True(GameUtil.AgendaTargetManager.IsLocked(welcome));
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR));

        wait.HasReachedTargetPosition();
        Assert.True(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TINYOWL_SITTING_HOUSE_CHAIR));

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
        sit.Ended += _ => ended++;

        EngineHost.Step();
        Assert.Same(sit, agenda.activeEntry);

        // What the sit / cook interaction responses do when the spirit's interaction ends.
        agenda.activeEntry.GetComponent<CooldownAgendaCondition>().UpdateCondition();
        EngineHost.Step();
        Assert.Same(idle, agenda.activeEntry);
        Assert.Equal(1, ended);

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
        agenda.AgendaEntryChanged += changes.Add;
        float started = 0f, ended = 0f;
        stay.Started += _ => started = started == 0f ? Time.time : started;
        stay.Ended += _ => ended = ended == 0f ? Time.time : ended;

        EngineHost.Run(0.9f);
        Assert.Equal(new BaseAgendaEntry[] { stay }, changes);

        EngineHost.Run(0.2f);
        Assert.Contains(idle, changes);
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

        EngineHost.Step();
        Assert.Same(deerSit, deer.activeEntry);
        Assert.Same(chair, deerSit.activeTarget);
        Assert.Same(owlIdle, owl.activeEntry);
        Assert.Equal(AgendaEntryAvailabilityResult.NO_TARGET, owlSit.GetAvailability());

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
        Assert.Same(UnityEngine.Object.FindObjectOfType<AttentionManager>(), manager);
        var served = new List<string>();
        Seeker Make(string name, AttentionManager.Priority priority)
        {
            var seeker = new GameObject(name).AddComponent<Seeker>();
            seeker.priority = (int)priority;
            seeker.served = served;
            return seeker;
        }
        Seeker first = Make("first", AttentionManager.Priority.LOW);
        manager.Enqueue(first);
        EngineHost.Step();

        Seeker low = Make("low", AttentionManager.Priority.LOW);
        Seeker high = Make("high", AttentionManager.Priority.HIGH);
        Seeker medium = Make("medium", AttentionManager.Priority.MEDIUM);
        manager.Enqueue(low);
        manager.Enqueue(high);
        manager.Enqueue(medium);
        manager.Enqueue(high);
        EngineHost.Step(2);
        Assert.Equal(new[] { "first" }, served);

        first.Finish();
        EngineHost.Step();
        high.Finish();
        EngineHost.Step();
        UnityEngine.Object.Destroy(medium.gameObject);
        EngineHost.Step(2);
        Assert.Equal(new[] { "first", "high", "medium", "low" }, served);
    }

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
            ActionDelegateOverride.Invoke(AttentionFinished);
        }
    }
}
