/*
 * Loops a crossfade between two sprites through every definition of the first sprite's collection.
 * Over each _fadeTime seconds the first sprite fades out while the second fades in showing the
 * next definition, and then both move on by one. During the first _fadeInTime seconds, both alphas
 * are also scaled by a linear fade-in.
 */
using System;
using UnityEngine;

public class Tk2dCrossfadeAnimation : MonoBehaviour
{
	public tk2dSprite _firstSprite;
	public tk2dSprite _secondSprite;

	public float _fadeTime = 1f;

	public float _fadeInTime;

	private Color _initialColor;

	private Color _finalColor;

	private int _nextIndex;

	private float _fadeTimer;

	private float _fadeInTimer;

	private void Reset()
	{
		tk2dSprite[] componentsInChildren = GetComponentsInChildren<tk2dSprite>();
		if (componentsInChildren.Length > 2)
		{
			_firstSprite = componentsInChildren[0];
			_secondSprite = componentsInChildren[1];
		}
	}

	private void Start()
	{
		_initialColor = _firstSprite.color;
		_finalColor = _initialColor;
		_finalColor.a = 0f;
		// Random starting phase, in [0, _fadeTime × definition count), for each instance.
		_fadeTimer = UnityEngine.Random.value * _fadeTime * (float)_firstSprite.Collection.spriteDefinitions.Length;
		_firstSprite.gameObject.SetActive(true);
		_secondSprite.gameObject.SetActive(true);
		// Update is called directly so colors are set before the first frame, and ChangeIndex then
		// assigns the first pair.
		Update();
		ChangeIndex();
	}

	private void Update()
	{
		_fadeTimer += Time.deltaTime;
		// On wrap, the first sprite takes the definition the second was fading in, so the handover
		// shows no jump.
		if (_fadeTimer > _fadeTime)
		{
			ChangeIndex();
			_fadeTimer -= _fadeTime;
		}
		Color color = Color.Lerp(_initialColor, _finalColor, _fadeTimer / _fadeTime);
		Color color2 = Color.Lerp(_finalColor, _initialColor, _fadeTimer / _fadeTime);
		if (_fadeInTimer < _fadeInTime)
		{
			color.a *= _fadeInTimer / _fadeInTime;
			color2.a *= _fadeInTimer / _fadeInTime;
			_fadeInTimer += Time.deltaTime;
		}
		_firstSprite.color = color;
		_secondSprite.color = color2;
	}

	private void ChangeIndex()
	{
		// Example: with 4 definitions the pairs run (0,1), (1,2), (2,3), (3,0).
		_firstSprite.SetSprite(_nextIndex % _firstSprite.Collection.spriteDefinitions.Length);
		_secondSprite.SetSprite((_nextIndex + 1) % _firstSprite.Collection.spriteDefinitions.Length);
		_nextIndex++;
		if (_nextIndex >= _firstSprite.Collection.spriteDefinitions.Length)
		{
			_nextIndex = 0;
		}
	}
}
