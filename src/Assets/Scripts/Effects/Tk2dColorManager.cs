/*
 * Eases a tk2d sprite's color toward its base color over about half a second and restarts the ease
 * when the base color changes. It disables itself in Awake, so it updates only after being enabled
 * again.
 */
using UnityEngine;

public class Tk2dColorManager : MonoBehaviour {
	[HideInInspector]
	public tk2dBaseSprite _sprite;
		
	protected float _changeTimer;
	protected Color _targetColor;

	protected const float COLOR_CHANGE_TIME = 0.5f;

	// Use this for initialization
	void Awake () {
		enabled = false;
	}
	
	protected virtual void Start () {
		_targetColor = _sprite.color;
	}
	
	/// <summary>
	/// Multiplies the two colors by default; subclasses override this to combine them differently.
	/// </summary>
	public virtual Color ModifyColor( Color oldColor , Color color ){
		return oldColor * color;
	}
		
	// Update is called once per frame
	protected virtual void Update () {
		if( _sprite.color != _sprite.baseColor ) {
			if( _targetColor != _sprite.baseColor ) {
				_changeTimer = 0;
				_targetColor = _sprite.baseColor;
			}
			_changeTimer += Time.deltaTime;
			_sprite.color = Color.Lerp( _sprite.color , _sprite.baseColor , _changeTimer / COLOR_CHANGE_TIME );
		}
	}
}
