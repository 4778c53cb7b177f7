/*
 * Each frame, sets the sprite's alpha to the curve's value at the exploration camera's zoom
 * factor.
 */
using UnityEngine;

public class BubbleAlphaScaler : MonoBehaviour
{
	public AnimationCurve _alphaCurve;

	public SpriteRenderer _sprite;

	private void LateUpdate()
	{
		float time = _alphaCurve.Evaluate(GameUtil.ExplorationCamera.ZoomFactor);
		Color color = _sprite.color;
		color.a = time;
		_sprite.color = color;
	}
}
