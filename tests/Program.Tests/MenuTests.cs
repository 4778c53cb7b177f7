using System.Collections.Generic;
using System.IO;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using Xunit;

// The menus: option buttons moved through and submitted as the event system sends them, the option they
// apply kept in the save options; the selector pieces read from the players' input; displays; localized texts.
public class MenuTests : System.IDisposable
{
    readonly List<string> _exceptions = new List<string>();

    public MenuTests()
    {
        NewRun.Start();
        EngineHost.Logged += OnLogged;
    }

    public void Dispose() => EngineHost.Logged -= OnLogged;

    void OnLogged(string message, LogType type)
    {
        if (type == LogType.Exception)
        {
            _exceptions.Add(message);
        }
    }

    static string TempFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "MenuTests", Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }

    static GameObject UI(string name, Transform parent, float y = 0f)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(0f, y, 0f);
        return go;
    }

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

    [Fact]
    public void PlayerMovesDownTheOptionsMenuAndSubmitsTheGlyphOptionWhichTheOptionsFileKeeps()
    {
        Program.LoadFirstScene();
        EngineHost.Step();
        Application.persistentDataPath = TempFolder();
        GameUtil.audioMusic = new AudioMixerGroup();
        SaveManager.GetInstance().LoadOptionsFile();
        new GameObject("Player") { tag = "Player" };
        new GameObject("Cat") { tag = "Cat" };
        var pauseObject = new GameObject("PauseScreen");
        pauseObject.SetActive(false);
        Audio(pauseObject.transform);
        var pause = pauseObject.AddComponent<PauseScreen>();
        pauseObject.SetActive(true);
        new GameObject("EventSystem", typeof(EventSystem), typeof(Rewired.Integration.UnityUI.RewiredStandaloneInputModule));

        var canvas = new GameObject("OptionsCanvas", typeof(RectTransform), typeof(Canvas));
        UI("Selector", canvas.transform).AddComponent<BaseMenuSelector>().gameObject.SetActive(true);
        GameObject vibration = UI("Vibration", canvas.transform, 0f);
        vibration.AddComponent<BaseButton>();
        GameObject glyphs = UI("Glyphs", canvas.transform, -60f);
        glyphs.AddComponent<BaseButton>();
        var glyphAction = glyphs.AddComponent<ChangeForceGlyphMenuAction>();
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = ChangeForceGlyphMenuAction.AutoGlyph });
        glyphAction._glyphOptions.Add(new ChangeForceGlyphMenuAction.GlyphOption { glyphName = "XBOX" });
        glyphAction._uiText = UI("Value", glyphs.transform).AddComponent<TextMeshProUGUI>();
        glyphAction._uiText.gameObject.SetActive(true);
        vibration.SetActive(true);
        glyphs.SetActive(true);
        EngineHost.Run(0.5f);

        EventSystem events = EventSystem.current;
        vibration.GetComponent<BaseButton>().ConditionalSelect();
        ReInput.Host.SetAxis(0, (int)InputType.UI_VERTICAL, -1f);
        EngineHost.Step(2);
        ReInput.Host.SetAxis(0, (int)InputType.UI_VERTICAL, 0f);
        Assert.Same(glyphs, events.currentSelectedGameObject);
        Assert.Same(glyphs, pause._lastSelectedGameObject);
        Assert.Equal("AUTO", glyphAction._uiText.text);

        ReInput.Host.SetButton(0, (int)InputType.UI_SUBMIT, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.UI_SUBMIT, false);

        Assert.Equal("XBOX", glyphAction._uiText.text);
        Assert.Equal("XBOX", SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1);
        SaveManager.GetInstance().LoadOptionsFile();
        Assert.Equal("XBOX", SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1);
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void LocalizedTextShowsTheLoadedLocalesTranslationElseItsAuthoredText()
    {
        string root = TempFolder();
        File.WriteAllText(Path.Combine(root, Localization.KeyDatabaseFile), "1 menu/options.glyphs 1 3\n2 menu/options.vibration 1 3\n");
        foreach ((string locale, string text) in new[] { ("en", "Button glyphs"), ("fr", "Icônes des boutons") })
        {
            Directory.CreateDirectory(Path.Combine(root, locale, "menu"));
            File.WriteAllText(Path.Combine(root, locale, "info.json"), "{\"displayName\":\"" + locale + "\"}");
            File.WriteAllText(Path.Combine(root, locale, "menu", "options.txt"), "key:1 menu/options.glyphs 1 3\n" + text + "\nkey:2 menu/options.vibration 0 3\n");
        }
        Localization.Initialize(root);
        Localization.LoadLocale("en");

        var label = new GameObject("Label", typeof(RectTransform));
        label.SetActive(false);
        label.AddComponent<TextMeshProUGUI>();
        var translated = label.AddComponent<LocalizedUIText>();
        translated._localizedText = new LocalizedString("Glyphs") { TranslationKey = "menu/options.glyphs" };
        label.SetActive(true);
        Assert.Equal("Button glyphs", label.GetComponent<TextMeshProUGUI>().text);

        var notTranslated = new LocalizedString("Vibration") { TranslationKey = "menu/options.vibration" };
        var unknownKey = new LocalizedString("Run in background") { TranslationKey = "menu/options.missing" };
        Assert.Equal("Vibration", (string)notTranslated);
        Assert.Equal("Run in background", (string)unknownKey);

        Localization.LoadLocale("fr");
        Assert.Equal("Icônes des boutons", label.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Icônes des boutons", (string)translated._localizedText);
    }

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
        go.SetActive(false);
        var display = go.AddComponent<CountingDisplay>();

        display.Close();
        Assert.Equal(0, display.closed);
        display.Open();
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
        Audio(null, "UI");
        var playerObject = new GameObject("PlayerController");
        playerObject.SetActive(false);
        var controller = playerObject.AddComponent<PlayerController>();
        playerObject.SetActive(true);

        GameObject question = UI("YesNo", null);
        var yes = UI("Yes", question.transform).AddComponent<SelectablePiece>();
        var no = UI("No", question.transform, -40f).AddComponent<SelectablePiece>();
        var selector = question.AddComponent<CylevoYesNoMenuSelectorPiece>();
        selector._selectables.Add(yes);
        selector._selectables.Add(no);
        selector._controls = new FreeFormSelectorPiece.Controls
        {
            right = new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = ConfigurableInput.AxisDirection.Right },
            left = new ConfigurableInput { type = ConfigurableInput.Type.Axis, direction = ConfigurableInput.AxisDirection.Left },
        };
        var answers = new List<bool>();
        selector.ResponseReceived += answers.Add;
        question.SetActive(true);
        selector.Focus(controller);

        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, false);
        EngineHost.Run(0.3f);
        Assert.Empty(answers);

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

        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Step(2);
        Assert.Equal(new[] { false }, answers);
        Assert.Empty(_exceptions);
    }
}
