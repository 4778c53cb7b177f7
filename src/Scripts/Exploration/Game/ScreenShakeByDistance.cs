/*
 * Adds its own endless ScreenShake whose strength is set from a 0-to-1 distance effect value,
 * mapped between _minIntensity and _maxIntensity.
 */
using UnityEngine;

public class ScreenShakeByDistance : ApplyEffectByDistance {

    public float _minIntensity;
    public float _maxIntensity;

    private ScreenShake _screenshake;

    protected virtual void Awake() {

        _screenshake = gameObject.AddComponent<ScreenShake>();
        _screenshake._Time = 0;
        _screenshake._intensity = _minIntensity;

        // AddComponent already ran OnEnable with the default settings and scheduled a stop after
        // one second; cycling enabled restarts the shake with _Time 0, so it never stops.
        _screenshake.enabled = false;
        _screenshake.enabled = true;
    }

    protected override void ApplyEffect(float intensity) {

        // Lerp clamps its input, e.g. min 0.1, max 0.5 and value 0.5 give 0.3; setting the used
        // intensity directly applies it at the next target change.
        float targetIntensity = Mathf.Lerp(_minIntensity, _maxIntensity, intensity);
        _screenshake._intensity = targetIntensity;
        _screenshake.ChangeUsedIntensity(targetIntensity);

    }

}
