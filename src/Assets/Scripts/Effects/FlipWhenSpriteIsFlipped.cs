/*
 * Keeps a target transform's scale mirrored to a tk2d sprite's FlipX and FlipY, updating on each
 * sprite change while enabled.
 */
using UnityEngine;

public class FlipWhenSpriteIsFlipped : MonoBehaviour {
	public tk2dSprite _sprite;
	public Transform _target;
	
	void OnEnable() {
		_sprite.SpriteChanged += UpdateSpriteScale;
		UpdateSpriteScale( _sprite );
	}
	
	void OnDisable() {
		_sprite.SpriteChanged -= UpdateSpriteScale;
	}
	
	void UpdateSpriteScale( tk2dBaseSprite sprite ) {
		// Taking absolute values first means repeat calls never double-flip; for example, x scale
		// -2 with FlipX off becomes 2.
		Vector3 scale = new Vector3( Mathf.Abs( _target.transform.localScale.x ) , Mathf.Abs( _target.transform.localScale.y ) , _target.transform.localScale.z );
		if( _sprite.FlipX ) {
			scale.x = scale.x * -1;
		}
		if( _sprite.FlipY ) {
			scale.y = scale.y * -1;
		}
		_target.transform.localScale = scale;
	}
}
