using UnityEngine;
using Xunit;

// The game's scripts that drive the plug-ins, run on their stand-ins.
public class PluginScriptsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a reset engine and an empty
    /// save folder.
    /// </summary>
    public PluginScriptsTests()
    {
        NewRun.Start();
    }

    [Fact]
    public void EnabledSpriteReplaysItsDefaultClipFromTheFirstFrameAtTheClipsRate()
    {
        var library = new GameObject("Library").AddComponent<tk2dSpriteAnimation>();
        var frames = new tk2dSpriteAnimationFrame[4];
        // The sprite ids run from 10 to 13, so the last frame shows 13.
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i] = new tk2dSpriteAnimationFrame { spriteId = 10 + i };
        }
        // At 10 fps each frame lasts 0.1 s, so the four frames take 0.4 s and play once.
        library.clips = new[] { new tk2dSpriteAnimationClip { name = "Idle", fps = 10f, frames = frames, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once } };
        var critter = new GameObject("Critter");
        critter.SetActive(false);
        critter.AddComponent<tk2dSprite>();
        var animator = critter.AddComponent<tk2dSpriteAnimator>();
        animator.Library = library;
        var player = critter.AddComponent<Tk2dPlayAnimationWhenEnabled>();
        player._animator = animator;
        bool completed = false;
        animator.AnimationCompleted = (a, clip) => completed = true;

        critter.SetActive(true);
        Assert.Equal(0, animator.CurrentFrame);
        // After 0.25 s at 10 fps, 2.5 frames have passed, so frame index 2 is showing.
        EngineHost.Run(0.25f);
        Assert.Equal(2, animator.CurrentFrame);
        Assert.False(completed);
        // At 0.55 s in all, the 0.4 s clip has ended and raised its completion, and it holds its
        // last frame.
        EngineHost.Run(0.3f);
        Assert.True(completed);
        Assert.Equal(13, critter.GetComponent<tk2dSprite>().spriteId);
    }

    // A quest graph made as the game makes one (QuestGraph.AddNode), its quests and effects wired through their xNode ports.
    [Fact]
    public void QuestWiredInItsGraphCompletesWhenItsRequiredQuestDoesAndAppliesItsEffects()
    {
        NewRun.StartGame();
        EngineHost.Step();
        var graph = ScriptableObject.CreateInstance<QuestGraph>();
        BaseQuest find = graph.AddNode<BaseQuest>(), bring = graph.AddNode<BaseQuest>();
        find.id = 1;
        bring.id = 2;
        var flag = graph.AddNode<AddFlagQuestEffect>();
        flag._flag = GameFlag.UNLOCK_DLC0;
        var achievement = graph.AddNode<AchievementQuestEffect>();
        achievement._id = AchievementId.ALL_SPIRITS_RELEASED;
        // Bring's requirement is find's own port, so bring cannot complete before find does; its
        // effects are the flag and the achievement.
        bring.GetPort("requirements").Connect(find.GetPort("self"));
        bring.GetPort("effects").Connect(flag.GetPort("self"));
        bring.GetPort("effects").Connect(achievement.GetPort("self"));
        QuestManager quests = GameUtil.QuestManager;

        quests.InitializeQuest(graph, find);
        quests.InitializeQuest(graph, bring);
        EngineHost.Step();
        Assert.Equal(QuestStatus.ACTIVE, quests.GetQuestStatus(bring));
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC0));

        // Find's progress completes both quests and applies bring's effects within this call,
        // because nothing steps before the asserts.
        find.NotifyQuestProgressChanged();
        Assert.Equal(QuestStatus.COMPLETE, quests.GetQuestStatus(find));
        Assert.Equal(QuestStatus.COMPLETE, quests.GetQuestStatus(bring));
        Assert.True(GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC0));
        Assert.Contains(AchievementId.ALL_SPIRITS_RELEASED, GameUtil.GameStatsRecorder._gameStats.achievements);
    }
}
