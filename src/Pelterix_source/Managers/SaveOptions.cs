/*
 * Serializable holder of option values that other code reads, writes and stores. SetupOptionsFile
 * normalizes the loaded values and applies the subtitle language. The Apply methods push the
 * video, audio and input values to Unity, the audio mixer and Rewired. Volumes are kept linear
 * from 0 to 1 and converted to decibels only when they are applied to the mixer.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Platforms;
using UnityEngine;

// The player's options, saved apart from the games: bindings, volumes (0 to 1), video and game settings.
[Serializable]
public class SaveOptions
{
    [Serializable]
    public class PlayerControllersBinding
    {
        public int _playerId;
        public Guid _joystick;
        public bool _hasKeyboard;
        public bool _hasMouse;
    }

    public int bindingVersion;
    public string keyboardXML = "", keyboardXMLUI = "", keyboardXMLPlayer2 = "", keyboardXMLPlayer2UI = "";
    public string mouseXML = "", mouseXMLPlayer2 = "";
    public string joystickXML = "", joystickXMLUI = "", joystickXMLPlayer2 = "", joystickXMLPlayer2UI = "";
    public KeyboardLayoutType keyboardLayout, keyboardLayoutPlayer2;
    public List<PlayerControllersBinding> _playersControllersBinding = new List<PlayerControllersBinding>();
    public string forcedGlyphPlayer1 = "", forcedGlyphPlayer2 = "";
    public CharacterPlayed characterPlayed;

    /// <summary>
    /// These linear values are turned into decibels by ConvertAudioFloatToVolume in
    /// ApplyAudioSettings.
    /// </summary>
    public float masterVolume = 1f, musicVolume = 1f, SFXVolume = 1f, AmbienceVolume = 1f, VoiceoversVolume = 1f;

    public bool hasSavedVideoOptions;
    public int screenWidth = 1920, screenHeight = 1080;
    public bool fullScreenEnabled = true;
    public bool vsyncEnabled = true;
    public int targetFramerate = 60;
    public GraphicsQuality graphicsQuality = GraphicsQuality.HIGH;
    public bool useHalfSizeTexture;
    public bool texStreamingEnabled;
    public float memoryBudget = 512f;

    public bool hasSavedGameOptions;
    public bool hasLoadedSaveSlots;
    public string subtitleLanguage = "en";
    public float screenshakeIntensity = 1f;
    public bool vibrationEnabled = true;
    public float vibrationIntensity = 1f;
    public float textBubbleScale = 1f;
    public bool runInBackground;
    public WindowsStandalonePrimaryInputSource inputSourceUsed;
    public MapMouseControlEnabled mapMouseControlEnabled = MapMouseControlEnabled.UNDEFINED;

    public static float ConvertAudioVolumeToFloat(float volume)
    {
        // Converts decibels to a linear 0–1 value: -6 dB gives 10^(-0.3) ≈ 0.5. Anything at or
        // below -80 gives 0, and positive decibels are clamped to 1.
        return volume <= -80f ? 0f : Mathf.Clamp01(Mathf.Pow(10f, volume / 20f));
    }

    public static float ConvertAudioFloatToVolume(float value)
    {
        // Converts a linear value to decibels: 0.5 gives 20 × log10(0.5) ≈ -6.02 dB. Values at or
        // below 0.0001 give the -80 floor, which avoids log10(0).
        return value <= 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(value)) * 20f;
    }

    /// <summary>
    /// Repairs values read from a file: a null binding list, volumes outside 0–1, and a text bubble
    /// scale that is zero or negative.
    /// </summary>
    public void SetupOptionsFile()
    {
        if (_playersControllersBinding == null)
        {
            _playersControllersBinding = new List<PlayerControllersBinding>();
        }
        masterVolume = Mathf.Clamp01(masterVolume);
        musicVolume = Mathf.Clamp01(musicVolume);
        SFXVolume = Mathf.Clamp01(SFXVolume);
        AmbienceVolume = Mathf.Clamp01(AmbienceVolume);
        VoiceoversVolume = Mathf.Clamp01(VoiceoversVolume);
        if (textBubbleScale <= 0f)
        {
            textBubbleScale = 1f;
        }
        UpdateLanguage();
    }

    public void UpdateLanguage()
    {
        if (string.IsNullOrEmpty(subtitleLanguage))
        {
            subtitleLanguage = "en";
        }
        // The locale is reloaded only when it differs from the current one.
        if (Localization.CurrentLocale != subtitleLanguage)
        {
            Localization.LoadLocale(subtitleLanguage);
        }
    }

    public void ApplyVideoSettings(bool hasSavedOptions)
    {
        // The graphics quality is always applied, but the other video values are applied only when
        // options were saved, so defaults never override the current screen setup.
        GameUtil.GraphicsQualitySetting = graphicsQuality;
        if (!hasSavedOptions)
        {
            return;
        }
        Screen.SetResolution(screenWidth, screenHeight, fullScreenEnabled);
        QualitySettings.vSyncCount = vsyncEnabled ? 1 : 0;
        // With vsync on, the target frame rate is -1, the platform default, and vSyncCount paces
        // frames; with vsync off, targetFramerate is used.
        Application.targetFrameRate = vsyncEnabled ? -1 : targetFramerate;
        // A masterTextureLimit of 1 skips each texture's top mip level, which halves texture
        // resolution.
        QualitySettings.masterTextureLimit = useHalfSizeTexture ? 1 : 0;
        QualitySettings.streamingMipmapsActive = texStreamingEnabled;
        QualitySettings.streamingMipmapsMemoryBudget = memoryBudget;
    }

    public void ApplyAudioSettings()
    {
        // Nothing is applied when there is no music source to reach the mixer through.
        if (GameUtil.audioMusic == null)
        {
            return;
        }
        GameUtil.audioMusic.audioMixer.SetFloat("MasterVolume", ConvertAudioFloatToVolume(masterVolume));
        GameUtil.audioMusic.audioMixer.SetFloat("MusicVolume", ConvertAudioFloatToVolume(musicVolume));
        GameUtil.audioMusic.audioMixer.SetFloat("SFXVolume", ConvertAudioFloatToVolume(SFXVolume));
        GameUtil.audioMusic.audioMixer.SetFloat("AmbienceVolume", ConvertAudioFloatToVolume(AmbienceVolume));
        // The voice-over volume drives the mixer parameter named SubtitleVolume.
        GameUtil.audioMusic.audioMixer.SetFloat("SubtitleVolume", ConvertAudioFloatToVolume(VoiceoversVolume));
    }

    public void ApplyInputSourceSettings()
    {
        Application.runInBackground = runInBackground;
        if (GameUtil.GetPlatformType(false) == PlatformType.WINDOWS)
        {
            ReInput.configuration.windowsStandalonePrimaryInputSource = inputSourceUsed;
            // The |= turns enhanced device support on when RawInput is chosen, but never turns it
            // off.
            ReInput.configuration.enhancedDeviceSupport |= inputSourceUsed == WindowsStandalonePrimaryInputSource.RawInput;
        }
    }
}
