/*
 * Adds a base color to a tk2d sprite while enabled and removes that same color on disable.
 */
using UnityEngine;

public class Tk2dChangeBaseColor : MonoBehaviour {
	public tk2dSprite _sprite;
	public Color _newBaseColor = new Color();
		
	void Reset() {
		_sprite = GetComponentInChildren<tk2dSprite>();
	}
	
	void OnEnable() {
		_sprite.AddBaseColor( _newBaseColor );		
	}	
	
	void OnDisable() {
		_sprite.RemoveBaseColor( _newBaseColor );				
	}
}
