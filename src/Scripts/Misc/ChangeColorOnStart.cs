/*
 * Fades a sprite from its starting colour to _newColor over _changeTime seconds after Start, or
 * switches at once when the time is zero.
 */
using UnityEngine;

public class ChangeColorOnStart : MonoBehaviour {

    public SpriteRenderer _sprite;
    public Color _newColor;
    public float _changeTime;

    private Color _oldColor;
    private float _changeTimer;

    private void Start() {
        _oldColor = _sprite.color;

        if (_changeTime == 0f) {
            _sprite.color = _newColor;
        } else {
            _changeTimer = _changeTime;
        }
    }

    private void Update() {
        if (_changeTimer > 0) {
            _changeTimer -= Time.deltaTime;
            _changeTimer = Mathf.Max(_changeTimer, 0);
            // The ratio goes from 1 to 0, e.g. with a time of 2, after 0.5 s it is 0.75, mostly
            // the old colour; clamping the timer at 0 makes the last frame exactly _newColor and
            // ends the fade.
            _sprite.color = Color.Lerp(_newColor, _oldColor, _changeTimer / _changeTime);
        }
    }

}
