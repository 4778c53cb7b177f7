/*
 * Poses a UI or sprite element from curves each frame. A progress value grows by speed times delta
 * time and is mapped to a 0–1 lookup. The lookup samples curves for the x/y position offset, the z
 * rotation offset and the alpha. The rest pose is captured on the first enable, so every offset is
 * relative to it. Enabling or RestartAnimation resets progress to the start value, and disabling
 * resets it to zero and applies that pose at once.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FX_UIPositionAnimation : MonoBehaviour
{
    private Vector3 _initialPos;
    private Quaternion _initialRot;
    private bool _initialized;

    public AnimationCurve _xOffsetCurve;
    public float _xOffsetMultiplier;

    public AnimationCurve _yOffsetCurve;
    public float _yOffsetMultiplier;

    public AnimationCurve _zRotationOffsetCurve;
    public float _zRotationMultiplier;

    public AnimationCurve _alphaCurve;

    public bool _loopAnimation;

    public TextMeshProUGUI _textMeshFadeTarget;
    public Image _uiImageFadeTarget;
    public SpriteRenderer _spriteRendererFadeTarget;

    public float _animationSpeed;
    public float _delayTimeBeforeAnimation;
    /// <summary>
    /// This is raw accumulated progress and is never wrapped; only the lookup derived from it is
    /// wrapped or clamped.
    /// </summary>
    public float _animationProgress;
    public float _animationProgressLookup;
    public float _progressStartValue;
    public SpriteRenderer _alphaParentSprite;

    private void OnEnable()
    {
        _animationProgress = _progressStartValue;

        // The rest pose is captured only once, so re-enabling an object that has moved does not
        // turn the animated pose into the new base.
        if (!_initialized)
        {
            _initialPos = transform.localPosition;
            _initialRot = transform.localRotation;
            _initialized = true;
        }

        UpdateAnimation();
    }

    private void OnDisable()
    {
        // Resetting and applying straight away keeps the object from staying mid-animation while
        // it is disabled.
        _animationProgress = 0f;
        UpdateAnimation();
    }

    public void RestartAnimation()
    {
        _animationProgress = _progressStartValue;
        UpdateAnimation();
    }

    private void OnValidate()
    {
        // Edits in the inspector during play restart progress from the start value, and the next
        // Update applies it.
        if (Application.isPlaying)
        {
            _animationProgress = _progressStartValue;
        }
    }

    private void Update()
    {
        _animationProgress += Time.deltaTime * _animationSpeed;

        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        // Without looping, the delay is turned into progress units, subtracted, and the result
        // clamped. For example, a delay of 0.5 s at speed 2 with progress 1.5 gives clamp01(-1 +
        // 1.5) = 0.5. Looping ignores the delay and wraps, so progress 1.25 gives 0.25.
        _animationProgressLookup = _loopAnimation ? Mathf.Repeat(_animationProgress, 1f) : Mathf.Clamp01(-1 * _delayTimeBeforeAnimation * _animationSpeed + _animationProgress);
        transform.localPosition = new Vector3(_initialPos.x + _xOffsetCurve.Evaluate(_animationProgressLookup) * _xOffsetMultiplier, _initialPos.y + _yOffsetCurve.Evaluate(_animationProgressLookup) * _yOffsetMultiplier, _initialPos.z);
        transform.localRotation = Quaternion.Euler(_initialRot.eulerAngles.x, _initialRot.eulerAngles.y, _initialRot.eulerAngles.z + _zRotationOffsetCurve.Evaluate(_animationProgressLookup) * _zRotationMultiplier);

        // The parent sprite's alpha scales the curve alpha so this element fades along with it.
        // The factor is 1 when no parent is set.
        float alpha = 1f;

        if (_alphaParentSprite != null)
        {
            alpha = _alphaParentSprite.color.a;
        }

        if (_textMeshFadeTarget != null)
        {
            Color color = _textMeshFadeTarget.color;
            color.a = _alphaCurve.Evaluate(_animationProgressLookup) * alpha;
            _textMeshFadeTarget.color = color;
        }

        if (_uiImageFadeTarget != null)
        {
            Color color = _uiImageFadeTarget.color;
            color.a = _alphaCurve.Evaluate(_animationProgressLookup) * alpha;
            _uiImageFadeTarget.color = color;
        }

        if (_spriteRendererFadeTarget != null)
        {
            Color color = _spriteRendererFadeTarget.color;
            color.a = _alphaCurve.Evaluate(_animationProgressLookup) * alpha;
            _spriteRendererFadeTarget.color = color;
        }
    }
}
