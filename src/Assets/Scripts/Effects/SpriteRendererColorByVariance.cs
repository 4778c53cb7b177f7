/*
 * On start, multiplies a SpriteRenderer's RGB by random factors within 1 ± variance, keeping
 * alpha, and then copies the result to every sub-sprite. The factors are drawn separately per
 * channel or shared by all three, and the smooth option passes the random value through a
 * smoothstep curve.
 */
using UnityEngine;

public class SpriteRendererColorByVariance : MonoBehaviour {
	public float _variance = 0.1f;
	public bool _randomEachChannel = true;
	public bool _smoothCurve;

	public SpriteRenderer _sprite;
	public SpriteRenderer[] _subSprites;
	
	/// <summary>
	/// Editor default: the first SpriteRenderer on this object or its children.
	/// </summary>
	void Reset() {
		_sprite = GetComponentInChildren<SpriteRenderer>();
	}
	
	void Start() {
		if( _randomEachChannel ) {
			if( _smoothCurve ) {
				_sprite.color = new Color( 
					_sprite.color.r * Mathf.SmoothStep( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.g * Mathf.SmoothStep( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.b * Mathf.SmoothStep( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.a
				);
			} else {
				_sprite.color = new Color( 
					_sprite.color.r * Mathf.Lerp( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.g * Mathf.Lerp( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.b * Mathf.Lerp( 1 - _variance , 1 + _variance , Random.value ),
					_sprite.color.a
				);
			}
		} else {
			// One shared factor keeps the ratios between channels and only changes brightness;
			// with variance 0.1, t 0.5 gives factor 1.0 and t 1 gives 1.1.
			float randomT = _smoothCurve ? Mathf.SmoothStep( 0 , 1 , Random.value ) : Random.value;
			_sprite.color = new Color( 
				_sprite.color.r * Mathf.Lerp( 1 - _variance , 1 + _variance , randomT ),
				_sprite.color.g * Mathf.Lerp( 1 - _variance , 1 + _variance , randomT ),
				_sprite.color.b * Mathf.Lerp( 1 - _variance , 1 + _variance , randomT ),
				_sprite.color.a
			);
		}
		foreach( SpriteRenderer subSprite in _subSprites ) {
			subSprite.color = _sprite.color;
		}
	}	
}
