using UnityEngine;

// Translates object over a length of time using a straight lerp.
// Does not use the AnimationCurve toggle
// Sequence is capable of waiting for a given period of time before executing.

    /*  The following conditions are meant to cover many use cases 
    *   When _alwayUseSameStartPosition is not checked
    *   If _overrideTranslationWithDestination isn't check, the movements will be added to the starting position
    *   If _overrideTranslationWithDestination is check and a transform is given for _destination, movement will be overridden to try to move at the destination position,creating a pseudo-parent/child relationship
    *   If _overrideTranslationWithDestination is check and no transform is given, the movement will be added to the starting position.
    *
    *   When _alwayUseSameStartPosition is checked
    *   If _overrideTranslationWithDestination isn't check, the movements will be added to the starting position when OnEnable is first called
    *   If _overrideTranslationWithDestination is check and a transform is given for _destination, movement will always will be overridden to try to move at the destination position, creating a pseudo-parent/child relationship
    *   If _overrideTranslationWithDestination is check and no transform is given, the movement will be added to the starting position and will only be calculated on the first OnEnable.
    */

public class TranslationFancySequence : SequentiableBehaviour
{
	public float				_translationTime;
	public float                _timeBeforeTranslation;

    public bool                 _overrideTranslationWithDestination;

    // The translation that will occur
    public Vector3              _translation;

    // Can either be a transform or an Object Target
    [Tooltip("Can either be a transform or an Object Target")]
    public Transform				_destination;

    [Space(10)]
	// Translating object, can either be a transform or an Object Target
	[Tooltip("Translating object, can either be a transform or an Object Target")]
	public Transform			_target;

	public bool					_alwayUseSameStartPosition;
	
	public AnimationCurve		_animationCurveX;
	public AnimationCurve		_animationCurveY;

	public TimeMode				_timeMode;

	/// <summary>
	/// Protected so subclasses can read or change the end position.
	/// </summary>
	protected Vector3			_endPosition;
	private Vector3				_initialPosition;

	private float				_startTime;

	/// <summary>
	/// An ObjectTarget is resolved once, here. _target is replaced by the closest transform, and
	/// every later enable moves that same object.
	/// </summary>
	private void Awake()
	{
		ObjectTarget target = _target.GetComponent<ObjectTarget>();
		if (target != null)
		{
			_target = target.GetClosestTarget(transform, float.MaxValue).transform; 
		}

        if(_overrideTranslationWithDestination && _destination != null)
        {
            ObjectTarget destination = _destination.GetComponent<ObjectTarget>();
            if (destination != null)
            {
                _destination = destination.GetClosestTarget(transform, float.MaxValue).transform;
            }
        }

		_initialPosition = _target.localPosition;

        if (_overrideTranslationWithDestination && _destination != null)
        {
            // Adds a world-space offset to a local start. This lands on _destination when the
            // parent is unrotated and unscaled, e.g. local (1,0,0), world (2,0,0), destination
            // (5,0,0) gives end (4,0,0).
            _endPosition = (_destination.position - _target.position) + _initialPosition;
        }
        else
        {
            _endPosition = _target.localPosition + _translation;
        }
	}

	void OnEnable()
	{
		StartSequence();

		// When set, the start and end from Awake are reused, so each run restarts from the
		// original point.
		if (!_alwayUseSameStartPosition)
		{
			_initialPosition = _target.localPosition;

			if (_overrideTranslationWithDestination && _destination != null)
            {
                _endPosition = (_destination.position - _target.position) + _initialPosition;
            }
            else
            {
                _endPosition = _target.localPosition + _translation;
            }
		}

		_startTime = GameUtil.GetCurrentTime(_timeMode);
    }

    void Update()
    {
		// Stays 0 during _timeBeforeTranslation, e.g. delay 1 s and time 2 s: at 2 s elapsed (2 −
		// 1) / 2 = 0.5.
		float lerpValue = Mathf.Clamp01((GameUtil.GetCurrentTime(_timeMode) - (_startTime + _timeBeforeTranslation)) / _translationTime);

		// X and Y each scale the offset by their own curve; z is interpolated linearly.
		float lerpedX = _initialPosition.x + ((_endPosition.x - _initialPosition.x) * _animationCurveX.Evaluate(lerpValue));
		float lerpedY = _initialPosition.y + ((_endPosition.y - _initialPosition.y) * _animationCurveY.Evaluate(lerpValue));

		_target.localPosition = new Vector3(lerpedX, lerpedY, Mathf.Lerp(_initialPosition.z, _endPosition.z, lerpValue));

        // Ends on elapsed time, whatever the curves return at 1.
        if (lerpValue >= 1)
        {
            EndSequence();
        }
    }
}
