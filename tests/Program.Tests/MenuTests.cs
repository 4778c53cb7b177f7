/*
 * Drives the game's menus the way a player would. Each fact builds UI objects by hand, sets player
 * 0's buttons and axes through ReInput.Host, steps the engine, and then checks selection, saved
 * options, localized text or which displays are shown. The constructor starts a fresh session per
 * fact and subscribes to the engine log, so _exceptions gathers every logged exception, which most
 * facts assert is empty; Dispose unsubscribes. UI returns objects inactive so components can be
 * wired before their enable-time code runs, while Part and SnapList activate what they build.
 * Press holds a button for two frames, and StreamingAssets writes a small two-locale localization
 * folder that the language facts read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rewired;
using Rewired.Data.Mapping;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The menus: option buttons moved through and submitted as the event system sends them, the option they
// apply kept in the save options; the selector pieces read from the players' input; displays; localized texts.
public class MenuTests : System.IDisposable
{
    /// <summary>
    /// Messages of the exceptions logged while the current fact runs.
    /// </summary>
    readonly List<string> _exceptions = new List<string>();

    public MenuTests()
    {
        NewRun.Start();
        // xUnit calls Dispose after each fact because the class is IDisposable, so this
        // subscription lasts one fact, and one instance's list never collects another fact's logs.
        EngineHost.Logged += OnLogged;
    }

    public void Dispose() => EngineHost.Logged -= OnLogged;

    void OnLogged(string message, LogType type)
    {
        // Only exceptions are kept; errors, warnings and plain logs are ignored.
        if (type == LogType.Exception)
        {
            _exceptions.Add(message);
        }
    }

    static string TempFolder()
    {
        // A random name under the temp folder gives each call a folder of its own.
        string path = Path.Combine(Path.GetTempPath(), "MenuTests", Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }

    static GameObject UI(string name, Transform parent, float y = 0f)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Returned inactive so the caller can add and wire components before Unity runs their
        // Awake and OnEnable; the caller activates the object.
        go.SetActive(false);
        go.transform.SetParent(parent);
        // The y offset sets the vertical order. The menu facts place each option 60 below the one
        // before, so moving down goes from one to the next.
        go.transform.localPosition = new Vector3(0f, y, 0f);
        return go;
    }

    /// <summary>
    /// A key makes this a global audio manager under that key; with no key it is local.
    /// Program.LinkAssets runs while the object is still inactive.
    /// </summary>
    static AudioManager Audio(Transform parent, string globalKey = null)
    {
        GameObject go = UI("Audio", parent);
        var audio = go.AddComponent<AudioManager>();
        Program.LinkAssets(audio);
        audio._isGlobal = globalKey != null;
        audio._globalAccessKey = globalKey;
        go.SetActive(true);
        return audio;
    }

    /// <summary>
    /// Action ids as ints, the form ReInput.Host takes.
    /// </summary>
    const int UIVertical = (int)InputType.UI_VERTICAL, UISubmit = (int)InputType.UI_SUBMIT;

    // The start menu (the options loaded, the pause screen with its event system and sounds) with the options
    // menu open: the menu's canvas with its selector, where a test puts the option buttons.
    static GameObject OptionsMenu()
    {
        NewRun.StartMenu();

        var canvas = new GameObject("OptionsCanvas", typeof(RectTransform), typeof(Canvas));
        UI("Selector", canvas.transform).AddComponent<BaseMenuSelector>().gameObject.SetActive(true);
        return canvas;
    }

    // An option's object with the text showing its value.
    static GameObject Option(string name, Transform parent, float y = 0f)
    {
        GameObject option = UI(name, parent, y);
        // The value text is activated at once, but it only comes alive when the caller activates
        // the option itself.
        UI("Value", option.transform).AddComponent<TextMeshProUGUI>().gameObject.SetActive(true);
        return option;
    }

    // Player 0 presses a button for two frames and lets it go.
    static void Press(int action)
    {
        // The button is held for two frames. The release is only set, so the caller's next step is
        // the first to see the button up.
        ReInput.Host.SetButton(0, action, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, action, false);
    }

    // The game's locales as the player's streaming assets hold them: English and French, translating an option's label.
    static string StreamingAssets()
    {
        string root = TempFolder();
        string locales = Path.Combine(root, "Localization");
        Directory.CreateDirectory(locales);
        // The key database lists both option keys. Each locale's options file gives a text line
        // only for the glyphs key, so vibration keeps its authored text in either locale.
        File.WriteAllText(Path.Combine(locales, Localization.KeyDatabaseFile), "1 menu/options.glyphs 1 3\n2 menu/options.vibration 1 3\n");
        foreach ((string locale, string name, string text) in new[] { ("en", "English", "Button glyphs"), ("fr", "Français", "Icônes des boutons") })
        {
            Directory.CreateDirectory(Path.Combine(locales, locale, "menu"));
            // displayName is the name the language option shows, e.g. Français.
            File.WriteAllText(Path.Combine(locales, locale, "info.json"), "{\"displayName\":\"" + name + "\"}");
            File.WriteAllText(Path.Combine(locales, locale, "menu", "options.txt"), "key:1 menu/options.glyphs 1 3\n" + text + "\nkey:2 menu/options.vibration 0 3\n");
        }
        return root;
    }

    [Fact]
    public void PlayerMovesDownTheOptionsMenuAndSubmitsTheGlyphOptionWhichTheOptionsFileKeeps()
    {
        GameObject menu = OptionsMenu();
        // Vibration sits at 0 and Glyphs 60 below it, so one move down leads from the first to the
        // second.
        GameObject vibration = UI("Vibration", menu.transform, 0f);
        vibration.AddComponent<BaseButton>();
        GameObject glyphs = UI("Glyphs", menu.transform, -60f);
        glyphs.AddComponent<BaseButton>();
        var glyphAction = glyphs.AddComponent<ChangeForceGlyphMenuAction>();
        // Two options, with AUTO first. With no forced glyph saved, the text starts at AUTO, and
        // one submit moves it to XBOX.
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = ChangeForceGlyphMenuAction.AutoGlyph });
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = "XBOX" });
        glyphAction._uiText = UI("Value", glyphs.transform).AddComponent<TextMeshProUGUI>();
        glyphAction._uiText.gameObject.SetActive(true);
        vibration.SetActive(true);
        glyphs.SetActive(true);
        EngineHost.Run(0.5f);

        EventSystem events = EventSystem.current;
        // Vibration is selected first, then the vertical axis is held at -1 for two frames, which
        // moves the selection down.
        vibration.GetComponent<BaseButton>().ConditionalSelect();
        ReInput.Host.SetAxis(0, UIVertical, -1f);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, UIVertical, 0f);
        Assert.Same(glyphs, events.currentSelectedGameObject);
        // The pause screen also remembers the newly selected button as its last selection.
        Assert.Same(glyphs, PauseScreen.GetInstance()._lastSelectedGameObject);
        Assert.Equal("AUTO", glyphAction._uiText.text);

        Press(UISubmit);

        // Submit moves the glyph option to XBOX. The save options hold it right away and still
        // hold it after the options file is read back.
        Assert.Equal("XBOX", glyphAction._uiText.text);
        Assert.Equal("XBOX", SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1);
        SaveManager.GetInstance().LoadOptionsFile();
        Assert.Equal("XBOX", SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1);

        // Further down, the video options: the next resolution chosen, then applied.
        GameObject resolution = Option("Resolution", menu.transform, -120f);
        resolution.AddComponent<BaseButton>();
        GameObject video = Option("VideoOptions", menu.transform, -180f);
        // Each video setting's action is wired into the apply action. Only the resolution action
        // sits on a selectable button; the others sit on the apply object itself.
        var applyVideo = video.AddComponent<ApplyVideoSettingsMenuAction>();
        applyVideo._resolution = resolution.AddComponent<ChangeResolutionMenuAction>();
        applyVideo._screenMode = video.AddComponent<ChangeScreenModeMenuAction>();
        applyVideo._vsync = video.AddComponent<ChangeVSyncMenuAction>();
        applyVideo._textureQuality = video.AddComponent<ChangeTextureQualityMenuAction>();
        applyVideo._lowGraphicMode = video.AddComponent<ChangeLowGraphicsModeMenuAction>();
        applyVideo._framerateMenu = video.AddComponent<ChangeFramerateCapMenuAction>();
        applyVideo._textureStreaming = video.AddComponent<ChangeTextureStreamingMenuAction>();
        applyVideo._memoryBudget = video.AddComponent<ChangeMemoryBudgetMenuAction>();
        // Two prompts: one for when there is a change to apply and one for when there is none.
        applyVideo._activatePrompt = UI("Apply", video.transform);
        applyVideo._disabledActivatePrompt = UI("NothingToApply", video.transform);
        applyVideo.promptController = video.AddComponent<InputPromptControllerPiece>();
        resolution.SetActive(true);
        video.SetActive(true);
        // One frame lets the new options start before the resolution button is selected.
        EngineHost.Step();
        resolution.GetComponent<BaseButton>().ConditionalSelect();
        Press(UISubmit);
        // UI_COMMIT_TRADE applies the chosen resolution, which is expected to leave the screen at
        // 800 by 600.
        Press((int)InputType.UI_COMMIT_TRADE);
        Assert.Equal((800, 600), (Screen.width, Screen.height));
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void PlayerWithAnXboxPadSetsTheGlyphOptionBackToAutoAndSeesThePadsGlyph()
    {
        GameObject menu = OptionsMenu();
        // The saved forced glyph is PS4 before the option starts, so the option opens on PS4 and
        // one submit wraps it around to AUTO.
        SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1 = "PS4";
        GameObject glyphs = Option("Glyphs", menu.transform);
        glyphs.AddComponent<BaseButton>();
        var glyphAction = glyphs.AddComponent<ChangeForceGlyphMenuAction>();
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = ChangeForceGlyphMenuAction.AutoGlyph });
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = "PS4" });
        // includeInactive is needed because the glyphs object is still inactive, so its Value text
        // is not active in the hierarchy.
        glyphAction._uiText = glyphs.GetComponentInChildren<TextMeshProUGUI>(true);
        glyphs.SetActive(true);
        // The glyphs manager's entry for the Xbox pads, as its prefab holds it.
        var xboxPad = ScriptableObject.CreateInstance<HardwareJoystickMap>();
        xboxPad.Guid = Guid.NewGuid();
        var xboxGlyphs = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
        // ControllerEntry is a private nested type, so one entry is made and filled by reflection.
        // It is named XBOX, matches the pad's guid, points to its own sprite asset, and becomes
        // the manager's only controller entry.
        Type entryType = typeof(GlyphsManager).GetNestedType("ControllerEntry", BindingFlags.NonPublic);
        object xbox = Activator.CreateInstance(entryType);
        entryType.GetField("name").SetValue(xbox, "XBOX");
        entryType.GetField("joysticksGuid").SetValue(xbox, new List<HardwareJoystickMap> { xboxPad });
        entryType.GetField("spriteAsset").SetValue(xbox, xboxGlyphs);
        entryType.GetField("useDefaultForGlyphName").SetValue(xbox, false);
        Array entries = Array.CreateInstance(entryType, 1);
        entries.SetValue(xbox, 0);
        typeof(GlyphsManager).GetField("_controllers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameUtil.GlyphsManager, entries);
        // A joystick with that same guid is connected, so the glyph manager has an Xbox pad to
        // match.
        ReInput.Host.ConnectJoystick("Xbox Controller", xboxPad.Guid);
        EngineHost.Run(0.5f);

        glyphs.GetComponent<BaseButton>().ConditionalSelect();
        Press(UISubmit);
        var prompt = UI("JumpPrompt", menu.transform);
        prompt.AddComponent<TextMeshProUGUI>();
        // The prompt text carries a $JUMP$ token. With AUTO chosen and the Xbox pad connected, its
        // sprite asset is expected to be the Xbox entry's.
        prompt.AddComponent<LocalizedUIText>()._localizedText = new LocalizedString("$JUMP$ Jump");
        prompt.SetActive(true);

        // The Value text is now active, so it is found without includeInactive.
        Assert.Equal("AUTO", glyphs.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Same(xboxGlyphs, prompt.GetComponent<TextMeshProUGUI>().spriteAsset);
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void PlayerAppliesFrenchInTheLanguageOptionAndTheTextsAndFontsFollowNowAndOnTheNextRun()
    {
        // Streaming assets point at the two-locale folder before the menu starts, so its
        // localization reads these files.
        Application.streamingAssetsPath = StreamingAssets();
        GameObject menu = OptionsMenu();
        // SaveOptionsOnDisable writes the options when the menu is disabled further down, and the
        // next run reads them back.
        menu.AddComponent<SaveOptionsOnDisable>();
        var label = UI("Label", menu.transform, 60f);
        label.AddComponent<TextMeshProUGUI>();
        label.AddComponent<LocalizedUIText>()._localizedText = new LocalizedString("Glyphs") { TranslationKey = "menu/options.glyphs" };
        GameObject language = Option("Language", menu.transform);
        language.AddComponent<BaseButton>();
        GameObject applyObject = UI("ApplyLanguage", menu.transform);
        var apply = applyObject.AddComponent<ApplyLanguageMenuAction>();
        // The language is applied on UI_COMMIT_TRADE, not on submit.
        apply._inputToApply = InputType.UI_COMMIT_TRADE;
        apply.changeSubtitleLanguageMenuAction = language.AddComponent<ChangeSubtitleLanguageMenuAction>();
        apply._activatePrompt = UI("Apply", applyObject.transform);
        apply._disabledActivatePrompt = UI("NothingToApply", applyObject.transform);
        apply.promptController = applyObject.AddComponent<InputPromptControllerPiece>();
        int fontUpdates = 0;
        // Counts font updates; applying French is expected to raise exactly one.
        GameUtil.FontManager.FontUpdated += () => fontUpdates++;
        label.SetActive(true);
        language.SetActive(true);
        applyObject.SetActive(true);
        EngineHost.Run(0.5f);
        // English is loaded at the start, so the glyphs label shows its English text.
        Assert.Equal("Button glyphs", label.GetComponent<TextMeshProUGUI>().text);

        language.GetComponent<BaseButton>().ConditionalSelect();
        Press(UISubmit);
        // Submit moves the option to French, shown by the display name from its info.json.
        Assert.Equal("Français", language.GetComponentInChildren<TextMeshProUGUI>().text);
        Press((int)InputType.UI_COMMIT_TRADE);

        Assert.Equal("fr", Localization.CurrentLocale);
        // After the commit the locale is French, and the label already on screen has the French
        // text without being enabled again.
        Assert.Equal("Icônes des boutons", label.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(1, fontUpdates);
        // Disabling the menu saves the options through SaveOptionsOnDisable.
        menu.SetActive(false);
        Assert.Empty(_exceptions);

        // A new session that keeps the saved files reads the options file and comes back in
        // French.
        NewRun.Start(keepSaves: true);
        NewRun.StartGame();
        EngineHost.Step();
        SaveManager.GetInstance().LoadOptionsFile();
        Assert.Equal("fr", Localization.CurrentLocale);
    }

    [Fact]
    public void LocalizedTextShowsTheLoadedLocalesTranslationElseItsAuthoredText()
    {
        // Initialized straight from the locales folder, with no menu or session.
        Localization.Initialize(Path.Combine(StreamingAssets(), "Localization"));
        Localization.LoadLocale("en");

        var label = new GameObject("Label", typeof(RectTransform));
        label.SetActive(false);
        label.AddComponent<TextMeshProUGUI>();
        var translated = label.AddComponent<LocalizedUIText>();
        translated._localizedText = new LocalizedString("Glyphs") { TranslationKey = "menu/options.glyphs" };
        label.SetActive(true);
        Assert.Equal("Button glyphs", label.GetComponent<TextMeshProUGUI>().text);

        // Vibration's key is in the database, but neither locale gives it a text, and the third
        // key is in no file, so both casts give the authored text.
        var notTranslated = new LocalizedString("Vibration") { TranslationKey = "menu/options.vibration" };
        var unknownKey = new LocalizedString("Run in background") { TranslationKey = "menu/options.missing" };
        Assert.Equal("Vibration", (string)notTranslated);
        Assert.Equal("Run in background", (string)unknownKey);

        // Loading French updates both the already active label and the string itself, with no
        // further call.
        Localization.LoadLocale("fr");
        Assert.Equal("Icônes des boutons", label.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Icônes des boutons", (string)translated._localizedText);
    }

    /// <summary>
    /// Counts how often each display hook runs.
    /// </summary>
    class CountingDisplay : BaseDisplay<int>
    {
        public int initialized, opened, closed;

        protected override void InitializeDisplay() => initialized++;

        protected override void OnDisplayOpened() => opened++;

        protected override void OnDisplayClosed() => closed++;
    }

    [Fact]
    public void DisplaySetsItselfUpOnceOnItsFirstOpenAndOpensAndClosesOnlyFromTheOtherState()
    {
        var go = new GameObject("Display");
        // Starts inactive, so Open must activate the object and Close deactivate it.
        go.SetActive(false);
        var display = go.AddComponent<CountingDisplay>();

        // Closing a display that was never opened runs no close hook.
        display.Close();
        Assert.Equal(0, display.closed);
        display.Open();
        // A second Open while already open changes nothing: initialized stays at one, and opened
        // counts only the two opens made from the closed state.
        display.Open();
        Assert.True(go.activeSelf);
        display.Close();
        Assert.False(go.activeSelf);
        display.Open();

        Assert.Equal(1, display.initialized);
        Assert.Equal(2, display.opened);
        Assert.Equal(1, display.closed);
    }

    [Fact]
    public void YesNoSelectorMovesWithThePlayersInputAndAnswersNoOnCancelEvenOnYes()
    {
        // A global audio manager under the UI key exists before the selector starts.
        Audio(null, "UI");
        var playerObject = new GameObject("PlayerController");
        playerObject.SetActive(false);
        // The player controller the selector takes its input from once focused.
        var controller = playerObject.AddComponent<PlayerController>();
        playerObject.SetActive(true);

        GameObject question = UI("YesNo", null);
        var yes = UI("Yes", question.transform).AddComponent<SelectablePiece>();
        var no = UI("No", question.transform, -40f).AddComponent<SelectablePiece>();
        var selector = question.AddComponent<CylevoYesNoMenuSelectorPiece>();
        selector._selectables.Add(yes);
        selector._selectables.Add(no);
        // Left and right come from the horizontal axis; no other controls are set.
        selector._controls = new FreeFormSelectorPiece.Controls
        {
            right = new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = ConfigurableInput.AxisDirection.Right },
            left = new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = ConfigurableInput.AxisDirection.Left },
        };
        var answers = new List<bool>();
        selector.ResponseReceived += answers.Add;
        question.SetActive(true);
        selector.Focus(controller);

        // The first cancel, pressed right after focusing and then released, is expected to give no
        // answer.
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, false);
        EngineHost.Run(0.3f);
        Assert.Empty(answers);

        // Right, then release, moves to No at index 1, which turns hovered while Yes goes back to
        // normal.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);
        Assert.Equal(1, selector.currentIndex);
        Assert.Equal(SelectablePiece.SelectionState.Hovered, no.state);
        Assert.Equal(SelectablePiece.SelectionState.Normal, yes.state);

        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, -1f);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Step(2);
        Assert.Same(yes, selector.selectedPiece);

        // Cancel with Yes selected still answers false, and only once.
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Step(2);
        Assert.Equal(new[] { false }, answers);
        Assert.Empty(_exceptions);
    }

    // A saved game's slot in the start menu: DELETE_GAME opens its confirmation in place of the main menu, yes erases
    // the save and brings the menu back, and the next run finds the slot empty.
    [Fact]
    public void PlayerDeletesASavedSlotAndTheNextRunFindsItEmpty()
    {
        // A started game with the intro done is saved to slot 0, then the next run opens the start
        // menu with that save.
        NewRun.StartGame();
        GameFlagManager.GetInstance().AddFlag(GameFlag.INTRO_SEQUENCE_DONE);
        SaveManager.GetInstance().SaveGame();
        NewRun.Start(keepSaves: true);
        NewRun.StartMenu();
        GameObject menu = PauseScreen.GetInstance()._mainMenu;
        GameObject confirm = menu.GetComponentInChildren<SaveSlotButton>()._newGameConfirmCanvas;
        Assert.True(EnableIfHasSaveMenuAction.HasSave(0));

        // DELETE_GAME hides the main menu and shows the slot's confirmation. Submit answers yes,
        // which closes the confirmation and shows the menu again.
        Press((int)InputType.DELETE_GAME);
        EngineHost.Step();
        Assert.True(confirm.activeSelf);
        Assert.False(menu.activeSelf);
        Press(UISubmit);
        Assert.False(confirm.activeSelf);
        Assert.True(menu.activeSelf);

        // Another run that keeps saves finds slot 0 empty, so the delete reached the file.
        NewRun.Start(keepSaves: true);
        NewRun.StartMenu();
        Assert.False(EnableIfHasSaveMenuAction.HasSave(0));
    }

    // An active part of a menu: a UI object under its parent.
    static GameObject Part(string name, Transform parent)
    {
        GameObject go = UI(name, parent);
        go.SetActive(true);
        return go;
    }

    // A snap scroll list of entries, snapping the selected one to its viewport's centre.
    static SnapScrollRect SnapList(string name, Transform parent, int entries = 0)
    {
        // The list is its own viewport. Entries go under a Content child, and the list is
        // activated only after all of it exists.
        var list = UI(name, parent).AddComponent<SnapScrollRect>();
        list._viewport = (RectTransform)list.transform;
        list._content = (RectTransform)Part("Content", list.transform).transform;
        for (int i = 0; i < entries; i++)
        {
            Part("Entry" + i, list._content);
        }
        list.gameObject.SetActive(true);
        return list;
    }

    // The boat's wardrobe: INTERACT plays its sequence, which shows the colour menu (its categories, their presets and
    // the characters' previews); ACTION_CANCEL leaves it.
    [Fact]
    public void ColourMenuOpensAtItsStationWithBothCharactersPalettesAndClosesOnCancel()
    {
        NewRun.StartGame();
        var station = new GameObject("Wardrobe") { layer = (int)LayerType.INTERACTABLE };
        station.SetActive(false);
        station.transform.position = new Vector3(0f, 2f, 0f); // where Stella stands on the floor
        station.AddComponent<BoxCollider2D>().isTrigger = true;
        // The station plays the sequence that holds the colour menu. With _endOnSequenceEnd off,
        // the response is expected to keep running until cancel closes the menu.
        var response = station.AddComponent<PlaySequenceInteractionResponse>();
        response._sequence = Part("Sequence", station.transform).AddComponent<PlaySequence>();
        response._endOnSequenceEnd = false;
        Transform window = Part("ColourMenu", response._sequence.transform).transform;
        var menu = window.gameObject.AddComponent<ColorMenuDisplay>();
        menu._inputInteraction = station.AddComponent<InputInteraction>();
        menu._mainWindow = Part("Window", window);
        menu._stellaPreview = Part("StellaPreview", window);
        menu._catPreview = Part("CatPreview", window);
        // The previews' PaletteSwaps are expected to get the very same palette lists as Stella's
        // and the cat's own PaletteSwaps.
        PaletteSwap stella = menu._stellaPreview.AddComponent<PaletteSwap>(), cat = menu._catPreview.AddComponent<PaletteSwap>();
        menu._outfitPresetTitle = Part("Title", window).AddComponent<TextMeshProUGUI>();
        menu._inputPromptController = Part("Prompts", window).AddComponent<InputPromptControllerPiece>();
        menu._controls = new ColorMenuDisplay.Controls { back = Characters.Press(InputType.ACTION_CANCEL), save = Characters.Press(InputType.UI_COMMIT_TRADE) };
        menu._categoryScrollRect = SnapList("Categories", window);
        menu._presetScrollRect = SnapList("Presets", window);
        menu._fullOutfitPresetScrollRect = SnapList("FullOutfits", window);
        menu._categoryScrollRectController = window.gameObject.AddComponent<SnapScrollRectController>();
        menu._preserScrollRectController = window.gameObject.AddComponent<SnapScrollRectGridController>();
        menu._fullOutfitScrollRectController = window.gameObject.AddComponent<SnapScrollRectGridController>();
        menu._outfitCategories = ScriptableObject.CreateInstance<AllOutfitCategories>();
        // One category, Stella's, named Stella, which the category list is expected to select on
        // opening.
        menu._outfitCategories._allOutfitCategories.Add(new OutfitCategory { _outfitCharacter = OutfitCharacterType.STELLA, _displayNameLoc = "Stella" });
        menu._outfitPresets = ScriptableObject.CreateInstance<AllOutfitPresetsData>();
        var category = EngineHost.CreatePrefab("Category").AddComponent<ColorMenuDisplayComponent>();
        category.displayImage = category.gameObject.AddComponent<UnityEngine.UI.Image>();
        category.selectedImage = Part("Selected", category.transform).AddComponent<UnityEngine.UI.Image>();
        menu._categoryComponentPrefab = category.gameObject;
        station.SetActive(true);
        EngineHost.Run(0.3f);

        Press((int)InputType.INTERACT);
        Assert.True(menu.isActiveAndEnabled);
        Assert.Same(GameUtil.PlayerObject.GetComponentInChildren<PaletteSwap>()._paletteSwaps, stella._paletteSwaps);
        Assert.Same(GameUtil.CatObject.GetComponentInChildren<PaletteSwap>()._paletteSwaps, cat._paletteSwaps);
        Assert.Equal("Stella", menu._categoryScrollRect.currentSelection.name);

        // Cancel hides the colour menu's window and ends the response.
        Press((int)InputType.ACTION_CANCEL);
        Assert.False(window.gameObject.activeInHierarchy);
        Assert.False(response.running);
        Assert.Empty(_exceptions);
    }

    // A recipe whose output is worth the given glims.
    static RecipeKnowledge Recipe(string name, int id, int glim)
    {
        // Sets the output item's display name and glim value; the recipe has one stage that
        // produces it.
        var output = ScriptableObject.CreateInstance<ItemData>();
        output.displayName = new LocalizedString(name);
        output.relativeGlimValue = glim;
        var recipe = ScriptableObject.CreateInstance<RecipeKnowledge>();
        recipe.id = id;
        recipe._stages.Add(new RecipeStage { output = output });
        return recipe;
    }

    // A kitchen's recipe book: INTERACT opens its grid of the table's recipes, each slot's element naming its recipe and a
    // grey cover over it while the recipe is not learned.
    [Fact]
    public void RecipeBookListsTheTablesRecipesLearnedOnesByNameTheOthersGreyedAndMovesWithHorizontal()
    {
        NewRun.StartGame();
        RecipeKnowledge soup = Recipe("Soup", 901, 5), pie = Recipe("Pie", 902, 8);
        // Only soup is discovered; pie stays unknown.
        soup.SetStatus(KnowledgeStatus.DISCOVERED, false);
        var book = new GameObject("RecipeBook") { layer = (int)LayerType.INTERACTABLE };
        book.SetActive(false);
        book.transform.position = new Vector3(0f, 2f, 0f); // where Stella stands on the floor
        book.AddComponent<BoxCollider2D>().isTrigger = true;
        var display = book.AddComponent<RecipeBookDisplay>();
        display._recipeTable = ScriptableObject.CreateInstance<RecipeTable>();
        // The table lists pie before soup, yet the grid shows the learned soup first and selects
        // it.
        display._recipeTable._recipes.AddRange(new[] { pie, soup });
        display._promptController = Part("Prompts", book.transform).AddComponent<InputPromptControllerPiece>();
        var slot = EngineHost.CreatePrefab("RecipeSlot").AddComponent<SelectableRecipePiece>();
        slot._element = slot.gameObject.AddComponent<RecipeElement>();
        slot._element._sprite = slot.gameObject.AddComponent<UnityEngine.UI.Image>();
        slot._element._displayName = Part("Name", slot.transform).AddComponent<TextMeshProUGUI>();
        slot._element._description = Part("Description", slot.transform).AddComponent<TextMeshProUGUI>();
        // The grey cover starts inactive; the slot's state turns it on for recipes not yet
        // learned.
        slot._disabledOverides.enabledInState = new List<GameObject> { UI("Grey", slot.transform) };
        Characters.Validate(slot);
        var list = UI("Recipes", book.transform).AddComponent<GridRecipeSelectorPiece>();
        list._selectorSettings = new GridObjectSelectorSettings { selectableTemplate = slot };
        list._gridSettings = new GridSelectorUtility.GridSettings { viewport = (RectTransform)list.transform, content = (RectTransform)Part("Content", list.transform).transform, orientation = GridSelectorUtility.Orientation.Horizontal, orientationConstraint = 1 };
        // Only left and right move the grid; up and down get empty inputs.
        list._gridControls = new GridSelectorUtility.GridControls { moveRight = Characters.Axis(ConfigurableInput.AxisDirection.Right), moveLeft = Characters.Axis(ConfigurableInput.AxisDirection.Left), moveUp = new ConfigurableInput(), moveDown = new ConfigurableInput() };
        Characters.Validate(list);
        display._recipeSelector = list;
        book.AddComponent<InputInteraction>();
        book.SetActive(true);
        EngineHost.Run(0.3f);

        Press((int)InputType.INTERACT);
        var slots = list._gridSettings.content.GetComponentsInChildren<SelectableRecipePiece>();
        // The unknown pie shows ??? in place of its name, and only its grey cover is active.
        Assert.Equal(new[] { "Soup", "???" }, Array.ConvertAll(slots, s => s._element._displayName.text));
        Assert.Equal(new[] { false, true }, Array.ConvertAll(slots, s => s._disabledOverides.enabledInState[0].activeSelf));
        Assert.Same(soup, list.selectedObject);

        // Moving right selects the second slot, the pie.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        Assert.Same(pie, list.selectedObject);
        Assert.Empty(_exceptions);
    }

    // A snap scroll list shown before its menu gives it its player's controller follows the main player's input meanwhile.
    [Fact]
    public void SnapScrollListShownBeforeItsControllerIsSetMovesWithTheMainPlayersInput()
    {
        NewRun.StartGame();
        // Three entries and no parent; the list's controller is never given a player controller.
        SnapScrollRect list = SnapList("List", null, 3);
        var controller = list.gameObject.AddComponent<SnapScrollRectController>();
        controller._snapScrollRect = list;
        controller._moveRightControl = Characters.Axis(ConfigurableInput.AxisDirection.Right);
        controller._moveLeftControl = Characters.Axis(ConfigurableInput.AxisDirection.Left);
        EngineHost.Run(0.3f);

        // One frame of right input moves the list from index 0 to 1.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step();
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        Assert.Equal(1, list.currentIndex);
        Assert.Empty(_exceptions);
    }

    // A DEV build (its Platform.info naming the DRM-free platform and DEV, as the build writes it): CHEAT_0 with CHEAT_1
    // shows the cheats manager's display with the game's input off; ACTION_CANCEL closes it and gives input back.
    [Fact]
    public void DevBuildsCheatDisplayOpensOnBothCheatButtonsAndClosesOnCancelGivingInputBack()
    {
        string streaming = StreamingAssets();
        // Platform.info goes into streaming assets before the game starts, so the session reads it
        // as a DEV build.
        File.WriteAllText(Path.Combine(streaming, "Platform.info"), "DRM_FREE\nDEV\n");
        Application.streamingAssetsPath = streaming;
        NewRun.StartGame();
        var cheats = new GameObject("Cheats");
        cheats.SetActive(false);
        GameObject display = cheats.AddComponent<CheatsManager>()._display = UI("CheatDisplay", cheats.transform);
        cheats.SetActive(true);
        EngineHost.Run(0.3f);

        // Both cheat buttons are held together for two frames.
        ReInput.Host.SetButton(0, (int)InputType.CHEAT_0, true);
        ReInput.Host.SetButton(0, (int)InputType.CHEAT_1, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.CHEAT_0, false);
        ReInput.Host.SetButton(0, (int)InputType.CHEAT_1, false);
        Assert.True(display.activeSelf);
        // While the cheat display is open, player 0's game input is off.
        Assert.False(GameUtil.Input.IsEnabled(0));

        // Cancel closes the display and turns player 0's input back on.
        Press((int)InputType.ACTION_CANCEL);
        Assert.False(display.activeSelf);
        Assert.True(GameUtil.Input.IsEnabled(0));
        Assert.Empty(_exceptions);
    }

    // A hint that freezes the game while shown, hidden again before its freeze comes due, leaves the game running.
    [Fact]
    public void HintHiddenBeforeItsFreezeComesDueLeavesTheGameRunning()
    {
        NewRun.StartGame();
        var hint = ScriptableObject.CreateInstance<HintData>();
        hint.type = HintType.FISHING_BOBBER_MISSED;
        // The hint asks for time to freeze while it shows. It is registered in the hint table so
        // that activating it by type finds it.
        hint.freezeTimeWhileShowing = true;
        GameUtil.DataManager._hintDataLookupTable._datas.Add(hint);
        DynamicHintSystem hints = GameUtil.DynamicHintSystem;
        // Text and fade objects the hint system uses to show the hint.
        hints._screenSpaceText = UI("HintText", hints.transform).AddComponent<TextMeshProUGUI>();
        hints._screenSpaceFadeIn = UI("HintFadeIn", hints.transform).AddComponent<FadeEverything>();
        hints._screenSpaceFadeOut = UI("HintFadeOut", hints.transform).AddComponent<FadeEverything>();

        hints.ActivateHint(hint.type);
        EngineHost.Step(2);
        // The hint is hidden two frames after activation, then a full second runs, past the point
        // where the freeze would come due.
        hints.HideHint(hint.type);
        EngineHost.Run(1f);

        // Time scale is still 1, so no freeze was left behind.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(_exceptions);
    }
}
