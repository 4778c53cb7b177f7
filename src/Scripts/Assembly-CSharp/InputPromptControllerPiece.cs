/*
 * Stores per-input prompt settings (text and visibility) for the InputPromptUI pieces tied to one
 * focus piece. SetSettings stores a setting, broadcasts it through SettingsChanged, and forces an
 * immediate layout rebuild of the listed transforms so resized prompts reflow in the same frame.
 * Prompts with no stored setting fall back to defaultToOn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InputPromptControllerPiece : UIFocusPiece
{
    public class InputPromptSetting
    {
        public string promptText;
        public bool visible = true;
    }

    public ActionDelegate<Action<InputType, InputPromptSetting>> SettingsChanged = new ActionDelegate<Action<InputType, InputPromptSetting>>();
    public List<RectTransform> forceRebuildLayoutOnPromptChange = new List<RectTransform>();
    public bool defaultToOn = false;

    private Dictionary<InputType, InputPromptSetting> _settings = new Dictionary<InputType, InputPromptSetting>();

    public InputPromptSetting GetSettings(InputType input)
    {
        // Returns null for inputs that have no setting, which prompts treat as having no override.
        if (_settings.ContainsKey(input))
        {
            return _settings[input];
        }
        return null;
    }

    public void SetSettings(InputType input, InputPromptSetting settings)
    {
        // Replaces any earlier setting for this input.
        _settings[input] = settings;
        SettingsChanged.Invoke(input, settings);
        foreach (RectTransform rt in forceRebuildLayoutOnPromptChange)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }

    protected override void OnShown()
    {
        // Rebuilds layout on show so containers match the current prompt sizes.
        foreach (RectTransform rt in forceRebuildLayoutOnPromptChange)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }

    public void ResetSettings()
    {
        // No SettingsChanged is raised, so visible prompts keep their state until the next focus
        // or setting change.
        _settings.Clear();
    }
}
