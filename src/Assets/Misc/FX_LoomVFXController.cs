/*
 * Drives visuals from state that other code writes into the non-serialized fields. Update turns
 * that state into the moving line's opacity, the number of thread sprites shown, the cut-zone bar
 * glow and a track-block bounce. Public methods restart the bounce and start or stop a looping
 * pull sound, with a flag so that repeated calls have no extra effect.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class FX_LoomVFXController : MonoBehaviour
{
    public List<SpriteRenderer> cutMeasureSprites;
    public float _barColorChangeRate;

    /// <summary>
    /// Other code sets these at runtime; they are not saved with the scene.
    /// </summary>
    [System.NonSerialized]
    public float _accuracy = 0f;
    [System.NonSerialized]
    public bool _isInCutZone = false;

    [System.NonSerialized]
    public bool _inRange = false;

    [System.NonSerialized]
    public bool _inMostAccurateYield = false;

    [System.NonSerialized]
    public int _loadedThreadCount = 0;

    [System.NonSerialized]
    public bool _isInGameplay = false;

    public ParticleSystem _perfectParticles;

    public Transform _trackBlock;
    public AnimationCurve _trackblockOffsetCurve;
    public float _trackBlockJiggleAmount;

    public List<SpriteRenderer> _threadGfxStack;
    public UnityEvent _cutEvent, _cutNPCEvent, _cutPerfectEvent, _startPullEvent, _endPullEvent;

    public tk2dSpriteAnimator _wheels;

    public AudioManager _audioManager;
    public string _pullSFXLoop;

    private bool _perfectFlag = false;
    public FX_LightFlare _gameplayMovingLine;
    Vector3 _trackBlockInitialPos;

    private float _trackBlockAnimTime = 1f;

    private bool _pullSFXLoopStarted = false;

    public Color _zoneGlowColor;
    
    void Start()
    {
        _trackBlockInitialPos = _trackBlock.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if (_isInGameplay)
        {
            _gameplayMovingLine._targetOpacity = 1f;
        }
        else
        {
            _gameplayMovingLine._targetOpacity = 0;
        }

        // Shows the first _loadedThreadCount sprites and hides the rest. For example, a count of 2
        // with 5 sprites enables indices 0 and 1 only.
        for (int i = 0; i < _threadGfxStack.Count; i++)
        {
            _threadGfxStack[i].enabled = false;
            if (i < _loadedThreadCount)
            {
                _threadGfxStack[i].enabled = true;
            }
        }

        Color targetColor = _inRange ? _zoneGlowColor : Color.clear;

        foreach (SpriteRenderer cutMeasureSprite in cutMeasureSprites)
        {
            // A frame-rate dependent ease: each frame moves a fraction of deltaTime times the rate
            // toward the glow color or toward clear.
            cutMeasureSprite.color = Color.Lerp(cutMeasureSprite.color, targetColor, Time.deltaTime * _barColorChangeRate);
        }

        if (_inMostAccurateYield)
        {
            if (!_perfectFlag)
            {
                _perfectFlag = true;
            }
        }
        else
        {
            _perfectFlag = false;
        }

        // Counts the seconds since the last jiggle, clamped at 1 so the curve holds its end value.
        // It starts at 1, so there is no bounce until TrackBlockJiggle resets it to 0.
        _trackBlockAnimTime = Mathf.Clamp01(_trackBlockAnimTime + Time.deltaTime);

        _trackBlock.localPosition = new Vector3(_trackBlockInitialPos.x, _trackBlockInitialPos.y + _trackblockOffsetCurve.Evaluate(_trackBlockAnimTime) * _trackBlockJiggleAmount, _trackBlockInitialPos.z);
    }

    public void TrackBlockJiggle()
    {
        _trackBlockAnimTime = 0;
    }

    public void StartPullSFXLoop()
    {
        // The flag stops a second loop from stacking on repeated calls, and EndPullSFXLoop clears
        // it.
        if (!_pullSFXLoopStarted)
        {
            _audioManager.PlaySound(_pullSFXLoop);
            _pullSFXLoopStarted = true;
        }
    }

    public void EndPullSFXLoop()
    {
        if (_pullSFXLoopStarted)
        {
            _audioManager.StopLoop(_pullSFXLoop);
            _pullSFXLoopStarted = false;
        }
    }
}
