/*
 * Repeatedly swaps a sprite renderer between its starting sprite and _newSprite, with each swap
 * hidden behind a fade out and a fade in. Enabling starts a swap at once. _switch marks a swap in
 * progress, _switched tells which half of the swap is running, and _fadeTimer times each half
 * against _spriteFadeTime. After the fade in, _switchTime is reset, and Update waits
 * _timeIntervalToSwitch seconds before the next swap.
 */
using UnityEngine;

public class SpriteSwitch : MonoBehaviour
{
    public SpriteRenderer _spriteRenderer;
    public Sprite _newSprite;

    private Sprite _originalSprite;

    public float _timeIntervalToSwitch = 2f;
    public float _spriteFadeTime = 0.02f;

    float _switchTime;
    bool _switch = false;
    bool _switched = false;

    Color _fadedColor;
    Color _visibleColor;

    float _fadeTimer = 0f;

    public void Awake()
    {
        _originalSprite = _spriteRenderer.sprite;

        _fadedColor = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 0f);

        _visibleColor = _spriteRenderer.color;
    }

    void OnEnable()
    {
        _switchTime = Time.time;
        _switched = false;
        _switch = true;
        _fadeTimer = 0f;
    }

    void Update()
    {
        // This restarts only after a complete swap, which is the only state where _switch is false
        // while _switched is still true.
        if (_switchTime != 0 && Time.time - _switchTime > _timeIntervalToSwitch && _switch == false && _switched == true)
        {
            _fadeTimer = 0f;
            _switch = true;
            _switched = false;
        }

        if (_switch)
        {
            if (!_switched && 
                _spriteRenderer.color.a > 0f && 
                _fadeTimer < _spriteFadeTime)
            {
                // The lerp factor is _fadeTimer times _spriteFadeTime. With the default 0.02, the
                // factor stays below 0.0004, so the alpha barely moves before the next branch sets
                // it outright.
                _spriteRenderer.color = Color.Lerp(_spriteRenderer.color, _fadedColor, _fadeTimer * _spriteFadeTime);                
            }
            else if (!_switched && _fadeTimer >= _spriteFadeTime)
            {
                _spriteRenderer.color = _fadedColor;

                _switched = true;
                // Comparing against _newSprite makes the swaps alternate, so every second swap
                // restores the original sprite.
                _spriteRenderer.sprite = _spriteRenderer.sprite == _newSprite ? _originalSprite : _newSprite;

                _fadeTimer = 0f;
            }
            else if (_switched && 
                    _spriteRenderer.color.a < 1f && 
                    _fadeTimer < _spriteFadeTime)
            {
                _spriteRenderer.color = Color.Lerp(_spriteRenderer.color, _visibleColor, _fadeTimer * _spriteFadeTime);
            }
            else if (_switched && _fadeTimer >= _spriteFadeTime)
            {
                _spriteRenderer.color = _visibleColor;
                _switch = false;
                _fadeTimer = 0f;
                _switchTime = Time.time;
            }

            _fadeTimer += Time.deltaTime;
        }
    }
}
