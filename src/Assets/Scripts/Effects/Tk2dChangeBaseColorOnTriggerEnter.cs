/*
 * Tints the first tk2d sprite under each non-trigger rigidbody collider inside this trigger by
 * adding a base color, and removes the tint on exit or disable.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tk2dChangeBaseColorOnTriggerEnter : MonoBehaviour {
	public Color _newBaseColor = Color.white;

	/// <summary>
	/// Holds the sprites tinted so far, each at most once, so that every add is paired with one
	/// remove.
	/// </summary>
	private List<tk2dSprite> _affectedSprites = new List<tk2dSprite>();
	
	void OnDisable() {
		// Removes the tint but keeps the list, so its entries are still present after re-enabling.
		foreach( tk2dSprite sprite in _affectedSprites ) {
			if( sprite != null ){
				sprite.RemoveBaseColor( _newBaseColor );
			}
		}
	}
	
	void OnTriggerEnter2D( Collider2D other ) {
		if( !other.isTrigger && other.attachedRigidbody != null ) {
			tk2dSprite targetSprite = other.attachedRigidbody.GetComponentInChildren<tk2dSprite>();
			if( targetSprite != null && !_affectedSprites.Contains( targetSprite ) ) {
				targetSprite.AddBaseColor( _newBaseColor );
				_affectedSprites.Add( targetSprite );
			}
		}
	}
	
	void OnTriggerExit2D( Collider2D other ) {
		if( !other.isTrigger && other.attachedRigidbody != null ) {
			tk2dSprite targetSprite = other.attachedRigidbody.GetComponentInChildren<tk2dSprite>();
			if( targetSprite != null && _affectedSprites.Contains( targetSprite ) ) {
				targetSprite.RemoveBaseColor( _newBaseColor );
				_affectedSprites.Remove( targetSprite );				
			}
		}
	}	
}
