/*
 * Tests of the start, run after NewRun.Start but without starting a game. One loads the first
 * scene and checks that each persistent manager is spawned from a prefab, keeps running, and stays
 * single after another scene loads. The other boots to the start menu and submits the first save
 * slot, which starts a new game in the first level.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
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
        // The clock is read before 30 frames are stepped, to show that the day schedule advances.
        float clock = GameUtil.DayScheduleManager._currentTime;
        EngineHost.Step(30);

        foreach (System.Type type in Program.PersistentManagers)
        {
            var manager = (MonoBehaviour)Object.FindObjectOfType(type);
            // Unity's Instantiate adds "(Clone)" to the name, so this shows each manager was
            // spawned from a prefab.
            Assert.Equal(type.Name + "(Clone)", manager.name);
        }
        Assert.Same(Object.FindObjectOfType<GameEventManager>(), GameUtil.EventManager);
        Assert.Same(Object.FindObjectOfType<GameFlagManager>(), GameFlagManager.GetInstance());
        Assert.True(GameUtil.DayScheduleManager._currentTime > clock);
        Assert.Same(GameUtil.PlayerCharacter._controller, GameUtil.MainPlayerController);
        Assert.True(GameUtil.CatCharacter != null && GameUtil.VignetteManager != null && GameUtil.WaterShaderDataManager != null);

        SceneManager.LoadScene("Next");
        EngineHost.Step();

        // The spawner is gone after the load while each manager is still there exactly once, so
        // loading a scene does not duplicate them.
        Assert.Null(Object.FindObjectOfType<PersistentObjectSpawnManagers>());
        Assert.All(Program.PersistentManagers, type => Assert.Single(Object.FindObjectsOfType(type)));
        Assert.Same(Object.FindObjectOfType<LevelTransitioner>(), LevelTransitioner.GetInstance());
    }

    [Fact]
    public void BootLoadsOptionsAndSavesThenTheStartMenuWhoseFirstSlotStartsANewGameInTheFirstLevel()
    {
        Program.LoadFirstScene();
        EngineHost.Run(2f);

        Assert.Equal(GameLevel.START_MENU, SceneManager.GetActiveScene().name);
        Assert.True(SaveManager.GetInstance().AreSaveOptionsReady);
        Assert.True(PauseScreen.GetInstance()._mainMenu.activeInHierarchy);
        Assert.Equal("SaveSlot1", EventSystem.current.currentSelectedGameObject.name);
        // Default gameplay input stays off while the menu is shown.
        Assert.False(GameUtil.Input.IsEnabled(0, CategoryType.DEFAULT));
        // The camera's transform is kept to show that the same camera survives into the level.
        Transform camera = GameUtil.mainCamera.transform;

        // Submit is held for one frame, then released.
        ReInput.Host.SetButton(0, "UISubmit", true);
        EngineHost.Step();
        ReInput.Host.SetButton(0, "UISubmit", false);
        EngineHost.Run(2f);

        Assert.Equal(Levels.FirstLevel, SceneManager.GetActiveScene().name);
        Assert.False(PauseScreen.GetInstance()._screen.activeSelf);
        Assert.True(GameUtil.Input.IsEnabled(0, CategoryType.DEFAULT));
        Assert.Same(camera, GameUtil.mainCamera.transform);
        Assert.NotNull(GameObject.FindGameObjectWithTag("MainInventory"));
        // The player starts at x 0 and grounded, and the cat at y 2, each to one decimal.
        Assert.Equal(0f, GameUtil.PlayerObject.transform.position.x, 1);
        Assert.True(GameUtil.PlayerCharacter._physicsManager.isGrounded);
        Assert.Equal(2f, GameUtil.CatObject.transform.position.y, 1);
    }
}
