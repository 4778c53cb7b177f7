/*
 * Extends the NPC dummy minigame with two bellows animated alongside the character. When the
 * character's busy clip starts, the configured pump clips play on both bellows; a BellowDown
 * animation event starts the blow effect and marks the bellow as down, BellowUp clears the mark,
 * and completion of the busy clip ends the interaction. On end, if the current transformation is
 * still affordable it is crafted once more, then both bellows stop and one plays the up clip,
 * whose completion parks both at the first frame of the activate clip.
 */
using UnityEngine;

public class SmelterNpcDummyMinigame : NPCDummyMinigame
{
    public FX_SmelterVFXController _smelterVFXController;
    public tk2dSpriteAnimator _bellowLeftAnimator;
    public tk2dSpriteAnimator _bellowRightAnimator;
    public string _airPumpLeftAnimation;
    public string _airPumpRightAnimation;

    private const string _airPumpUp = "AirPump_Up";

    private bool _bellowDown;

    protected override void OnInteractionStart()
    {
        _bellowDown = false;
        interactingCharacter._animator.AnimationEventTriggered += OnAnimationEvent;
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompleted;
        interactingCharacter._animator.NewAnimationStarted += NewAnimationStarted;
        // A transformation is picked before the base start runs; the base start picks again after
        // its own checks.
        FindNextTransformation();

        base.OnInteractionStart();
    }

    protected override void OnInteractionEnd()
    {
        if (CanCraftSomething() && interactingCharacter._inventory.HasItemQuantity(_currrentTransformation.itemIn.Item, (int)_currrentTransformation.itemIn.Quantity))
        {
            interactingCharacter._inventory.RemoveItem(_currrentTransformation.itemIn);
            foreach (ItemData data in _currrentTransformation.itemCreated.GetItemDatas())
            {
                interactingCharacter._inventory.AddItem(data);
            }

        }
        interactingCharacter._animator.AnimationEventTriggered -= OnAnimationEvent;
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompleted;
        _bellowLeftAnimator.Stop();
        _bellowRightAnimator.Stop();
        // The up clip goes to the left bellow when the last event was BellowDown, otherwise to the
        // right.
        if (_bellowDown)
        {
            _bellowLeftAnimator.Play(_airPumpUp);
        }
        else
        {
            _bellowRightAnimator.Play(_airPumpUp);
        }
        base.OnInteractionEnd();
    }
    public void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == this._busyAnimation)
        {
            this.InteractEnd();
        }
        else if (clip.name == _airPumpUp)
        {
            _bellowLeftAnimator.Play("AirPump_Activate");
            _bellowLeftAnimator.Stop();
            _bellowLeftAnimator.SetFrame(0);

            _bellowRightAnimator.Play("AirPump_Activate");
            _bellowRightAnimator.SetFrame(0);
            _bellowRightAnimator.Stop();
        }
    }
    public void OnAnimationEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame, string eventInfo)
    {
        if (eventInfo == "BellowDown")
        {
            _smelterVFXController.StartBellowBlow();
            _bellowDown = true;
        }
        else if (eventInfo == "BellowUp")
        {
            _bellowDown = false;
        }
    }

    /// <summary>
    /// Pump clips restart from frame 0 every time the busy clip begins, and only when a name is
    /// configured.
    /// </summary>
    public void NewAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == this._busyAnimation)
        {
            if (!string.IsNullOrEmpty(_airPumpLeftAnimation))
            {
                _bellowLeftAnimator.PlayFromFrame(_airPumpLeftAnimation, 0);
                _bellowLeftAnimator.Resume();
            }
            if (!string.IsNullOrEmpty(_airPumpRightAnimation))
            {
                _bellowRightAnimator.PlayFromFrame(_airPumpRightAnimation, 0);
                _bellowRightAnimator.Resume();
            }
        }
    }
}
