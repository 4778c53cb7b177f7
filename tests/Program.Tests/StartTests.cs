using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    public StartTests()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void FirstSceneSpawnsPersistentManagersThatOutliveASceneLoad()
    {
        Program.LoadFirstScene();
        EngineHost.Step(2);

        foreach (System.Type type in Program.PersistentManagers)
        {
            var manager = (MonoBehaviour)Object.FindObjectOfType(type);
            Assert.NotNull(manager);
            Assert.Equal(type.Name + "(Clone)", manager.name);
        }

        SceneManager.LoadScene("Next");
        EngineHost.Step();

        Assert.Null(Object.FindObjectOfType<PersistentObjectSpawnManagers>());
        Assert.All(Program.PersistentManagers, type => Assert.Single(Object.FindObjectsOfType(type)));
    }
}
