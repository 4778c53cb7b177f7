/*
 * Fades several sprites together from _startColor to _endColor over _changeTime seconds,
 * optionally restarting on each enable.
 */
using UnityEngine;

public class ChangeColorOnStartMultiple : MonoBehaviour {

    public string _note;
    public SpriteRenderer[] _sprites;
    public Color _startColor;
    public Color _endColor;
    public float _changeTime;
    public bool _restartOnEnable;

    private bool _isInitialized;
    private float _changeTimer;

    private void Start() {

        if (_changeTime == 0f) {
            for (int i = 0; i < _sprites.Length; ++i) {
                _sprites[i].color = _endColor;
            }
        } else {
            _changeTimer = _changeTime;
            for (int i = 0; i < _sprites.Length; ++i) {

                // The timer equals the change time here, so the ratio is 1 and every sprite starts
                // exactly at _startColor.
                _sprites[i].color = Color.Lerp(_endColor, _startColor, _changeTimer / _changeTime);
            }
        }

        _isInitialized = true;

    }

    private void OnEnable() {

        // OnEnable runs before Start on the first enable, so the flag keeps the fade from being
        // set up twice; later enables restart it when asked.
        if (_restartOnEnable && _isInitialized) {
            Start();
        }

    }

    private void Update() {
        if (_changeTimer > 0) {
            _changeTimer -= Time.deltaTime;
            _changeTimer = Mathf.Max(_changeTimer, 0);

            for (int i = 0; i < _sprites.Length; ++i) {
                // As the timer falls to 0 the ratio goes from 1 to 0, ending exactly at _endColor.
                _sprites[i].color = Color.Lerp(_endColor, _startColor, _changeTimer / _changeTime);
            }
        }
    }

}
