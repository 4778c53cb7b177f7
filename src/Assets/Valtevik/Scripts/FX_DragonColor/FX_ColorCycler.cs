/*
 * Each frame advances a looping progress value and maps it through an animation curve to a blend
 * between two colors. It then paints that color onto every listed SpriteRenderer and tk2dSprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_ColorCycler : MonoBehaviour
{
	public Color _color1;
	public Color _color2;

	public AnimationCurve _cycle;
	public float _cycleSpeed;
	public List<SpriteRenderer> _colorTheseSprites;
	public List<tk2dSprite> _colorTheseTk2dSprites;

	private float _cycleProgress;


	// Start is called before the first frame update
	protected virtual void Start()
    {
        
    }

    // Update is called once per frame
    protected virtual void Update()
    {
		// Wraps to [0,1): with _cycleSpeed 0.5, one full cycle takes two seconds.
		_cycleProgress = Mathf.Repeat(_cycleProgress + _cycleSpeed * Time.deltaTime, 1f);

		var color = getInterpolatedColor();
		if (_colorTheseSprites != null)
		{
			foreach (var sprite in _colorTheseSprites)
			{
				sprite.color = color;
			}
		}
		if (_colorTheseTk2dSprites != null)
		{
			foreach (var sprite in _colorTheseTk2dSprites)
			{
				sprite.color = color;
			}
		}
	}

	/// <summary>
	/// Virtual so subclasses can reshape or replace the blended color.
	/// </summary>
	public virtual Color getInterpolatedColor()
	{
		return Color.Lerp(_color1, _color2, _cycle.Evaluate(_cycleProgress));
	}
}
