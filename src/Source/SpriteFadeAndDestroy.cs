/*
 * Waits _timeBeforeFade seconds, fades the renderer's color to fully transparent over _fadeTime
 * seconds, and then destroys this object. If the renderer sits on a different object, that object
 * is destroyed as well.
 */
using UnityEngine;

public class SpriteFadeAndDestroy : MonoBehaviour
{
	public float _fadeTime;

	public float _timeBeforeFade;

	public SpriteRenderer _renderer;

	private float _fadeTimer;

	private Color _initialColor;

	private Color _finalColor;

	private void Reset()
	{
		_renderer = GetComponentInChildren<SpriteRenderer>();
	}

	private void Start()
	{
		_fadeTimer = 0f;
		if (_renderer == null)
		{
			_renderer = GetComponentInChildren<SpriteRenderer>();
		}
		_initialColor = _renderer.color;
		_finalColor = _renderer.color;
		_finalColor.a = 0f;
	}

	protected virtual void LateUpdate()
	{
		if (_fadeTimer < _timeBeforeFade + _fadeTime)
		{
			_fadeTimer += Time.deltaTime;
			if (_fadeTimer > _timeBeforeFade)
			{
				// Example: with a wait of 1 and a fade of 2, a timer of 2 gives (2 - 1) / 2 = 0.5,
				// so the color is halfway to zero alpha.
				_renderer.color = Color.Lerp(_initialColor, _finalColor, (_fadeTimer - _timeBeforeFade) / _fadeTime);
			}
		}
		else
		{
			if (_renderer.gameObject != base.gameObject)
			{
				UnityEngine.Object.Destroy(_renderer.gameObject);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
