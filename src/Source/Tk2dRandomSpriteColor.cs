/*
 * On start, sets the sprite's color to a random blend of _color1 and _color2, then calls
 * UpdateRootBaseColor. The blend uses either an independent random amount for each RGB channel or
 * one shared amount, optionally eased by SmoothStep. Subclasses that call base.Start first can
 * reuse the chosen color.
 */
using UnityEngine;

public class Tk2dRandomSpriteColor : MonoBehaviour
{
	public Color _color1;

	public Color _color2;

	public bool _randomEachChannel = true;

	public bool _smoothCurve;

	public tk2dSprite _sprite;

	private void Reset()
	{
		_sprite = GetComponentInChildren<tk2dSprite>();
	}

	protected virtual void Start()
	{
		if (_sprite != null)
		{
			if (_randomEachChannel)
			{
				if (_smoothCurve)
				{
					// The three-argument Color constructor sets alpha to 1 in both per-channel
					// branches; only the shared blend also blends alpha.
					_sprite.color = new Color(Mathf.SmoothStep(_color1.r, _color2.r, UnityEngine.Random.value), Mathf.SmoothStep(_color1.g, _color2.g, UnityEngine.Random.value), Mathf.SmoothStep(_color1.b, _color2.b, UnityEngine.Random.value));
				}
				else
				{
					_sprite.color = new Color(Mathf.Lerp(_color1.r, _color2.r, UnityEngine.Random.value), Mathf.Lerp(_color1.g, _color2.g, UnityEngine.Random.value), Mathf.Lerp(_color1.b, _color2.b, UnityEngine.Random.value));
				}
			}
			else
			{
				float blendAmount = ((!_smoothCurve) ? UnityEngine.Random.value : Mathf.SmoothStep(0f, 1f, UnityEngine.Random.value));
				_sprite.color = Color.Lerp(_color1, _color2, blendAmount);
			}
			_sprite.UpdateRootBaseColor();
		}
	}
}
