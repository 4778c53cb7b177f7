/*
 * Calls ClipCat or UnclipCat, according to _clipCat, once the listed character types have raised
 * animation events. On entering, it subscribes to each interacting character whose type is in
 * _targetCharacterTypes and counts them. Each qualifying event lowers the count, and at zero or
 * below the call is made. OnStateExit removes the same subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClipCatOnAnimationEventsState : BaseWoodcuttingMinigameState
{
    public List<CharacterType> _targetCharacterTypes;

    public bool _clipCat;

    [Header("Optional")]
    public string _eventName;

    private int _waitCount;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _waitCount = 0;
        foreach (var character in multiCharacterActivity.interactingCharacters)
        {
            if (_targetCharacterTypes.Contains(character._characterType))
            {
                character._animator.AnimationEventTriggered += AnimationEventCallback;
                _waitCount++;
            }
        }
    }

    private void AnimationEventCallback(tk2dSpriteAnimator tk2dAnimator, tk2dSpriteAnimationClip clip, int frame, string name)
    {
        // With _eventName set, only events of that name count; left empty, any event counts.
        // Example: two matching characters need two events before the call.
        if (!string.IsNullOrEmpty(_eventName))
        {
            if (name == _eventName)
            {
                _waitCount--;
            }
        }
        else
        {
            _waitCount--;
        }

        if (_waitCount <= 0)
        {
            if (_clipCat)
            {
                woodcuttingMinigame.ClipCat();
            }
            else
            {
                woodcuttingMinigame.UnclipCat();
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        foreach (var character in multiCharacterActivity.interactingCharacters)
        {
            if (_targetCharacterTypes.Contains(character._characterType))
            {
                character._animator.AnimationEventTriggered -= AnimationEventCallback;
            }
        }
    }
}
