/*
 * Plays sprites loaded from a Resources folder as a video with delayed audio, with all players'
 * DEFAULT-category input off until the object is destroyed. Frames advance with elapsed time; when
 * they run out or a button is pressed, the sprite, optional background and audio fade over
 * _fadeTime and the object destroys itself, which turns input back on.
 */
using UnityEngine;

public class PlayVideoFromImages : MonoBehaviour
{
    public int _framerate = 24;

    public float _fadeTime = 2.0f;

    public string _folderName;

    public SpriteRenderer _blackBackground;

    public float _audioStart = 1.0f;

    Color _backgroundEndColor = Color.black;
    Color _endColor = Color.white;

    private Sprite[] _textures;

    private int _currentIndex = 0;

    private SpriteRenderer _renderer;

    private float _timer = 0.0f;

    private bool _isEnding = false;

    void Start()
    {
        _textures = Resources.LoadAll<Sprite>(_folderName);

        _renderer = GetComponent<SpriteRenderer>();

        _endColor.a = 0.0f;
        _backgroundEndColor.a = 0.0f;

        GetComponent<AudioSource>().PlayDelayed(_audioStart);

        GameUtil.Input.DisableAllPlayersInput(CategoryType.DEFAULT);
    }

    private void OnDestroy()
    {
        GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
    }

    void Update()
    {
        if (!_isEnding)
        {
            // Frame index comes from time: at 24 fps a timer of 0.5 s gives 0.5 / (1/24) = 12.
            _currentIndex = (int)(_timer / (1.0f / _framerate));

            if(GameUtil.MainPlayerAnyButtonPressed())
            {
                // Jumping past the last frame sends a skip through the same ending path as
                // finishing normally.
                _currentIndex = _textures.Length;
            }
            if (_currentIndex < _textures.Length)
            {
                Sprite texture = _textures[_currentIndex];
                _renderer.sprite = texture;
            }
            else
            {
                _isEnding = true;
                // The timer restarts so it now measures fade progress.
                _timer = 0.0f;
            }
        }
        
        if (_isEnding)
        {
            if (_timer < _fadeTime)
            {
                if (_blackBackground != null)
                {
                    _blackBackground.color = Color.Lerp(Color.black, _backgroundEndColor, _timer / _fadeTime);
                }

                _renderer.color = Color.Lerp(Color.white, _endColor, _timer / _fadeTime);

                GetComponent<AudioSource>().volume = Mathf.Lerp(1.0f, 0, _timer / _fadeTime);

            }
            else
            {
                Destroy(gameObject);
            }
        }

        _timer += Time.deltaTime;
    }
}
