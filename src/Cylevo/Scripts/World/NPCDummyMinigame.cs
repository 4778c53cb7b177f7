/*
 * Runs an NPC's unattended crafting activity. Interaction start plays the transition or busy
 * animation, picks a transformation the character's inventory can pay for, and hooks the day
 * schedule's hour-elapsed callback, which, once the transformation's randomly drawn wait has
 * passed in game time, swaps its input items for its created items and picks the next one. The
 * activity ends when nothing is affordable or the configured stop event fires, optionally through
 * an end animation whose completion calls InteractEnd. The flag set by EndInteraction tells
 * OnInteractionEnd that unhooking and the end animation are already handled.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCDummyMinigame : InteractionResponse
{
    public string _transitionInAnimation;
    public string _busyAnimation;
    public string _endAnimation;
    public GameEventType _stopActivityEvent;

    public NPCMinigameTransformationTable _transformationTable;
    /// <summary>
    /// Game time when the current transformation was chosen and the wait drawn for it;
    /// CheckCreateItem compares their difference.
    /// </summary>
    protected float _timeStarted;
    protected float _timeToWait;
    protected NPCDummyTransformation _currrentTransformation;
    protected bool _interactionEndCalled;

    /// <summary>
    /// The animation handler is attached before any early EndInteraction, so a played end animation
    /// still reaches AnimationFinished and calls InteractEnd.
    /// </summary>
    protected override void OnInteractionStart()
    {
        GameUtil.EventManager.SubscribeToEvent(_stopActivityEvent, StopActivity);
        interactingCharacter._animator.AnimationCompleted += AnimationFinished;
        if (!CanCraftSomething())
        {
            EndInteraction();
            return;
        }

        if (interactingCharacter == null)
        {
            InteractEnd();
        }

        // With a transition clip, busy starts only when AnimationFinished sees the transition
        // complete; without one, busy plays right away.
        if (!string.IsNullOrEmpty(_transitionInAnimation))
        {
            interactingCharacter._animator.Play(_transitionInAnimation);
        }
        else if (!string.IsNullOrEmpty(_busyAnimation))
        {
            interactingCharacter._animator.Play(_busyAnimation);
        }

        FindNextTransformation();
        GameUtil.DayScheduleManager.OnHourElapsed += CheckCreateItem;
    }

    void StopActivity(GameEventType gameEvent, IGameEventParams eventParams)
    {
        var agendaCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
        if (agendaCondition != null)
        {
            agendaCondition.UpdateCondition(); // To prevent another Interaction start immediately after UI fade for this activity. We give him/her another activity with the Cooldown condition.
        }

        EndInteraction();
    }

    /// <summary>
    /// Routes by clip name: transition end switches to the busy clip, end clip completion finishes
    /// the interaction, and any other clip is ignored.
    /// </summary>
    public void AnimationFinished(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _transitionInAnimation)
        {
            if (!string.IsNullOrEmpty(_busyAnimation))
            {
                interactingCharacter._animator.Play(_busyAnimation);
            }
            return;
        }
        else if (clip.name == _endAnimation)
        {
            InteractEnd();
        }
        return;
    }

    /// <summary>
    /// When an end clip is set and a character is present, InteractEnd is deferred until that clip
    /// completes; otherwise it is called at once.
    /// </summary>
    public void EndInteraction()
    {
        if (interactingCharacter != null)
        {
            var agendaCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
            if (agendaCondition != null)
            {
                agendaCondition.UpdateCondition(); // To prevent another Interaction start immediately after UI fade for this activity. We give him/her another activity with the Cooldown condition.
            }
        }

        _interactionEndCalled = true;
        GameUtil.DayScheduleManager.OnHourElapsed -= CheckCreateItem;
        if (!string.IsNullOrEmpty(_endAnimation) && interactingCharacter != null)
        {
            interactingCharacter._animator.Play(_endAnimation);
        }
        else
        {
            InteractEnd();
        }
    }

    /// <summary>
    /// Resets per-interaction state so the component can be reused; the hour unhook and end clip
    /// here run only when EndInteraction was not the path taken.
    /// </summary>
    protected override void OnInteractionEnd()
    {
        if(_interactionEndCalled == false)
        {
            GameUtil.DayScheduleManager.OnHourElapsed -= CheckCreateItem;
            if (!string.IsNullOrEmpty(_endAnimation) && interactingCharacter != null)
            {
                interactingCharacter._animator.Play(_endAnimation);
            }
        }

        _timeToWait = 0.0f;
        _currrentTransformation = null;
        if (interactingCharacter != null)
        {
            interactingCharacter._animator.AnimationCompleted -= AnimationFinished;
        }
        GameUtil.EventManager.UnsubscribeToEvent(_stopActivityEvent, StopActivity);
        _interactionEndCalled = false;
    }
    /// <summary>
    /// Falls back to the interacting character and returns true as soon as any table entry's input
    /// quantity is in that inventory.
    /// </summary>
    public bool CanCraftSomething(Character character = null)
    {
        character = character ?? interactingCharacter;
        if (character == null)
        {
            return false;
        }
        foreach (NPCDummyTransformation transformation in _transformationTable._table)
        {
            if (character._inventory.HasItemQuantity(transformation.itemIn.Item, (int)transformation.itemIn.Quantity))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Example: picked at game time 100 with a wait of 30, a check at 120 does nothing and one at
    /// 130 crafts. The inventory is checked again before removing items, and a new transformation
    /// is picked even when the swap was skipped.
    /// </summary>
    public void CheckCreateItem(int time)
    {
        if (_currrentTransformation == null)
        {
            FindNextTransformation();
            return;
        }
        if (GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - _timeStarted >= _timeToWait)
        {
            if (interactingCharacter._inventory.HasItemQuantity(_currrentTransformation.itemIn.Item, (int)_currrentTransformation.itemIn.Quantity))
            {
                interactingCharacter._inventory.RemoveItem(_currrentTransformation.itemIn);
                foreach (ItemData data in _currrentTransformation.itemCreated.GetItemDatas())
                {
                    interactingCharacter._inventory.AddItem(data);
                }
            }
            FindNextTransformation();
        }
    }
    /// <summary>
    /// Keeps the first affordable entry in table order and draws a fresh wait from its range; when
    /// none is affordable the interaction is ended.
    /// </summary>
    public void FindNextTransformation()
    {
        List<NPCDummyTransformation> availableTransformation = _transformationTable._table.FindAll((NPCDummyTransformation t) => 
        {
            return interactingCharacter._inventory.HasItemQuantity(t.itemIn.Item, t.itemIn.Quantity);
        });
        if (availableTransformation != null &&
            availableTransformation.Count > 0)
        {
            foreach(NPCDummyTransformation transformation in availableTransformation)
            {
                if (interactingCharacter._inventory.HasItemQuantity(transformation.itemIn.Item, (int)transformation.itemIn.Quantity))
                {
                    _currrentTransformation = transformation;
                    _timeToWait = transformation.gameTimeWait.random;
                    _timeStarted = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
                    return;
                }
            }
        }
        else
        {
            EndInteraction();
        }
    }
}
