/*
 * Scales the frame rate of one named tk2d clip by the speed of the parent rigidbody, and restores
 * the base rate on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class MatchAnimSpeedWithVelocity : MonoBehaviour
{
    public float _minSpeed;
    public float _maxSpeed = 3;
    public float _minFpsModifier = 1.5f;
    public float _maxFpsModifier = 0.3f;

    tk2dSpriteAnimationClip _clip;
    [SerializeField] tk2dSpriteAnimator _animator;
    [SerializeField] Rigidbody2D _rigidbody;
    public string _clipToSpeedUp;
    float _baseFps;

    private void Awake()
    {
        _rigidbody = GetComponentInParent<Rigidbody2D>();
        _animator = _rigidbody.GetComponentInChildren<tk2dSpriteAnimator>();
        _clip = _animator.GetClipByName(_clipToSpeedUp);
        _baseFps = _clip.fps;
    }
   
    private void Update()
    {
        // Speed is mapped to 0..1 between the minimum and maximum speed, then interpolates the
        // multiplier. With the defaults, a speed of 1.5 gives 0.5 and a multiplier of 0.9, so
        // faster bodies animate more slowly.
        _clip.fps = _baseFps * Mathf.Lerp(_minFpsModifier, _maxFpsModifier, Mathf.Clamp((_rigidbody.velocity.magnitude - _minSpeed) / (_maxSpeed - _minSpeed), 0, 1));
    }

    private void OnEnable()
    {
        _baseFps = _clip.fps;
    }

    private void OnDisable()
    {
        _clip.fps = _baseFps;
    }
}
