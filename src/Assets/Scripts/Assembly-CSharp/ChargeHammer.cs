/*
 * An animator state that plays a charge clip on the interacting character and times the hammer
 * swing. The timer starts either on entry or when the character reaches a chosen frame. Each
 * update writes swingTime and swingProgress to the workstation. The success trigger fires once the
 * interact input is released, and any required minimum frame has been reached.
 */
using System;
using UnityEngine;
using Rewired;
using Sirenix.OdinInspector;

public class ChargeHammer : BaseWorkstationState
{
	public String _successTrigger;
	public String _clipName;
	public int _fromFrame;
	[Tooltip("If false, will start timer at 0")]
	public bool _startTimerAtSpecificFrame;
	public int _frameToStartTimer;

	public bool _stayInStateUntilAnimationAtFrame;
	public int _minimumFrameToStayInAnimation;
	float _startTime;

	tk2dSpriteAnimationClip _clip;
	private bool _timerStarted;

	bool _canLeaveState = true;
	public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		// While the minimum frame has not been reached, releasing interact does not leave the
		// state; OnStateUpdate clears this lock.
		if(_stayInStateUntilAnimationAtFrame) {
			_canLeaveState = false;
		}
		
		// The time is zeroed on entry, so it reads 0 until the timer starts.
		workstation.swingTime = 0;
		_timerStarted = false;

		if (!_startTimerAtSpecificFrame)
		{
			// Start now at the beginning
			_startTime = Time.time;
			_timerStarted = true;
		}

		_clip = interactionResponse.interactingCharacter._animator.GetClipByName(_clipName);

        interactionResponse.interactingCharacter._animator.Stop();
        interactionResponse.interactingCharacter._animator.PlayFromFrame(_clip, _fromFrame);

		// Duration in seconds is the frame count over the frame rate, e.g. 24 frames at 12 fps
		// give 2 seconds.
		workstation.swingDuration = _clip.frames.Length / _clip.fps;

		// A trigger left set from an earlier pass would otherwise make the animator leave this
		// state at once.
		animator.ResetTrigger(_successTrigger);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
        // The start needs CurrentFrame to equal _frameToStartTimer on some update; until then
        // swingTime stays at the 0 set on entry.
        if (!_timerStarted && _startTimerAtSpecificFrame &&
            interactionResponse.interactingCharacter._animator.CurrentFrame == _frameToStartTimer)
        {
            _startTime = Time.time;
            _timerStarted = true;
        }

		if (_timerStarted) {
			workstation.swingTime = Time.time - _startTime;
            // E.g. 1 second into a 2 second swing gives 0.5; holding past the clip length pushes
            // the value above 1.
            workstation.swingProgress = workstation.swingTime / workstation.swingDuration;
        }

		if (!_canLeaveState && _stayInStateUntilAnimationAtFrame &&
			interactionResponse.interactingCharacter._animator.CurrentFrame >= _minimumFrameToStayInAnimation) {
			_canLeaveState = true;
		}

        if (!workstation.interactingCharacter._controller.GetAction(InputType.INTERACT) && _canLeaveState) {
			animator.SetTrigger(_successTrigger);
        }
	}
}
