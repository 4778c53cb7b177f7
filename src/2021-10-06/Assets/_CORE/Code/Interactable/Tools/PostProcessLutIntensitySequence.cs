/*
 * Fades an AddPostProcessLut intensity from its value at enable time to _endIntensity along an
 * animation curve, after an optional delay. It reports sequence completion when the fade ends.
 */
using UnityEngine;

public class PostProcessLutIntensitySequence : SequentiableBehaviour
{
    public AddPostProcessLut _postProcessLut;
    public float _lerpTime;
    public float _timeBeforeLerp;
    public AnimationCurve _animationCurve;
    [Range(0.0f, 1.0f)]
    public float _endIntensity;
    public TimeMode _timeMode;

    float _startIntensity;
    float _startTime;

    private void OnEnable()
    {
        StartSequence();
        _startIntensity = _postProcessLut._intensity;
        _startTime = GameUtil.GetCurrentTime(_timeMode) + _timeBeforeLerp;
        // Applies the curve's start value at once, so the delay period already shows it.
        _postProcessLut._intensity = Mathf.Lerp(_startIntensity, _endIntensity, _animationCurve.Evaluate(0.0f));
    }

    void Update()
    {
        // Checked first, so a zero _lerpTime snaps to the end value and never reaches the division
        // below. This branch keeps running every frame afterwards, but the completion event fires
        // only once. Example: enabled at 10 s with a 1 s delay and a 2 s lerp, the fade is halfway
        // at 12 s and done at 13 s.
        if(GameUtil.GetCurrentTime(_timeMode) >= _startTime + _lerpTime)
        {
            _postProcessLut._intensity = Mathf.Lerp(_startIntensity, _endIntensity, _animationCurve.Evaluate(1.0f));
            EndSequence();
        }
        else if(GameUtil.GetCurrentTime(_timeMode) > _startTime)
        {
            float lerp = Mathf.Clamp01((GameUtil.GetCurrentTime(_timeMode) - _startTime) / _lerpTime);
            _postProcessLut._intensity = Mathf.Lerp(_startIntensity, _endIntensity, _animationCurve.Evaluate(lerp));
        }
    }

    private void OnDisable()
    {
        EndSequence();
    }
}
