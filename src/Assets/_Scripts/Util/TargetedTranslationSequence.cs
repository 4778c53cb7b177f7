/*
 * Runs a sequence step that moves _translatingObject in x and y from its position on enable toward
 * the closest ObjectTarget position plus _offset, keeping its z. The target is looked up again
 * every Update, so a moving target is followed. Progress is elapsed time over _translationTime,
 * optionally shaped by the curve and then by smoothstep, and the step ends once progress reaches
 * 1.
 */
using UnityEngine;

// Translates to current target's position
public class TargetedTranslationSequence : SequentiableBehaviour
{
    public float						_translationTime;

    public ObjectTarget					_objectTarget;

    // Translating object
    public Transform					_translatingObject;

    // Offset added to the target's position.
    public Vector2						_offset;

    public bool							_useAnimationCurve;
    public AnimationCurve				_animationCurve;
    public bool                         _useSmoothStep = true;

    public TimeMode						_timeMode;

    private Vector2				        _initialPosition;
    private float						_startTime;

    void OnEnable()
    {
        StartSequence();

        // Captured after StartSequence, so each enable restarts from the current position.
        _initialPosition = _translatingObject.position;
        _startTime = GameUtil.GetCurrentTime(_timeMode);
    }
    
    void Update()
    {
        float lerpValue = (GameUtil.GetCurrentTime(_timeMode) - _startTime) / _translationTime;

		if (_useAnimationCurve)
		{
			lerpValue = _animationCurve.Evaluate(lerpValue);
		}

        if(_useSmoothStep)
        {
            lerpValue = Mathf.SmoothStep(0, 1, lerpValue);
        }

        Vector2 lerpedPosition = Vector2.Lerp(_initialPosition, (Vector2)_objectTarget.GetClosestTarget(transform, float.MaxValue).transform.position + _offset, lerpValue);

        _translatingObject.position = new Vector3(lerpedPosition.x, lerpedPosition.y, _translatingObject.position.z);

        if (lerpValue >= 1)
        {
            EndSequence();
        }
    }
}
