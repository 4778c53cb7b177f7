/*
 * Makes each listed sprite flash at random intervals. Every sprite keeps its own countdown to its
 * next flash. When the countdown drops below zero, a flash of random length starts, and the color
 * moves from the dimmed _minColor back to opaque white. First flashes are spread at random across
 * the whole interval range.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tk2dRandomFlashAlphaGlow : MonoBehaviour
{
	private class FlashingSprite
	{
		public tk2dSprite sprite;

		public float flashTime;

		public float flashTimer;

		public float occuranceTime;

		public FlashingSprite(tk2dSprite aSprite, float aFlashTime, float aOccuranceTime)
		{
			sprite = aSprite;
			flashTime = aFlashTime;
			occuranceTime = aOccuranceTime;
		}
	}

	public tk2dSprite[] _animatedSprites;

	public float _minAlpha = 0.5f;

	public float _maxAlpha = 1f;

	public float _baseFlashTime = 0.5f;

	public float _additionalFlashTime = 0.2f;

	public float _baseOccuranceTime = 4f;

	public float _additionalOccuranceTime = 4f;

	private List<FlashingSprite> _flashingSprites = new List<FlashingSprite>();

	private Color _minColor;

	private void Start()
	{
		tk2dSprite[] animatedSprites = _animatedSprites;
		foreach (tk2dSprite sprite in animatedSprites)
		{
			_flashingSprites.Add(new FlashingSprite(sprite, 0f, UnityEngine.Random.value * (_baseOccuranceTime + _additionalOccuranceTime)));
		}
		_minColor = Color.white;
		_minColor.a = _minAlpha;
	}

	private void Update()
	{
		foreach (FlashingSprite sprite in _flashingSprites)
		{
			if (sprite.occuranceTime < 0f)
			{
				// With the defaults, a flash lasts 0.5 to 0.7 s, and the next one comes 4 to 8 s
				// later.
				sprite.flashTime = _baseFlashTime + UnityEngine.Random.value * _additionalFlashTime;
				sprite.flashTimer = sprite.flashTime;
				sprite.occuranceTime = _baseOccuranceTime + UnityEngine.Random.value * _additionalOccuranceTime;
			}
			sprite.flashTimer -= Time.deltaTime;
			sprite.occuranceTime -= Time.deltaTime;
			// The factor falls from 1 to 0 during a flash, so the sprite drops to _minAlpha and
			// recovers to white. Between flashes the timer is negative, the factor clamps to 0,
			// and the sprite stays white.
			sprite.sprite.color = Color.Lerp(Color.white, _minColor, sprite.flashTimer / sprite.flashTime);
		}
	}

	private void OnDisable()
	{
		foreach (FlashingSprite sprite in _flashingSprites)
		{
			sprite.sprite.color = new Color(0f, 0f, 0f, 1f);
		}
	}
}
