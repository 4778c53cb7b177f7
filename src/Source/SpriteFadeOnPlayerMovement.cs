/*
 * Holds the inherited fade timer still until the main player gives any directional input or
 * presses any button. After that, the normal wait, fade and destroy run every frame.
 */
using UnityEngine;

public class SpriteFadeOnPlayerMovement : SpriteFadeAndDestroy
{
	private bool _playerMoved;

	protected override void LateUpdate()
	{
		if (!_playerMoved)
		{
			if (GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero || GameUtil.MainPlayerAnyButtonPressed())
			{
				_playerMoved = true;
			}
		}
		else
		{
			base.LateUpdate();
		}
	}
}
