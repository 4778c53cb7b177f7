/*
 * Pauses the sprite animator while the renderer is off-screen and resumes it when visible.
 */
using UnityEngine;

public class DisableAnimationWhenInvisible : MonoBehaviour {

	public tk2dSpriteAnimator _animator;

	void OnBecameVisible()
	{
		_animator.enabled = true;
	}

	void OnBecameInvisible()
	{
		_animator.enabled = false;
	}

}
