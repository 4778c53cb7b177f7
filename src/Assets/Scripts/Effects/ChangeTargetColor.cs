/*
 * Flashes the nearest target's sprite to a set color each time this is enabled, then fades it back
 * to that sprite's base color.
 */
using UnityEngine;

public class ChangeTargetColor : MonoBehaviour {
	public Color _flashColor;
	public float _animationTime;
	public ObjectTarget _objectTarget;

	private float _animationTimer;
	private tk2dSprite _sprite;

	// Use this for initialization
	void Awake () {
		// The lookup has no distance limit and runs once, so the sprite stays fixed for this
		// component's lifetime.
		_sprite = _objectTarget.GetClosestTarget( transform , float.MaxValue ).GetComponentInChildren<tk2dSprite>();
		_animationTimer = _animationTime;
	}

	void OnEnable() {
		StartFlash();
	}
	
	void LateUpdate() {
		if( _animationTimer < _animationTime ) {
			_animationTimer += Time.deltaTime;
			if( GetComponent<Renderer>().enabled ) {
				_sprite.color = Color.Lerp( _flashColor , _sprite.baseColor , _animationTimer / _animationTime );
			}
		} else {
			_sprite.color = _sprite.baseColor;
		}
	}
	
	void StartFlash() {
		_sprite.color = _flashColor;
		_animationTimer = 0;
	}
}
