using UnityEngine;

// Translates object over a length of time.
// Sequence is capable of waiting for a given period of time before executing.

public class TranslationSequence : SequentiableBehaviour
{
    public float				_translationTime;
	public float                _timeBeforeTranslation;

  	public Vector3				_translation;

	// Translating object, can either be a transform or an Object Target
	[Tooltip("Translating object, can either be a transform or an Object Target")]
	public Transform			_target;

	// Will use an animation curve to translate
	public bool                 _useAnimationCurve;
    public bool                 _useSmoothStep = true;

	// Will use the same starting position, overriding all position edits mid-transition.
	public bool					_alwayUseSameStartPosition;
    public AnimationCurve       _animationCurve;
    
    public TimeMode				_timeMode;

	// Will translate back to its original position at OnDisable (if one is enabled while it's translating, object will lerp back to its original position)
	public bool					_restorePositionOnDisable;

	protected Vector3			_endPosition;
	private Vector3				_initialPosition;

	private float				_startTime;

	/// <summary>
	/// An ObjectTarget is resolved once, here. _target becomes the closest transform for the
	/// lifetime of this component.
	/// </summary>
	protected virtual void Awake()
	{
		ObjectTarget target = _target.GetComponent<ObjectTarget>();
		if (target != null)
		{
			_target = target.GetClosestTarget(transform, float.MaxValue).transform; 
		}

		_initialPosition = _target.localPosition;
		_endPosition = _target.localPosition + _translation;
	}

	protected virtual void OnEnable()
	{
        StartSequence();

        if(!_alwayUseSameStartPosition)
		{
			_initialPosition = _target.localPosition;
			_endPosition = _target.localPosition + _translation;
		}

		_startTime = GameUtil.GetCurrentTime(_timeMode);
	}

    protected virtual void FixedUpdate()
    {
		// Stays 0 during _timeBeforeTranslation, e.g. delay 1 s and time 2 s: at 2 s elapsed (2 −
		// 1) / 2 = 0.5.
		float lerpValue = Mathf.Clamp01((GameUtil.GetCurrentTime(_timeMode) - (_startTime + _timeBeforeTranslation)) / _translationTime);
        float movementValue = CalculateMovement(lerpValue);

        _target.localPosition = Vector3.Lerp(_initialPosition, _endPosition, movementValue);

        // Ends on elapsed time. Curve shaping is applied only to the movement value.
        if (lerpValue >= 1)
        {
            EndSequence();
        }
    }

	/// <summary>
	/// The curve is applied first, then smooth step. Subclasses can override this to shape movement
	/// differently.
	/// </summary>
	protected virtual float CalculateMovement(float lerpValue)
	{
        // Uses animation curve to calculate lerpValue
        if (_useAnimationCurve)
        {
            lerpValue = _animationCurve.Evaluate(lerpValue);
		}

        if (_useSmoothStep)
        {
            lerpValue = Mathf.SmoothStep(0, 1, lerpValue);
        }

		return lerpValue;
	}

	private void OnDisable()
	{
		if (_restorePositionOnDisable)
		{
			// Moves straight to the start recorded at the last enable, or at Awake when
			// _alwayUseSameStartPosition is set.
			_target.localPosition = _initialPosition;
		}
	}
}
