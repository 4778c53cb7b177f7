/*
 * Pulses the alpha of a set of tk2d sprites back and forth between a minimum and a maximum while
 * keeping their RGB.
 */
using UnityEngine;

public class Tk2dAlphaGlow : MonoBehaviour {
	public tk2dSprite[] _animatedSprites;

	public float _minAlpha = 0.5f;
	public float _maxAlpha = 1;
	public float _glowRate = 1.0f;
	public float _startingValue = -1;
	
	private float glowTimer = 0;
	
	void Start() {
		if( _startingValue >= 0 ) {
			_startingValue = Mathf.Clamp( _startingValue, _minAlpha, _maxAlpha );
			float beginRatio = ( _startingValue - _minAlpha ) / ( _maxAlpha - _minAlpha );
			// Turns a starting alpha into a timer value. With min 0.5, max 1, start 0.75 and rate
			// 1, the ratio is 0.5 and the timer 0.5, giving alpha 0.75.
			glowTimer = beginRatio / _glowRate;
		}
	}
	
	void Update() {
		float alphaDelta = _maxAlpha - _minAlpha;
		float newAlpha = _minAlpha + Mathf.PingPong( glowTimer * _glowRate * alphaDelta, alphaDelta );
				
		foreach( tk2dSprite sprite in _animatedSprites ) {
			sprite.color = new Color( sprite.color.r, sprite.color.g, sprite.color.b, newAlpha );
		}
		
		glowTimer += Time.deltaTime;
	}
}
