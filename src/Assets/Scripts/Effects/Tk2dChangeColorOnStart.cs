/*
 * Fades a set of tk2d sprites from a start color to an end color over a set time, starting in
 * Start and optionally again on each enable.
 */
using UnityEngine;

public class Tk2dChangeColorOnStart : MonoBehaviour {
	[HideInInspector][SerializeField]
	private tk2dSprite _sprite;
	
	public string _note;
	public tk2dSprite[] _sprites;
	
	public Color _startColor;
	public Color _endColor;
	public float _changeTime;
	
	public bool _restartOnEnable;
	
	private bool _isInitialized;
	private float _changeTimer;

	/// <summary>
	/// Moves any value in the hidden single-sprite field into the sprites array, then clears that
	/// field.
	/// </summary>
	void OnValidate(){
		if( _sprite != null ) {
			_sprites = new tk2dSprite[]{ _sprite };
			_sprite = null;
		}
	}
	
	// Use this for initialization
	void Start () {
		// A zero duration sets the end color directly, which avoids dividing by zero.
		if( _changeTime == 0 ) {
			for( int i = 0; i < _sprites.Length; i++ ) {
				_sprites[i].color = _endColor;
			}
		} else {
			_changeTimer = _changeTime;

			for( int i = 0; i < _sprites.Length; i++ ) {
				_sprites[i].color = Color.Lerp( _endColor , _startColor , _changeTimer / _changeTime );
			}
		}
		_isInitialized = true;
	}
	
	void OnEnable() {
		// The first enable comes before Start, which does the initial setup itself.
		if( _restartOnEnable && _isInitialized ) {
			Start();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if( _changeTimer > 0 ) {
			_changeTimer -= Time.deltaTime;
			_changeTimer = Mathf.Max( _changeTimer , 0 );
			for( int i = 0; i < _sprites.Length; i++ ) {
				_sprites[i].color = Color.Lerp( _endColor , _startColor , _changeTimer / _changeTime );
			}
		}
	}
}
