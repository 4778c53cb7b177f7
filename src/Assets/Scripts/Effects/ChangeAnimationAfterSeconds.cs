/*
 * Plays a chosen tk2d animation once a set delay has passed since the component was last enabled.
 */
using UnityEngine;
using System.Collections;

public class ChangeAnimationAfterSeconds : MonoBehaviour {
	public tk2dSpriteAnimator _animator;
	public string _newAnimation;
	public float _timeToWait = 3;
	
	private float _startTime;
	
	// Use this for initialization
	public void OnEnable () {
		_startTime = Time.time;
		StartCoroutine( ChangeAnimationOverTime() );
	}
	
	IEnumerator ChangeAnimationOverTime() {
		while( true ) {
			// Once the delay has elapsed, Play is called again on every later frame.
			if( Time.time - _startTime >= _timeToWait ) {
				_animator.Play( _newAnimation );
			}
			yield return null;
		}
	}
}
