/*
 * Scales tk2d animation clip playback rates while this component is enabled and undoes the scaling
 * when it is disabled. OnEnable multiplies either the single clip named by _animName or, when no
 * clip by that name is found, every clip in the animator's library by _speedModifier. OnDisable
 * divides the same set, choosing the path from the _clip found on enable. After each change the
 * animator's live ClipFps is refreshed so the running clip changes speed at once.
 */
using UnityEngine;

public class AnimationSpeedModifier : MonoBehaviour
{
    public tk2dSpriteAnimator _animator;
    public float _speedModifier = .5f;
    [Tooltip("If left empty the speed modifier will be applied to every animations")]
    public string _animName;
    tk2dSpriteAnimationClip _clip;

    void Awake()
    {
        // When no animator is assigned, it is looked up under the object carrying the nearest
        // Rigidbody2D found up the hierarchy.
        if ( _animator == null )
        {
            Transform target = GetComponentInParent<Rigidbody2D>().transform;
            _animator = target.GetComponentInChildren<tk2dSpriteAnimator>();
        }
    }

    void OnEnable()
    {
        _clip = _animator.GetClipByName( _animName );
        if ( _clip != null )
        {
            // Example: with the default 0.5, a 12 fps clip plays at 6 fps while enabled and
            // returns to 12 fps on disable.
            _clip.fps *= _speedModifier;
            if ( _animator.CurrentClip == _clip )
            {
                // The stored clip fps alone does not change the clip already playing, so the
                // animator's rate is set too.
                _animator.ClipFps = _clip.fps;
            }
        }
        else
        {
            foreach(var clip in _animator.Library.clips)
            {
                clip.fps *= _speedModifier;
            }
            if ( _animator.CurrentClip != null )
            {
                _animator.ClipFps = _animator.CurrentClip.fps;
            }
        }
    }

    void OnDisable()
    {
        if ( _clip != null )
        {
            _clip.fps /= _speedModifier;
            if ( _animator.CurrentClip == _clip )
            {
                _animator.ClipFps = _clip.fps;
            }
        }
        else
        {
            foreach(var clip in _animator.Library.clips)
            {
                clip.fps /= _speedModifier;
            }
            if ( _animator.CurrentClip != null )
            {
                _animator.ClipFps = _animator.CurrentClip.fps;
            }
        }
    }
}
