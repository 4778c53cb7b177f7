/*
 * Extends the UI toggle so that its color tint, sprite swap and sounds come from one transition
 * data asset. It invokes separate events when switched on and off, and forwards cancel to the
 * nearest back handler above it. Sounds play through the pause screen's audio manager when one
 * exists and are skipped otherwise. Value-change sounds are muted just after the toggle is
 * enabled, so state set during setup stays silent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseToggle : Toggle, ICancelHandler
{
    public UnityEvent _activated;
    public UnityEvent _disactivated;

    //Transition Stuff
    public ButtonData _transitionData;

    protected string _selectSound;
    protected string _submitSound;
    protected string _cycleSound;
    protected string _cancelSound;


    /// <summary>
    /// Real time of the last enable; OnValueChanged compares against it to mute changes in the
    /// first 0.2 seconds.
    /// </summary>
    protected float _enableTime;

    // Used to report to the back handler if this menu is closing
    private BackEventHandler _handler;
    private AudioManager _audioManager;

    protected override void Start()
    {
        base.Start();
        // Copies the transition mode, colors and sprites from the shared data onto the toggle, so
        // every toggle using that data looks alike.
        transition = _transitionData.transition;
        _selectSound = _transitionData.selectSound;
        _submitSound = _transitionData.actionSound;
        _cycleSound = _transitionData.cycleSound;
        _cancelSound = _transitionData.cancelSound;
        ColorBlock colors = new ColorBlock
        {
            normalColor = _transitionData.normalColor,
            highlightedColor = _transitionData.highlightedColor,
            pressedColor = _transitionData.pressedColor,
            disabledColor = _transitionData.disabledColor,
            selectedColor = _transitionData.selectedColor,
            colorMultiplier = _transitionData.colorMultiplier,
            fadeDuration = _transitionData.fadeDuration,
        };

        this.colors = colors;

        SpriteState spriteState = new SpriteState
        {
            highlightedSprite = _transitionData.highlightedSprite,
            pressedSprite = _transitionData.pressedSprite,
            disabledSprite = _transitionData.disabledSprite
        };

        this.spriteState = spriteState;

        // Looked up in the parents once in Start; without a handler, OnCancel does nothing.
        _handler=GetComponentInParent<BackEventHandler>();

        // Without a pause screen the audio manager stays null, and every sound call is skipped
        // through the null-conditional.
        if (PauseScreen.GetInstance())
        {
            _audioManager = PauseScreen.GetInstance()._audioManager;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _enableTime = Time.realtimeSinceStartup;
        // Added here and removed in OnDisable, so repeated enable cycles never stack listeners.
        onValueChanged.AddListener(OnValueChanged);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        onValueChanged.RemoveListener(OnValueChanged);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        Color color;
        color = new Color();

        Sprite newSprite = null;
        switch (state)
        {
            case SelectionState.Normal:
                color = _transitionData.normalColor;
                newSprite = _transitionData.normalSprite;
                break;
            case SelectionState.Highlighted:
                color = _transitionData.highlightedColor;
                newSprite = _transitionData.highlightedSprite;
                break;
            case SelectionState.Disabled:
                color = _transitionData.disabledColor;
                newSprite = _transitionData.disabledSprite;
                break;
            case SelectionState.Pressed:
                color = _transitionData.pressedColor;
                newSprite = _transitionData.pressedSprite;
                break;
            case SelectionState.Selected:
                color = _transitionData.selectedColor;
                newSprite = _transitionData.selectedSprite;
                break;
        }

        // Applies the chosen color or sprite directly to the target graphic after the base
        // transition; sprite swap only takes effect when the target is an Image.
        switch (_transitionData.transition)
        {
            case Transition.ColorTint:
                targetGraphic.color = color;
                break;
            case Transition.SpriteSwap:
                if (targetGraphic is Image)
                {
                    (targetGraphic as Image).sprite = newSprite;
                }
                break;
        }

        // The component disables itself while in the disabled state and enables itself for every
        // other state.
        enabled = (state != SelectionState.Disabled);
    }

    private void OnValueChanged(bool value)
    {
        if (value)
        {
            _activated.Invoke();
            // Example: enabled at 10.0 s, a change at 10.1 s is silent and one at 10.3 s plays the
            // select sound.
            if ((Time.realtimeSinceStartup-_enableTime)>0.2f)
            {
                _audioManager?.PlaySound(_selectSound);
            }
        }
        else
        {
            _disactivated.Invoke();
            if ((Time.realtimeSinceStartup - _enableTime) > 0.2f)
            {
                _audioManager?.PlaySound(_cancelSound);
            }
        }
    }

    public void OnCancel(BaseEventData eventData)
    {
        // Cancel is handed to the back handler, and its sound played, only when a handler was
        // found.
        if (_handler)
        {
            _handler.Cancel(eventData);
            _audioManager?.PlaySound(_cancelSound);
        }
    }

    /// <summary>
    /// Invoked through ActionDelegateOverride after the base selection handling runs.
    /// </summary>
    public ActionDelegate<Action> OnSelected = new ActionDelegate<Action>();
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        ActionDelegateOverride.Invoke(OnSelected);
    }


}
