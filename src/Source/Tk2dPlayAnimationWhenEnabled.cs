/*
 * On enable, restarts the animator from frame 0. It plays either its default clip or a clip id
 * picked at random from _animations. It can also multiply the clip frame rate by a random factor
 * between _minSpeed and _maxSpeed.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class Tk2dPlayAnimationWhenEnabled : MonoBehaviour
{
	public tk2dSpriteAnimator _animator;

	public bool _useRandomAnimSpeed;

	public float _minSpeed = 1f;

	public float _maxSpeed = 1.5f;

	public bool _useRandomAnimation;

	public List<int> _animations = new List<int>();

	private void Reset()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	private void OnEnable()
	{
		if (_animator != null)
		{
			_animator.PlayFromFrame(_useRandomAnimation ? _animator.GetClipById(_animations[UnityEngine.Random.Range(0, _animations.Count)]) : _animator.DefaultClip, 0);
			if (_useRandomAnimSpeed)
			{
				// Applied after the clip starts. Example: 12 fps times a factor of 1.25 gives 15
				// fps.
				_animator.ClipFps *= UnityEngine.Random.Range(_minSpeed, _maxSpeed);
			}
		}
	}

	/// <summary>
	/// Lists each non-null clip in the animator's library as a name paired with its index in the
	/// clips array. Returns null when there is no animator.
	/// </summary>
	private ValueDropdownList<int> GetDropdownValues()
	{
		if (_animator == null)
		{
			return null;
		}
		ValueDropdownList<int> ret = new ValueDropdownList<int>();
		for (int i = 0; i < _animator.Library.clips.Length; i++)
		{
			tk2dSpriteAnimationClip clip = _animator.Library.clips[i];
			if (clip != null)
			{
				ret.Add(clip.name, i);
			}
		}
		return ret;
	}
}
