/*
 * Displays the glyph and label for one mapped input and keeps them in sync with an
 * InputPromptControllerPiece. In Init the piece subscribes to the controller's focus, focus-lost
 * and settings events. On focus it also listens to controller-manager events, refreshes the glyph,
 * and applies the stored setting or defaultToOn. On focus loss it unsubscribes and hides.
 * overrideVisible forces the prompt visible after any setting is applied.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;
using Rewired;

/// <summary>
/// Component used to show a mapped control prompt in the UI 
/// </summary>
public class InputPromptUI : UIPiece
{
    public Image buttonIcon;
    public TextMeshProUGUI text;
    public TextMeshProUGUI optionalKeyText;
    public List<TextMeshProUGUI> alternateTexts = new List<TextMeshProUGUI>();
    public InputPromptControllerPiece promptController;
    public bool overrideVisible = false;
    public InputType input;
    public AxisRange axisRange;
    public int mapCategory = 0;
    public UnityEvent PieceFocused;
    public float largerMinWidth = 60f;

    private LayoutElement buttonLayout;
    private float originalMinWidth;

    protected override void Init()
    {
        base.Init();

        buttonLayout = buttonIcon.GetComponent<LayoutElement>();
        // Keeps the layout's designed width so normal glyphs can restore it after a wide keyboard
        // glyph.
        originalMinWidth = buttonLayout.minWidth;

        promptController.PieceFocused += ControllerFocusedCallback;
        promptController.PieceFocusLost += ControllerFocusLostCallback;
        promptController.SettingsChanged += PromptSettingsChangedCallback;

        // The controller may already be focused when Init runs, so the focus handling is applied
        // now.
        if (promptController.focused)
        {
            ControllerFocusedCallback(promptController.activeController);
        }
        else
        {
            Hide();
        }
    }

    void PromptSettingsChangedCallback(InputType type, InputPromptControllerPiece.InputPromptSetting setting)
    {
        if (type == input)
        {
            // A setting with visible false does not hide a prompt that is already shown. Only a
            // null setting hides it.
            if (setting != null)
            {
                if (setting.visible)
                    Show();

                if (setting.promptText != null)
                {
                    // The same label is copied to every alternate text, skipping null entries.
                    text.text = setting.promptText;
                    foreach (var otherText in alternateTexts)
                    {
                        if (otherText != null)
                            otherText.text = setting.promptText;
                    }
                }
            }
            else if (!overrideVisible)
            {
                Hide();
            }

            // Checked last so it overrides the hide caused by a null setting.
            if (overrideVisible)
                Show();
        }
    }

    void ControllerFocusedCallback(BaseController controller)
    {
        // These are subscribed only while focused and removed in ControllerFocusLostCallback.
        GameUtil.ControllersManager.AssignedControllerToPlayerZero += OnControllerConnected;
        GameUtil.ControllersManager.ControllerAssignationChanged += ControllerAssignationChanged;
        GameUtil.ControllersManager.ControllerBindingsChanged += ControllerBindingsChanged;

        var pc = controller as PlayerController;
        // For a controller that is not a PlayerController, this returns after subscribing. Text
        // and visibility are not updated and PieceFocused is not raised.
        if (pc == null) { return; }

        UpdateText(pc);

        var settings = promptController.GetSettings(input);
        if (settings != null)
        {
            if (settings.visible)
                Show();

            if (settings.promptText != null)
            {
                text.text = settings.promptText;
                foreach (var otherText in alternateTexts)
                {
                    if (otherText != null)
                        otherText.text = settings.promptText;
                }
            }
        }
        else
        {
            // With no stored setting, defaultToOn decides visibility.
            if (promptController.defaultToOn)
                Show();
            else
                Hide();
        }

        if (overrideVisible)
            Show();

        // Raised after visibility and text have been applied.
        PieceFocused?.Invoke();
    }

    void ControllerFocusLostCallback()
    {
        GameUtil.ControllersManager.AssignedControllerToPlayerZero -= OnControllerConnected;
        GameUtil.ControllersManager.ControllerAssignationChanged -= ControllerAssignationChanged;
        GameUtil.ControllersManager.ControllerBindingsChanged -= ControllerBindingsChanged;

        Hide();
    }

    public void SetPrompt(PlayerController controller, InputType input, string name)
    {
        UpdateText(controller);

        // A null name leaves the current label and changes only the glyph.
        if (text != null && name != null)
        {
            text.text = name;
            foreach (var otherText in alternateTexts)
            {
                if (otherText != null)
                    otherText.text = name;
            }
        }
    }

    public void SetPrompt(PlayerController controller, InputType input)
    {
        SetPrompt(controller, input, null);
    }

    private void UpdateText(PlayerController pc)
    {
        if (buttonIcon != null)
        {
            var glyph = GetGlyph(pc);
            if (glyph != null)
            {
                buttonIcon.sprite = glyph.sprite;

                // Wide keyboard glyphs get largerMinWidth. Every other glyph restores the width
                // captured in Init.
                if (glyph.bigKeyboardSprite)
                {
                    buttonLayout.minWidth = largerMinWidth;
                }
                else
                {
                    buttonLayout.minWidth = originalMinWidth;
                }

                // Unity object truthiness: false when the text is unassigned or destroyed.
                if (optionalKeyText)
                {
                    optionalKeyText.text = glyph.keyboardLetter;
                }
            }
            else
            {
                // With no glyph the sprite is cleared rather than left stale.
                buttonIcon.sprite = null;
            }
        }
    }

    private GlyphsManager.Glyph GetGlyph(PlayerController pc)
    {
        if (GameUtil.GlyphsManager == null)
        {
            return null;
        }
        // Uses player 0 when pc is null. Any range other than Full asks for a split axis glyph,
        // with Pole.Negative only for the Negative range. Example: Positive gives split true with
        // Pole.Positive, and Full gives split false with Pole.Positive.
        var result = GameUtil.GlyphsManager.GetGlyph((pc != null) ? pc._playerId : 0, input, axisRange, axisRange != AxisRange.Full, (axisRange == AxisRange.Negative) ? Pole.Negative : Pole.Positive, mapCategory);

        if (result == null)
        {
            // Try for the other polar direction version of an axis
            result = GameUtil.GlyphsManager.GetGlyph((pc != null) ? pc._playerId : 0, input, axisRange, false, Pole.Positive, mapCategory);
        }
        return result;
    }

    private void ControllerAssignationChanged()
    {
        // Both the assignment and binding events reuse OnControllerConnected, passing null
        // arguments, which it does not read.
        OnControllerConnected(null);
    }

    private void ControllerBindingsChanged()
    {
        OnControllerConnected(null);
    }

    private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        if (promptController.activeController != null)
        {
            // The cast can give null, and UpdateText then looks up glyphs for player 0.
            PlayerController pc = promptController.activeController as PlayerController;
            UpdateText(pc);
        }
    }
}
