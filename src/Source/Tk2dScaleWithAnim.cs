/*
 * Each frame, resets the local scale to one and then sets x and y from any pair whose animation
 * name is a prefix of the current clip's name. When several pairs match, the last one in the array
 * wins.
 */
using System;
using UnityEngine;

public class Tk2dScaleWithAnim : MonoBehaviour
{
	[Serializable]
	public class AnimationScalePair
	{
		public string animation;

		public Vector2 scale = Vector2.one;
	}

	public tk2dSpriteAnimator _animator;

	public AnimationScalePair[] _animationScales;

	private void Start()
	{
	}

	private void Update()
	{
		base.transform.localScale = Vector3.one;
		AnimationScalePair[] animationScales = _animationScales;
		foreach (AnimationScalePair animScales in animationScales)
		{
			if (_animator.CurrentClip.name.StartsWith(animScales.animation))
			{
				// z keeps the value 1 set by the reset above.
				base.transform.localScale = new Vector3(animScales.scale.x, animScales.scale.y, base.transform.localScale.z);
			}
		}
	}
}
