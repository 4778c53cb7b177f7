/*
 * After the base class picks a random color for its sprite, copies that color to each additional
 * sprite and updates each one's root base color.
 */
using UnityEngine;

public class Tk2dMultipleRandomSpriteColor : Tk2dRandomSpriteColor
{
	public tk2dBaseSprite[] _additionalSprites;

	protected override void Start()
	{
		base.Start();
		tk2dBaseSprite[] additionalSprites = _additionalSprites;
		foreach (tk2dBaseSprite sprite in additionalSprites)
		{
			if (sprite != null && _sprite != null)
			{
				sprite.color = _sprite.color;
				sprite.UpdateRootBaseColor();
			}
		}
	}
}
