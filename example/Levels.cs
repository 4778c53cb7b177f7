// The start's other scenes, built as Unity would load them: the start menu, which the Boot scene's
// loading leads to, and the first game level, which a save slot's new game or continue leads to.
using System.Reflection;
using System.Runtime.CompilerServices;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Levels
{
    public const string FirstLevel = "Prologue";

    // A scene field as a scene file holds it: the path of the level it names.
    public static SceneField Scene(string level)
    {
        var field = (SceneField)RuntimeHelpers.GetUninitializedObject(typeof(SceneField));
        typeof(SceneField).GetField("path", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field, level);
        return field;
    }

    // The start menu: its LevelSettings and MainMenuController, and the persistent pause screen, whose
    // screen holds the main menu (the first save slot selected, its new game / continue leading to the
    // first level) and the pause menu shown in the game levels instead, the event system with Rewired's
    // input module, and the "UI" audio manager the menus play their sounds on.
    public static void BuildStartMenu()
    {
        new GameObject("Level", typeof(LevelSettings));
        var pauseObject = new GameObject("PauseScreen");
        pauseObject.SetActive(false);
        pauseObject.AddComponent<PersistentObject>();
        var audio = UI("Audio", pauseObject).AddComponent<AudioManager>();
        Program.LinkAssets(audio);
        audio._isGlobal = true;
        audio._globalAccessKey = "UI";
        UI("EventSystem", pauseObject).AddComponent<EventSystem>().gameObject.AddComponent<RewiredStandaloneInputModule>();
        GameObject screen = UI("Screen", pauseObject);
        screen.AddComponent<Canvas>();
        UI("Selector", screen).AddComponent<BaseMenuSelector>();
        GameObject first = UI("FirstScreen", screen);
        GameObject mainMenu = UI("MainMenu", first);
        GameObject pauseMenu = UI("PauseMenu", first);
        pauseMenu.SetActive(false);
        GameObject credits = UI("Credits", screen);
        credits.SetActive(false);
        GameObject slot = UI("SaveSlot1", mainMenu);
        var saveSlot = slot.AddComponent<SaveSlotButton>();
        slot.AddComponent<EnableIfHasSaveMenuAction>();
        slot.AddComponent<ChangeLevelMenuAction>()._level = Scene(FirstLevel);
        mainMenu.AddComponent<SetSelectedElementOnEnable>()._element = slot;
        // The slot's delete confirmation (DELETE_GAME on a saved slot), shown instead of the main menu: it holds the erase,
        // which the slot gives its index; yes erases, no closes. LOAD_AUTOSAVE opens the autosave loading (its menu is not
        // in the scripts).
        GameObject confirm = saveSlot._newGameConfirmCanvas = UI("DeleteConfirm", screen);
        confirm.SetActive(false);
        var erase = confirm.AddComponent<EraseSaveGameMenuAction>();
        erase._closeOnErase = confirm;
        confirm.AddComponent<SetSelectedElementOnEnable>()._element = Answer(confirm, "Yes", 0f, erase.Activate);
        Answer(confirm, "No", -60f, () => confirm.SetActive(false));
        var hideMenu = confirm.AddComponent<ToggleObjectsOnEnable>();
        hideMenu._gameObjects = new[] { mainMenu };
        hideMenu._forceToggleOff = true;
        var showMenu = confirm.AddComponent<ToggleObjectsOnDisable>();
        showMenu._gameObjects = new[] { mainMenu };
        showMenu._forceToggleOn = true;
        saveSlot._loadAutoSave = UI("LoadAutoSave", screen);
        saveSlot._loadAutoSave.SetActive(false);

        var pause = pauseObject.AddComponent<PauseScreen>();
        pause._screen = screen;
        pause._firstScreen = first;
        pause._mainMenu = mainMenu;
        pause._pauseMenu = pauseMenu;
        pause._credits = credits;
        pause._pauseInput = Characters.Press(InputType.PAUSE);
        pause._backInput = Characters.Press(InputType.UI_CANCEL);
        var menus = pauseObject.AddComponent<EnableOnLevelChanged>();
        menus._objectsToEnable = new[] { pauseMenu };
        menus._objectsToDisable = new[] { mainMenu };
        pauseObject.SetActive(true);
        new GameObject("MainMenuController", typeof(MainMenuController));
    }

    // The first game level: its LevelSettings, a floor with its navigation edge, and the spawn points the
    // characters are placed at.
    public static void BuildFirstLevel()
    {
        new GameObject("Level", typeof(LevelSettings));
        var floor = new GameObject("Floor") { layer = (int)LayerType.LEVEL_BOUND };
        floor.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        floor.transform.position = new Vector3(0f, 0.7f, 0f); // its top above the sea line (y = 0.8), as the game's decks are
        var navigation = new GameObject("Navigation") { layer = (int)LayerType.NAVIGATION };
        navigation.transform.SetParent(floor.transform, false);
        navigation.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-30f, 0.5f), new Vector2(30f, 0.5f) };
        navigation.AddComponent<UpdatePathfindingOnEnable>();
        foreach ((SpawnPointType type, GameObject character, float x) in new[] { (SpawnPointType.STELLA, GameUtil.PlayerObject, 0f), (SpawnPointType.CAT, GameUtil.CatObject, -1.5f) })
        {
            var point = new GameObject(type + "SpawnPoint");
            point.transform.position = new Vector3(x, 1.2f, 0f);
            point.AddComponent<SpawnPoint>()._type = new SpawnPointTypeStruct { type = type };
            var use = point.AddComponent<UseSpawnPoint>();
            use._target = character;
            use._types.Add(new SpawnPointTypeStruct { type = type });
        }
    }

    // A button of a confirmation, whose submit gives its answer.
    static GameObject Answer(GameObject confirm, string name, float y, System.Action answer)
    {
        GameObject button = UI(name, confirm);
        button.transform.localPosition = new Vector3(0f, y, 0f);
        button.AddComponent<BaseButton>();
        var submit = new EventTrigger.Entry { eventID = EventTriggerType.Submit };
        submit.callback.AddListener(data => answer());
        button.AddComponent<EventTrigger>().triggers.Add(submit);
        return button;
    }

    static GameObject UI(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
