/*
 * Adds a looping crossfade between two sprites to the camera-distance fade of the base class. The
 * two sprites step through every definition in the first sprite's collection. The crossfade only
 * advances on frames where the camera and the object differ in position and _fullFadeOffset is
 * positive. Both crossfade alphas are multiplied by the position opacity, and during the first
 * _fadeInTime seconds also by a linear fade-in.
 */
using UnityEngine;

public class Tk2dCrossFadeBasedOnCharaterPosition : Tk2dFadeSpriteBasedOnCharacterPosition
{
	public tk2dSprite _firstCrossfadeSprite;

	public tk2dSprite _secondCrossfadeSprite;

	public float _fadeTime = 1f;

	public float _fadeInTime;

	private Color _initialColor;

	private Color _finalColor;

	private int _nextIndex;

	private float _fadeTimer;

	private float _fadeInTimer;

	private void Start()
	{
		_initialColor = _firstCrossfadeSprite.color;
		_finalColor = _initialColor;
		_finalColor.a = 0f;
		// Starts at a random point in [0, _fadeTime × definition count), so each instance begins
		// at its own phase.
		_fadeTimer = UnityEngine.Random.value * _fadeTime * (float)_firstCrossfadeSprite.Collection.spriteDefinitions.Length;
		_firstCrossfadeSprite.gameObject.SetActive(true);
		_secondCrossfadeSprite.gameObject.SetActive(true);
		// ChangeOpacity runs first so colors are set before the first frame; ChangeIndex then
		// assigns the first pair of definitions.
		ChangeOpacity();
		ChangeIndex();
	}

	public override void ChangeOpacity()
	{
		if ((_currentTargetPosition > _currentPosition && _fullFadeOffset > 0f) || (_currentTargetPosition < _currentPosition && _fullFadeOffset > 0f))
		{
			// Opacity is 0 at the camera's position and 1 once the object is _fullFadeOffset
			// beyond it. Lerp clamps its factor, so positions on the opposite side give 0.
			opacity = Mathf.Lerp(0f, 1f, (_currentPosition - _currentTargetPosition) / _fullFadeOffset);
			tk2dSprite[] spritesToFade = _spritesToFade;
			foreach (tk2dSprite sprite in spritesToFade)
			{
				Color color = sprite.color;
				color.a = opacity;
				sprite.color = color;
			}
			CalculateCrossfade();
		}
	}

	private void CalculateCrossfade()
	{
		_fadeTimer += Time.deltaTime;
		// When the timer passes _fadeTime, the pair moves on one definition and the timer wraps.
		// The sprite that just faded in now shows on the first sprite, which starts fully opaque,
		// so the picture stays continuous.
		if (_fadeTimer > _fadeTime)
		{
			ChangeIndex();
			_fadeTimer -= _fadeTime;
		}
		Color color = Color.Lerp(_initialColor, _finalColor, _fadeTimer / _fadeTime);
		Color color2 = Color.Lerp(_finalColor, _initialColor, _fadeTimer / _fadeTime);
		color.a *= opacity;
		color2.a *= opacity;
		if (_fadeInTimer < _fadeInTime)
		{
			// Example: with a _fadeInTime of 2, at 0.5 s both alphas are multiplied by 0.25.
			color.a *= _fadeInTimer / _fadeInTime;
			color2.a *= _fadeInTimer / _fadeInTime;
			_fadeInTimer += Time.deltaTime;
		}
		_firstCrossfadeSprite.color = color;
		_secondCrossfadeSprite.color = color2;
	}

	private void ChangeIndex()
	{
		// Both sprites index the first sprite's collection. With 3 definitions the pairs run
		// (0,1), (1,2), (2,0) and then repeat.
		_firstCrossfadeSprite.SetSprite(_nextIndex % _firstCrossfadeSprite.Collection.spriteDefinitions.Length);
		_secondCrossfadeSprite.SetSprite((_nextIndex + 1) % _firstCrossfadeSprite.Collection.spriteDefinitions.Length);
		_nextIndex++;
		if (_nextIndex >= _firstCrossfadeSprite.Collection.spriteDefinitions.Length)
		{
			_nextIndex = 0;
		}
	}

	private void Reset()
	{
		tk2dSprite[] componentsInChildren = GetComponentsInChildren<tk2dSprite>();
		if (componentsInChildren.Length > 2)
		{
			_firstCrossfadeSprite = componentsInChildren[0];
			_secondCrossfadeSprite = componentsInChildren[1];
		}
	}
}
