/*
 * Sets a tk2d sprite's scale on enable and, when the x or y scale is zero, turns off its renderer
 * shortly after.
 */
using UnityEngine;

public class Tk2dChangeSpriteScale : MonoBehaviour {
	public tk2dSprite _sprite;
	public Vector3 _scale = new Vector3();

	void OnEnable() {
		_sprite.scale = _scale;	
		if( _scale.x == 0 || _scale.y == 0 ) {
			Invoke( "DisableRenderer" , 0.01f );
		}
	}
	
	void DisableRenderer() {
		_sprite.CachedRenderer.enabled = false;			
	}	
}
