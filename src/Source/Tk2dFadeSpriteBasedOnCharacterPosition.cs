/*
 * Each frame, reads the exploration camera's x or y and this object's matching coordinate, then
 * sets the alpha of every listed sprite from the distance between them. A _fullFadeOffset of zero
 * disables the component in Awake. Subclasses override ChangeOpacity and reuse the stored
 * positions and opacity.
 */
using UnityEngine;

public class Tk2dFadeSpriteBasedOnCharacterPosition : MonoBehaviour
{
	[Tooltip("Offset applied to this object's position to determine threshold where object reaches zero opacity")]
	public float _fullFadeOffset;

	[Tooltip("When false, uses Y instead")]
	public bool _fadeBasedOnX;

	public tk2dSprite[] _spritesToFade;

	protected float _currentTargetPosition;

	protected float _currentPosition;

	protected float opacity;

	private void Awake()
	{
		if (_fullFadeOffset == 0f)
		{
			base.enabled = false;
		}
	}

	private void LateUpdate()
	{
		if (_fadeBasedOnX)
		{
			_currentTargetPosition = GameUtil.ExplorationCamera.transform.position.x;
			_currentPosition = base.transform.position.x;
		}
		else
		{
			_currentTargetPosition = GameUtil.ExplorationCamera.transform.position.y;
			_currentPosition = base.transform.position.y;
		}
		ChangeOpacity();
	}

	public virtual void ChangeOpacity()
	{
		if ((_currentTargetPosition > _currentPosition && _fullFadeOffset > 0f) || (_currentTargetPosition < _currentPosition && _fullFadeOffset > 0f))
		{
			// Example: an offset of 4, the object at 5 and the camera at 3 give (5 - 3) / 4 = 0.5.
			// Lerp clamps the factor to 0..1.
			opacity = Mathf.Lerp(0f, 1f, (_currentPosition - _currentTargetPosition) / _fullFadeOffset);
			for (int i = 0; i < _spritesToFade.Length; i++)
			{
				tk2dSprite obj = _spritesToFade[i];
				Color color = obj.color;
				color.a = opacity;
				obj.color = color;
			}
		}
	}
}
