/*
 * While enabled, plays the named clip on the animator whenever the behaviour manager raises an
 * event of type _behaviourEvent; other event types are ignored.
 */
using UnityEngine;

public class Tk2dPlayAnimationOnBehaviourEvent : MonoBehaviour
{
	public tk2dSpriteAnimator _animator;

	public string _animationName;

	public BehaviourManager _behaviourManager;

	public BehaviourEventType _behaviourEvent;

	private void Reset()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	private void OnEnable()
	{
		_behaviourManager.BehaviourEvent += PlayAnimation;
	}

	private void OnDisable()
	{
		_behaviourManager.BehaviourEvent -= PlayAnimation;
	}

	private void PlayAnimation(BehaviourEventType behaviourEvent)
	{
		if (_behaviourEvent == behaviourEvent)
		{
			_animator.Play(_animationName);
		}
	}
}
