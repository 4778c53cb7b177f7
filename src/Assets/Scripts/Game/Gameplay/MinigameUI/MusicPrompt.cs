/*
 * A single note prompt in the music minigame. It picks its input and scale on enable from the
 * keyboard flag set by the spawner, then looks up a glyph sprite and optional key letter for that
 * input. MusicMinigame drives its fade alpha, hit state and note audio after spawning.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using Random = UnityEngine.Random;

public class MusicPrompt : MonoBehaviour
{
    public int _playerId;
    public SpriteRenderer _glow;
    public SpriteRenderer _failGlow;
    public SpriteRenderer _buttonSprite;
    public TextMeshPro _keyText;
    public InputType input;
    
    public InputType keyBoardInput;

    /// <summary>
    /// Marks an axis prompt whose keyboard glyph depends on one pole; _isKeyBoardPositiveInput
    /// picks which pole.
    /// </summary>
    public bool _isPositiveOrNegativeInput;
    public bool _isKeyBoardPositiveInput = true;
    
    public bool IsPlayingWithKeyboard
    {
        get => _isPlayingWithKeyboard;
        
        set => _isPlayingWithKeyboard = value;
    }
    private bool _isPlayingWithKeyboard;

    public Rewired.Controller CurrentlyUsedController
    {
        get => _currentlyUsedController;
        
        set => _currentlyUsedController = value;
    }

    private PlayerController _controller;

    private MaterialPropertyBlock _propertyBlock;

    [NonSerialized]
    public bool _wasInputted;
    
    [NonSerialized]
    public float _alphaVal;
    
    [NonSerialized]
    public Note noteAudioToPlay;

    private Rewired.Controller _currentlyUsedController;

    private void Awake()
    {
        _controller = GetComponentInParent<Character>()._controller as PlayerController;

        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }
    }

    private void OnEnable()
    {
        // Keyboard play swaps in the keyboard input before Init, so the glyph lookup uses it.
        if (_isPlayingWithKeyboard)
        {
            input = keyBoardInput;
            transform.localScale = new Vector2(1.4f, 1.4f); //increase the scale if it's a keyboard letter
        }
        else if (ReInput.controllers.GetLastActiveController(ControllerType.Joystick).name.Contains("Stadia") && !IsForcingGlyphs()) //increase scale if it's a stadia so it's more readable
        {
            transform.localScale = new Vector2(1.8f, 1.8f);
        }

        Init();
    }

    /// <summary>
    /// True for player 0 or 1 when that player's forced glyph option is non-empty and not "AUTO";
    /// any other player id gives false.
    /// </summary>
    private bool IsForcingGlyphs()
    {
        return (_playerId == 0 && !string.IsNullOrEmpty(SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1) && SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1 != "AUTO")
            || (_playerId == 1 && (!string.IsNullOrEmpty(SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer2) && SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer2 != "AUTO"));
    }

    public void Init()
    {
        if (_buttonSprite != null)
        {
            GlyphsManager.Glyph glyph = null;
            // On keyboard, a one-pole prompt asks for the glyph of the positive or negative pole;
            // other prompts ask for the full-axis glyph.
            if (_isPlayingWithKeyboard && _isPositiveOrNegativeInput)
            {
                if (_isKeyBoardPositiveInput)
                {
                    glyph = GameUtil.GlyphsManager.GetGlyphForController(_controller._playerId, input, AxisRange.Full, _currentlyUsedController ,true, Pole.Positive, 0);
                }
                else
                {
                    glyph = GameUtil.GlyphsManager.GetGlyphForController(_controller._playerId, input, AxisRange.Full, _currentlyUsedController ,true, Pole.Negative, 0);
                }
            }
            else
            {
                glyph = GameUtil.GlyphsManager.GetGlyphForController(_controller._playerId, input, AxisRange.Full, _currentlyUsedController);
            }

            if (glyph != null)
            {
                _buttonSprite.sprite = glyph.sprite;

                // The key text is shown only when the glyph carries a letter; this method never
                // hides it.
                if (_keyText && glyph.keyboardLetter != "")
                {
                    _keyText.text = glyph.keyboardLetter;
                    _keyText.gameObject.SetActive(true);
                }
            }
            else
            {
                // No glyph found clears the sprite.
                _buttonSprite.sprite = null;
            }
        }
    }
}
