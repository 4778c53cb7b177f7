/*
 * Puts a character to sleep and wakes them. Inside a daily time window Update shows _interact.
 * StartSleep fades in, then speeds up the day schedule, registers a boat speed modifier and jumps
 * the clock. StopSleep undoes the speed-ups, teleports the current spirits and fades out.
 * PlayWakeUpAnimation then waits for a "CanEnd" event, after which any movement input returns
 * animation control. OnDisable undoes the input, time and boat changes so none outlive this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SleepInteraction : MonoBehaviour, IBoatSpeedModifier
{
    public GameObject _interact;
    public GameObject _stopSleepSequence;
    public GameObject _dummyInteraction;
    public InputInteraction _interactionTrigger;
    public LastInteractingCharacterTarget _target;
    public string _sleepAnimation;
    public string _wakeUpAnimation;
    /// <summary>
    /// Compared with the day schedule's looping time; the window may wrap past the end of the loop
    /// (see Update).
    /// </summary>
    public float _minSleepStartTime;
    public float _maxSleepEndTime;
    /// <summary>
    /// Target of the clock jump made after the fade-in.
    /// </summary>
    public float _skipToTime = 6f;
    public float _speedUpTimeModifier;
    public float _speedUpBoatModifier;

    /// <summary>
    /// Exposed through IBoatSpeedModifier; registered only from the end of the fade-in until
    /// StopSleep or OnDisable.
    /// </summary>
    public float boatSpeedModifier => _speedUpBoatModifier;

    public UseSpawnPoint _useSpawnPoint;
    public FadeEverything _fadeIn;
    public FadeEverything _fadeOut;

    bool _sleepStarted;
    Character _character;

    /// <summary>
    /// Set by the wake-up clip's CanEnd event; while true, Update ends the wake-up as soon as
    /// movement input arrives.
    /// </summary>
    bool _canEndWakeUpAnimation;
    /// <summary>
    /// True from PlaySleepAnimation until the wake-up ends. Keeps _interact shown outside the
    /// window, and lets the window closing trigger the stop sequence.
    /// </summary>
    bool _waitingForEndOfAnimation;
    private void Update()
    {
        bool isInSleepTime, isAfterMinSleep, isBeforeMaxSleep, is_TEMP_InEvent;

        float looping = GameUtil.DayScheduleManager.loopingTime;
        isAfterMinSleep = looping >= _minSleepStartTime;
        isBeforeMaxSleep = looping < _maxSleepEndTime;
        // The OR lets the window wrap: with min 20 and max 6, looping times 22 and 3 are inside
        // and 12 is not.
        isInSleepTime = isAfterMinSleep || isBeforeMaxSleep;

        is_TEMP_InEvent = GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IN_EVENT);

        if (isInSleepTime && !is_TEMP_InEvent)
        {
            _interact.SetActive(true);
        }
        else if (!_waitingForEndOfAnimation)
        {
            _interact.SetActive(false);
        }
        else
        if (_sleepStarted)
        {
            // Reached outside the window, or during an event, while still asleep. It activates the
            // stop sequence once, and clearing _sleepStarted stops it repeating next frame.
            _stopSleepSequence.SetActive(true);
            _sleepStarted = false;
        }


        if (_sleepStarted)
        {
            if (CanInterruptSleep())
            {
                _stopSleepSequence.SetActive(true);
            }
        }


        if (_canEndWakeUpAnimation)
        {
            Vector2 newDirection = GameUtil.MainPlayerController.
                GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL);

            // In coop, movement by either the main player or the cat ends the wake-up; otherwise
            // only the main player's input counts.
            if (GameUtil.CoopMode)
            {
                Vector2 catDirection = GameUtil.CatCharacter._controller.
                GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL);

                if (newDirection != Vector2.zero || catDirection != Vector2.zero)
                {
                    _character._behaviourManager.ReturnControlOfAnimation();
                    _dummyInteraction.SetActive(false);
                    _interactionTrigger.StopInteraction();
                    _interact.SetActive(false);
                    _canEndWakeUpAnimation = false;
                    _waitingForEndOfAnimation = false;
                }
            }
            else
            {
                if (newDirection != Vector2.zero)
                {
                    _character._behaviourManager.ReturnControlOfAnimation();
                    _dummyInteraction.SetActive(false);
                    _interactionTrigger.StopInteraction();
                    _interact.SetActive(false);
                    _canEndWakeUpAnimation = false;
                    _waitingForEndOfAnimation = false;
                }
            }
        }
    }

    private bool CanInterruptSleep()
    {
        return false;
    }

    public void PlaySleepAnimation()
    {
        _waitingForEndOfAnimation = true;

        _character = _target.GetClosestTarget(transform, float.MaxValue).GetComponent<Character>();
        // An additional player is swapped for the main player character, so the main character is
        // the one animated.
        if(_character._characterType == CharacterType.AdditionalPlayer)
        {
            _character = GameUtil.PlayerCharacter;
        }
        _character._behaviourManager.TakeControlOfAnimation();

        if (_character != null && _sleepAnimation != "")
        {
            _character._animator.Play(_sleepAnimation);
        }

        GameUtil.EventManager.FireEvent(GameEventType.STELLA_SLEEP_STARTED, null);

    }

    public void PlayWakeUpAnimation()
    {
        _canEndWakeUpAnimation = false;
        // Subscribing before Play means the wake-up clip's CanEnd event is caught; the handler
        // unsubscribes itself once it fires.
        _character._animator.AnimationEventTriggered += OnAnimationEvent;

        if (_character != null && _wakeUpAnimation != "")
        {
            _character._animator.Play(_wakeUpAnimation);
        }

        GameUtil.EventManager.FireEvent(GameEventType.STELLA_SLEEP_ENDED, null);

    }

    public void OnAnimationEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame, string name)
    {
        // Other clips and event names are ignored, so the handler stays subscribed until the
        // wake-up clip reaches its CanEnd frame.
        if (clip.name == _wakeUpAnimation && name.Equals("CanEnd"))
        {
            _canEndWakeUpAnimation = true;
            if (_character != null)
            {
                _character._animator.AnimationEventTriggered -= OnAnimationEvent;
            }
            
        }
    }

    private void OnDisable()
    {


        StopAllCoroutines();
        GameUtil.Input.EnableAllPlayersInput(CategoryType.UI);
        GameUtil.DayScheduleManager.modifier = 1;
        GameUtil.BoatMovementManager.RemoveBoatSpeedModifier(this);
        if(_character != null)
        {
            _character._behaviourManager.ReturnControlOfAnimation();
        }
    }

    public void StartSleep()
    {
        // Cancels a pending fade-out Transition so it cannot reset the NPC after the new sleep
        // begins.
        StopAllCoroutines();
        _sleepStarted = true;
        GameUtil.Input.DisableAllPlayersInput(CategoryType.UI);
        StartCoroutine(Transition(_fadeIn, true));
    }

    IEnumerator Transition(SequentiableBehaviour transition, bool transitionIn)
    {
        transition.gameObject.SetActive(true);
        yield return new WaitForSequentiableEnd(transition);
        transition.gameObject.SetActive(false);

        if (transitionIn)
        {
            GameUtil.DayScheduleManager.modifier = _speedUpTimeModifier;
            // Adds the length of the range from the current looping time to _skipToTime onto the
            // current time.
            GameUtil.DayScheduleManager._currentTime += GameUtil.DayScheduleManager.GetTimeRangeLength(
                GameUtil.DayScheduleManager.loopingTime, _skipToTime);
            GameUtil.BoatMovementManager.AddBoatSpeedModifier(this);
        }

        if(!transitionIn)
        {
            //If cat is hedgehog, reinitialize NPC 
            if(!GameUtil.CatCharacter._controller.IsPlayerControlled())
            {
                NPCController npc = GameUtil.CatCharacter._controller.GetComponentInChildren<NPCController>();
                if(npc == null)
                {
                    Debug.LogError("This line has failed because we changed the fundamental structure of the cat", gameObject);
                }
                else
                {
                    // Toggling enabled off and on makes Unity run the NPC controller's OnDisable
                    // and OnEnable again.
                    npc.enabled = false;
                    npc.enabled = true;
                }
            }
        }
    }

    public void StopSleep()
    {
        StopAllCoroutines();
        GameUtil.Input.EnableAllPlayersInput(CategoryType.UI);
        GameUtil.DayScheduleManager.modifier = 1;
        GameUtil.BoatMovementManager.RemoveBoatSpeedModifier(this);

        if(_character != null)
        {
            // Control is taken here so Idle plays; Update returns it once the wake-up ends and
            // input arrives.
            _character._behaviourManager.TakeControlOfAnimation();
            _character._animator.Play("Idle");
        }

        foreach (SpiritType spirit in SpiritsStateManager.GetInstance().GetCurrentSpirits())
        {
            SpiritManager spiritManager = GameUtil.GetSpiritManager(spirit);
            if (spiritManager != null)
            {
                GameObject spiritGameObject = spiritManager.gameObject;
                if (spiritGameObject != null)
                {
                    // The single UseSpawnPoint is reused for each current spirit by reassigning
                    // its target before each teleport.
                    _useSpawnPoint._target = spiritGameObject;
                    _useSpawnPoint.TeleportToSpawnPoint();
                }
            }
        }


        StartCoroutine(Transition(_fadeOut, false));
    }

}
