/*
 * Runs the interaction for pulling a fully grown plant. After an intro animation, the character's
 * pulling clip advances while the pull button is held and rewinds while it is released. Once the
 * held time reaches the plant's realtimeToPick, the plant is picked. The pick removes the seed
 * from the grower's inventory, fires crafting and yield events, and picks a phase from how far the
 * pulling clip got. That phase sets the picking animation, the spawner for the yield and the
 * knockback. The interaction ends when that picking animation completes, or at once if there is no
 * planting data or pulling clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PullPlantInteractionResponse : InteractionResponse
{
    [Serializable]
    public struct GameplayParameters
    {
        public InputType pullButton;
    }

    [Serializable]
    public struct PullingPhase
    {
        public string pickingAnimation;
        public Vector2 knockback;
        public ItemSpawner spawner;
    }

    [Serializable]
    public struct TechnicalParameters
    {
        public PlantingMinigameGrower grower;
        public string introAnimation;
        public string pullingAnimation;
        public List<PullingPhase> phases;
    }

    public GameplayParameters _gameplay;
    public TechnicalParameters _technical;

    private ItemData _seed;
    private PlantingMinigameData _currentData;
    private tk2dSpriteAnimationClip _pullingClip;
    private bool _canPull;
    private float _currentTime;
    private float _clipFPS;
    /// <summary>
    /// Frames of the pulling clip that carry trigger events other than PlaySound. The count passed
    /// so far chooses the phase in Pick.
    /// </summary>
    private List<int> _breakpoints = new List<int>();
    private bool _pulling;

    public event Action PlantPicked;

    protected override void OnInteractionStart()
    {
        GameUtil.DynamicHintSystem.ResetHintShowOnce(HintType.PLANT_TAP_BUTTON);
        // A plant that is not fully grown ends the interaction before anything is played.
        if (_technical.grower.growingSeed.progress < 1)
        {
            InteractEnd();
            return;
        }

        _seed = _technical.grower.growingSeed.fromItem;
        _currentData = _technical.grower.growingSeed.plantingData;
        _pullingClip = interactingCharacter._animator.GetClipByName(_technical.pullingAnimation);
        // Without planting data or a pulling clip, there is no pulling to animate, so the plant is
        // picked at once.
        if (_currentData == null || _pullingClip == null)
        {
            Pick();
            return;
        }
        for (int i = 0; i < _pullingClip.frames.Length; ++i)
        {
            // The list persists between interactions. Contains stops the same frames from being
            // added twice.
            if (_pullingClip.frames[i].triggerEvent && !_pullingClip.frames[i].eventInfo.StartsWith("PlaySound")  && !_breakpoints.Contains(i))
            {
                _breakpoints.Add(i);
            }
        }

        _clipFPS = _pullingClip.fps;
        // Pulling is blocked until the intro completes. OnAnimationCompletedCallback then enables
        // it.
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompletedCallback;
        _canPull = false;
        interactingCharacter._animator.Play(_technical.introAnimation);
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }

        // Holding the button hides the tap hint and marks pulling; releasing shows the hint again.
        if (_canPull && interactingCharacter._controller.GetAction(_gameplay.pullButton))
        {
            GameUtil.DynamicHintSystem.CancelHint(HintType.PLANT_TAP_BUTTON);
            _pulling = true;
        }
        else if (_canPull && !interactingCharacter._controller.GetAction(_gameplay.pullButton))
        {
            GameUtil.DynamicHintSystem.ActivateHint(HintType.PLANT_TAP_BUTTON);
            _pulling = false;
        }

        if (_pulling && _canPull)
        {
            Pull();
        }
        else if (_canPull)
        {
            Release();
        }
    }

    /// <summary>
    /// Rewinds three times faster than Pull advances. For example, 1 second of pulling is undone in
    /// about 0.33 seconds, and time never goes below 0.
    /// </summary>
    private void Release()
    {
        _currentTime -= Time.deltaTime * 3f;
        if (_currentTime < 0)
        {
            _currentTime = 0;
        }

        // The clip is held paused at the rewound position, so it does not play forward on its own.
        interactingCharacter._animator.PlayFrom(_currentTime);
        interactingCharacter._animator.Pause();
    }
    
    private void Pull()
    {
        interactingCharacter._animator.Resume();
        _currentTime += Time.deltaTime;
        // realtimeToPick is compared with seconds of held pulling, less any time rewound by
        // Release.
        if (_currentTime >= _currentData.realtimeToPick)
        {
            Pick();
        }
        else
        {
            interactingCharacter._animator.Play(_pullingClip);
            interactingCharacter._animator.ClipFps = _clipFPS;
        }
    }

    private void Pick()
    {
        // Clearing this stops Update from calling Pull or Release again during the picking
        // animation.
        _canPull = false;

        //Communicate this item has been crafted
        if (_currentData != null)
        {
            GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(interactingCharacter, _currentData.growsInto, 1));
            GameUtil.EventManager.FireEvent(GameEventType.GARDEN_YIELD, new GenericGameEventParams(_currentData.growsInto.name));
        }

        // Taking the seed out of the grower's inventory also clears the grower's seed through its
        // ItemRemoved handler.
        _technical.grower._targetInventory.RemoveItem(_seed, 1, false);

        // Without animation data, listeners are told and the interaction ends here, with no yield
        // spawned and no knockback.
        if (_currentData == null || _pullingClip == null)
        {
            if (PlantPicked != null)
            {
                PlantPicked();
            }

            InteractEnd();
            return;
        }

        // The phase index is the number of breakpoints before the current frame, capped at the
        // last phase. For example, breakpoints at frames 4 and 9 with the animator on frame 6
        // select phase 1.
        int breakpoint = 0;
        for (int i = 0; i < _breakpoints.Count; ++i)
        {
            if (_breakpoints[i] < interactingCharacter._animator.CurrentFrame && i + 1 > breakpoint)
            {
                breakpoint = i + 1;
            }
        }

        if (breakpoint > _technical.phases.Count - 1)
        {
            breakpoint = _technical.phases.Count - 1;
        }

        interactingCharacter._animator.Play(_technical.phases[breakpoint].pickingAnimation);

        // Plants that grow into "Spirit_Stanley" spawn no yield items here.
        if (!_currentData.growsInto.name.Equals("Spirit_Stanley"))
        {
            var spawn = _currentData.@yield.GetItemDatas();
            _technical.phases[breakpoint].spawner.SpawnGroup(spawn);
        }

        if (interactingCharacter._characterType == CharacterType.Player)
        {
            var knockback = _technical.phases[breakpoint].knockback;
            // The knockback is mirrored on x when the sprite faces the other way.
            if (interactingCharacter._animator.Sprite.FlipX)
            {
                knockback.x = -knockback.x;
            }
            interactingCharacter._physicsManager.GetComponent<Rigidbody2D>().velocity = knockback;
        }

        if (PlantPicked != null)
        {
            PlantPicked();
        }
    }

    /// <summary>
    /// The intro's completion enables pulling from frame 0 of the paused pulling clip. The
    /// completion of any phase's picking animation ends the interaction.
    /// </summary>
    private void OnAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _technical.introAnimation)
        {
            if (!running)
            {
                return;
            }

            interactingCharacter._animator.PlayFromFrame(_technical.pullingAnimation, 0);
            interactingCharacter._animator.Pause();
            _canPull = true;
        }
        else
        {
            foreach (PullingPhase phase in _technical.phases)
            {
                if (phase.pickingAnimation == clip.name)
                {
                    InteractEnd();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Detaches the animation callback and resumes the animator, since Release may have left it
    /// paused. Resetting the data and held time lets the next interaction start clean.
    /// </summary>
    protected override void OnInteractionEnd()
    {
        GameUtil.DynamicHintSystem.CancelHint(HintType.PLANT_TAP_BUTTON);
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompletedCallback;
        interactingCharacter._animator.Resume();
        _currentData = null;
        _currentTime = 0;
    }
}
