/*
 * On start, multiplies the sprite's current RGB by random factors between 1 - _variance and 1 +
 * _variance, then calls UpdateRootBaseColor. The factors are either one per channel or one shared,
 * optionally eased by SmoothStep, and alpha stays unchanged.
 */
using UnityEngine;

public class Tk2dRandomSpriteColorByVariance : MonoBehaviour
{
	public float _variance = 0.1f;

	public bool _randomEachChannel = true;

	public bool _smoothCurve;

	public tk2dSprite _sprite;

	private void Reset()
	{
		_sprite = GetComponentInChildren<tk2dSprite>();
	}

	private void Start()
	{
		if (_randomEachChannel)
		{
			if (_smoothCurve)
			{
				_sprite.color = new Color(_sprite.color.r * Mathf.SmoothStep(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.g * Mathf.SmoothStep(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.b * Mathf.SmoothStep(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.a);
			}
			else
			{
				// Example: a variance of 0.1 and a random value of 1 give a factor of 1.1, so a
				// red of 0.8 becomes 0.88; a random value of 0.5 gives a factor of 1.
				_sprite.color = new Color(_sprite.color.r * Mathf.Lerp(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.g * Mathf.Lerp(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.b * Mathf.Lerp(1f - _variance, 1f + _variance, UnityEngine.Random.value), _sprite.color.a);
			}
		}
		else
		{
			// With one shared factor, the ratios between the channels are kept and only brightness
			// changes.
			float blendAmount = ((!_smoothCurve) ? UnityEngine.Random.value : Mathf.SmoothStep(0f, 1f, UnityEngine.Random.value));
			_sprite.color = new Color(_sprite.color.r * Mathf.Lerp(1f - _variance, 1f + _variance, blendAmount), _sprite.color.g * Mathf.Lerp(1f - _variance, 1f + _variance, blendAmount), _sprite.color.b * Mathf.Lerp(1f - _variance, 1f + _variance, blendAmount), _sprite.color.a);
		}
		_sprite.UpdateRootBaseColor();
	}
}
