/*
 * Activates a set of objects when the tk2d animator raises toggleOnEvent and deactivates them on
 * toggleOffEvent, comparing only the text before the first colon. If enabled, it also deactivates
 * them once the clip playing at the on event stops, checked every Update.
 */
using UnityEngine;

public class AnimationToggle : MonoBehaviour
{

    public tk2dSpriteAnimator _animator;
    public string toggleOnEvent;
    public string toggleOffEvent;
    public bool _toggleOffWhenAnimEnd = true;
    public GameObject[] _objectsToToggle;

    string _animationName;
    Transform _rbRoot;


    void Reset()
    {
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
        CheckIfAnimationStoppedPlaying();
    }
    void CheckIfAnimationStoppedPlaying()
    {
        // Clearing the remembered clip name stops this from running again until the next on event.
        if (_toggleOffWhenAnimEnd && _animationName != "" && !_animator.IsPlaying(_animationName))
        {
            _animationName = "";
            foreach (var obj in _objectsToToggle)
            {
                obj.SetActive(false);
            }
        }
    }

    void AnimationTriggeredCallback(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip, int frame, string eventName)
    {
        // Splitting on ':' lets event names carry extra data, so an event "Show:1" matches a
        // toggleOnEvent of "Show".
        var eventSlice = eventName.Split(':');
        if (eventSlice[0] == toggleOnEvent)
        {
            _animationName = _animator.CurrentClip.name;
            foreach (var obj in _objectsToToggle)
            {
                obj.SetActive(true);
            }
        }
        else if (eventSlice[0] == toggleOffEvent)
        {
            _animationName = "";
            foreach (var obj in _objectsToToggle)
            {
                obj.SetActive(false);
            }
        }
    }
}
