/*
 * Fades lights from their intensities at enable time toward one target intensity after an optional
 * delay. It starts a sequence on enable and ends it once the delay plus fade time has elapsed.
 */
using UnityEngine;

public class FadeLight : SequentiableBehaviour
{
    public LightStruct[] _animatedLights;
    public float _targetIntensity = 1;
    public float _fadeTime = 1;

    public float _timeBeforeFade;
    private float _fadeTimer = 0;

    void OnEnable()
    {
        StartSequence();
        _fadeTimer = 0f;
        // Starting intensities are recaptured on every enable, so a repeated fade begins from
        // wherever the lights were left.
        InitializeIntensity();
    }

    void LateUpdate()
    {
        if (_fadeTimer < _timeBeforeFade + _fadeTime)
        {
            _fadeTimer += Time.deltaTime;

            if (_fadeTimer > _timeBeforeFade)
            {
                // Example: delay 1, fade 2 and timer 2 give a lerp of 0.5, which is halfway to the
                // target. Clamp01 stops the last frame from overshooting.
                float lerpValue = _fadeTimer > _timeBeforeFade ? Mathf.Clamp01((_fadeTimer - _timeBeforeFade) / _fadeTime) : 0f;
                UpdateIntensity(lerpValue);
            }
        }
        else
        {
            EndSequence();
        }
    }

    private void InitializeIntensity()
    {
        for (int i = 0; i < _animatedLights.Length; i++)
        {
            _animatedLights[i].initialIntensity = _animatedLights[i].animatedLight.intensity;
        }
    }

    private void UpdateIntensity(float lerpValue)
    {
        for (int i = 0; i < _animatedLights.Length; i++)
        {
            _animatedLights[i].animatedLight.intensity = Mathf.Lerp(_animatedLights[i].initialIntensity, _targetIntensity, lerpValue);
        }
    }

    [System.Serializable]
    public class LightStruct
    {
        public Light animatedLight;
        [HideInInspector]
        public float initialIntensity;

    }
}
