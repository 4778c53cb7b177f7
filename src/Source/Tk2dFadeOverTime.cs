/*
 * Fades the sprite's alpha linearly to _finalAlpha times its starting alpha over _fadeTime
 * seconds. It then sets the final color, disables any Tk2dColorManager on the sprite, and disables
 * itself.
 */
using UnityEngine;

public class Tk2dFadeOverTime : MonoBehaviour
{
	public float _fadeTime = 5f;

	public float _finalAlpha;

	private tk2dSprite _sprite;

	private Color _initialColor;

	private Color _finalColor;

	private float _fadeTimer;

	private void Start()
	{
		_sprite = GetComponent<tk2dSprite>();
		_finalColor = (_initialColor = _sprite.color);
		// Example: a starting alpha of 0.8 with a _finalAlpha of 0.5 gives a target alpha of 0.4.
		_finalColor.a = _finalAlpha * _initialColor.a;
	}

	private void Update()
	{
		if (_fadeTimer < _fadeTime)
		{
			_sprite.color = Color.Lerp(_initialColor, _finalColor, _fadeTimer / _fadeTime);
			_fadeTimer += Time.deltaTime;
			return;
		}
		_sprite.color = _finalColor;
		Tk2dColorManager component = _sprite.GetComponent<Tk2dColorManager>();
		if (component != null)
		{
			component.enabled = false;
		}
		base.enabled = false;
	}
}
