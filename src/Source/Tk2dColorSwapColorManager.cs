/*
 * Keeps oldColor's RGB and scales its alpha by the average of color's r, g and b.
 */
using UnityEngine;

public class Tk2dColorSwapColorManager : Tk2dColorManager
{
	public override Color ModifyColor(Color oldColor, Color color)
	{
		return oldColor * new Color(1f, 1f, 1f, (color.r + color.g + color.b) / 3f);
	}
}
