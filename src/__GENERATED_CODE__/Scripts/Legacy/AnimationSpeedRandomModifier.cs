/*
 * Picks one random speed factor per instance and multiplies every clip's fps in the animator's
 * library by it while enabled, dividing it back out on disable. Awake and OnEnable both call
 * UpdateSpeedModifier, and _speedModActive keeps the factor from being applied twice.
 */
using UnityEngine;

public class AnimationSpeedRandomModifier : MonoBehaviour
{
    public tk2dSpriteAnimator _animator;
    public float _minAnimSpeed = .5f;
    public float _maxAnimSpeed = .5f;
    private float _speedModifier;
    private bool _speedModActive = false;

    private void Awake()
    {
        // Float Random.Range includes both ends, so with the default 0.5 to 0.5 the factor is 0.5.
        _speedModifier = Random.Range( _minAnimSpeed, _maxAnimSpeed );
        if ( _animator == null )
        {
            Transform target = GetComponentInParent<Rigidbody2D>().transform;
            _animator = target.GetComponentInChildren<tk2dSpriteAnimator>();
        }
        UpdateSpeedModifier();
    }

    private void OnEnable()
    {
        UpdateSpeedModifier();
    }

    private void OnDisable()
    {
        if ( _speedModActive )
        {
            foreach ( var clip in _animator.Library.clips )
            {
                clip.fps /= _speedModifier;
            }
            _speedModActive = false;
        }
    }

    private void UpdateSpeedModifier()
    {
        if ( !_speedModActive )
        {
            foreach ( var clip in _animator.Library.clips )
            {
                clip.fps *= _speedModifier;
            }
            _speedModActive = true;
        }
    }
}
