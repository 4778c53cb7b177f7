using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    public StartTests()
    {
        NewRun.Start();
    }

    [Fact]
    public void FirstSceneSpawnsPersistentManagersThatRunAndOutliveASceneLoad()
    {
        Program.LoadFirstScene();
        float clock = GameUtil.DayScheduleManager._currentTime;
        EngineHost.Step(30);

        foreach (System.Type type in Program.PersistentManagers)
        {
            var manager = (MonoBehaviour)Object.FindObjectOfType(type);
            Assert.Equal(type.Name + "(Clone)", manager.name);
        }
        Assert.Same(Object.FindObjectOfType<GameEventManager>(), GameUtil.EventManager);
        Assert.Same(Object.FindObjectOfType<GameFlagManager>(), GameFlagManager.GetInstance());
        Assert.True(GameUtil.DayScheduleManager._currentTime > clock);
        Assert.Same(GameUtil.PlayerCharacter._controller, GameUtil.MainPlayerController);
        Assert.True(GameUtil.CatCharacter != null && GameUtil.VignetteManager != null && GameUtil.WaterShaderDataManager != null);

        SceneManager.LoadScene("Next");
        EngineHost.Step();

        Assert.Null(Object.FindObjectOfType<PersistentObjectSpawnManagers>());
        Assert.All(Program.PersistentManagers, type => Assert.Single(Object.FindObjectsOfType(type)));
        Assert.Same(Object.FindObjectOfType<LevelTransitioner>(), LevelTransitioner.GetInstance());
    }
}
