/*
 * Ramps the playback speed of every clip in an animator's library from its current multiplier to a
 * requested one over _transitionTime seconds. Awake records each clip's base fps by index.
 * ChangeAnimationSpeed records the start time and the current multiplier. Update then sets each
 * clip's fps to its base times the lerped multiplier until the ramp ends. When
 * _resetAnimationSpeedsOnDisable is set, disabling restores the base rates.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeAnimationSpeedOverTime : MonoBehaviour
{
    public tk2dSpriteAnimator _animator;
    
    [SerializeField, Space(8)]
    private float _transitionTime = .5f;
    [Tooltip("If set to true, modified animation speed will remain even if this object is disabled. If re-enabled later, will still work as expected.")]
    public bool _resetAnimationSpeedsOnDisable = true;

    private List<float> _clipBaseFPS = new List<float>();
    private bool _transitioning;
    private float _desiredMultiplier;
    private float _desiredTransitionTime;
    private float _timeAtTransitionStart;
    private float _previousMultiplier;

    private tk2dSpriteAnimationClip _clip;

    public float transitionTime
    {
        set { _transitionTime = value; }
    }

    private void Awake()
    {
        if ( _animator == null )
        {
            // Without an animator the object is deactivated and the base rates are never recorded.
            Debug.Log( "No animator is assigned on ChangeAnimationSpeedOverTime script on ", gameObject );
            gameObject.SetActive( false );
            return;
        }

        // Index i in _clipBaseFPS matches clips[i], so the library must keep the same clip order
        // and count afterwards.
        foreach ( var clip in _animator.Library.clips )
        {
            _clipBaseFPS.Add( clip.fps );
        }
    }

    private void Update()
    {
        if ( _transitioning )
        {
            // A zero or negative duration jumps straight to the target. Example: a ramp started at
            // t=10 with duration 0.5 gives normalizedTime 0.5 at t=10.25.
            float normalizedTime = _desiredTransitionTime > 0 ? Mathf.Clamp01( ( GameUtil.GetCurrentTime( TimeMode.NORMAL_TIME ) - _timeAtTransitionStart ) / _desiredTransitionTime ) : 1;
            float currentMultiplier = Mathf.Lerp( _previousMultiplier, _desiredMultiplier, normalizedTime );
            for ( int i = 0; i < _animator.Library.clips.Length; i++ )
            {
                _animator.Library.clips[ i ].fps = _clipBaseFPS[ i ] * currentMultiplier;
                if ( _animator.CurrentClip == _animator.Library.clips[ i ] )
                {
                    // Only the playing clip needs its live rate pushed to the animator.
                    _animator.ClipFps = _animator.Library.clips[ i ].fps;
                }
            }
            // Clamp01 returns exactly 1 once the elapsed time reaches the duration, so this
            // equality ends the ramp.
            if ( normalizedTime == 1 )
            {
                _transitioning = false;
            }
        }
    }

    public void ChangeAnimationSpeed( float desiredMultiplier )
    {
        _timeAtTransitionStart = GameUtil.GetCurrentTime( TimeMode.NORMAL_TIME );
        _transitioning = true;
        // The current multiplier is read back from the first clip, so a call during a ramp starts
        // from the point already reached. Example: a 12 fps base now at 18 fps gives 1.5.
        _previousMultiplier = _animator.Library.clips[ 0 ].fps / _clipBaseFPS[ 0 ];
        // The duration is copied so that setting transitionTime later leaves a ramp already under
        // way untouched.
        _desiredTransitionTime = _transitionTime;
        _desiredMultiplier = desiredMultiplier;
    }

    private void OnDisable()
    {
        if ( _resetAnimationSpeedsOnDisable )
        {
            for ( int i = 0; i < _animator.Library.clips.Length; i++ )
            {
                // Only the clips' stored fps is reset here, and the animator's ClipFps is left as
                // it is.
                _animator.Library.clips[ i ].fps = _clipBaseFPS[ i ];
            }
        }
    }
}
