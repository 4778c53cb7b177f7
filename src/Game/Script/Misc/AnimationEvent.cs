/*
 * Turns tk2d animation events into UnityEvents, comparing only the event text before the first
 * colon. The toggleOnEvent match fires the on event and remembers the current clip; the
 * toggleOffEvent match fires the off event. The subscription lives between OnEnable and OnDisable.
 * Each Update, or each FixedUpdate if chosen, checks whether the remembered clip has stopped and
 * then fires the off event once when allowed.
 */
using UnityEngine;

public class AnimationEvent : MonoBehaviour 
{

    public tk2dSpriteAnimator _animator;
    public string toggleOnEvent;
    public string toggleOffEvent;
    public bool _toggleOffWhenAnimEnd = true;
    public bool _checkEndOnFixedUpdate;

    public UnityEngine.Events.UnityEvent _onEvent;
    public UnityEngine.Events.UnityEvent _offEvent;

    string _animationName;
    Transform _rbRoot;


    void Reset()
    {
        // Editor setup: finds the animator under the nearest parent Rigidbody2D.
        _rbRoot = GetComponentInParent<Rigidbody2D>().transform;
        _animator = _rbRoot.GetComponentInChildren<tk2dSpriteAnimator>();
    }

    void OnEnable()
    {
        if (_animator != null)
        {
            _animator.AnimationEventTriggered += AnimationTriggeredCallback;
        }
    }
    void OnDisable()
    {
        if (_animator != null)
        {
            _animator.AnimationEventTriggered -= AnimationTriggeredCallback;
        }
    }

    void Update()
    {
        if (!_checkEndOnFixedUpdate)
        {
            CheckIfAnimationStoppedPlaying();
        }
    }

    void FixedUpdate()
    {
        if (_checkEndOnFixedUpdate)
        {
            CheckIfAnimationStoppedPlaying();
        }
    }

    void CheckIfAnimationStoppedPlaying()
    {
        // True only when a clip was remembered and has stopped playing; clearing the name below
        // stops the off event repeating every frame.
        var animationPlaying = !string.IsNullOrEmpty(_animationName) && !_animator.IsPlaying(_animationName);
        if (animationPlaying)
        {
            _animationName = "";

            if (_toggleOffWhenAnimEnd) {
                _offEvent.Invoke();
            }
        }
    }

    void AnimationTriggeredCallback(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip, int frame, string eventName)
    {
        var eventSlice = eventName.Split(':');
        if (eventSlice[0] == toggleOnEvent)
        {
            _animationName = _animator.CurrentClip.name;
            _onEvent.Invoke();
        }
        else if (eventSlice[0] == toggleOffEvent)
        {
            _animationName = "";
            _offEvent.Invoke();
        }
    }
}
