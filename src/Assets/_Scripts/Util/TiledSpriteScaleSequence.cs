/*
 * Animates a tiled SpriteRenderer's size from _initialScale to _trueFinalScale along _curve,
 * replacing the base Update; without a tiled renderer the step ends at once.
 */
using UnityEngine;

// Scales over time

public class TiledSpriteScaleSequence : ScaleSequence
{
	private SpriteRenderer				_renderer;

	protected override void OnEnable()
	{
		base.OnEnable();
		_renderer = _target.GetComponent<SpriteRenderer>();
	}

	protected override void Update()
	{
		// A non-positive _scaleTime means finish at once.
		float lerpValue = _scaleTime > 0 ? (GameUtil.GetCurrentTime(_timeMode) - _startTime) / _scaleTime : 1;
		lerpValue = _curve.Evaluate(lerpValue);

		if (_renderer != null && _renderer.drawMode == SpriteDrawMode.Tiled)
		{
			_renderer.size = Vector3.Lerp(_initialScale, _trueFinalScale, lerpValue);
			
			if (lerpValue >= 1)
			{
				EndSequence();
			}
		}
		else
		{
			EndSequence();
		}

	}
}
