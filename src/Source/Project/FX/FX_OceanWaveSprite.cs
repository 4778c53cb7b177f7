/*
 * Animates one wave sprite's y scale and alpha through a cycle lasting _cycleTimeInSeconds,
 * followed by a pause. It has no Update of its own. It registers with FX_OceanWaveUpdater on
 * enable, unregisters on disable, and is advanced through UpdateWave.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_OceanWaveSprite : MonoBehaviour {
    
    public float _cycleTimeInSeconds;
    public float _delayBetweenCycles;
    public AnimationCurve _scaleYCurve;
    public AnimationCurve _opacityCurve;
    
    Vector3 _initialScale;
    float _cycle;
    float _delayTimer;
    bool _initialized;
    SpriteRenderer _spriteRenderer;

    public FX_OceanWaveUpdater _updaterScript;

    void OnEnable() {
        // The initial scale and a random starting delay are captured only once, so re-enabling the
        // sprite does not compound the scale or reset its phase.
        if (!_initialized) {
            _initialScale = transform.localScale;
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _delayTimer = Random.Range(0, _delayBetweenCycles);
            _initialized = true;
        }
        

        _updaterScript.AddWave(this);
    }

    void OnDisable() {
        _updaterScript._waveScriptList.Remove(this);
    }


    public void UpdateWave() {        

        if (_delayTimer <= 0) {
            // The cycle advances only after the delay runs out. A 2 s cycle advances it by 0.5 per
            // second.
            _cycle += Time.deltaTime * (1f / _cycleTimeInSeconds);
        }

        // At the end of a cycle, _cycle resets to 0 and the delay restarts. During the pause the
        // curves are sampled at 0, so the sprite holds its start-of-cycle look.
        if (_cycle >= 1) {
            _cycle = 0;
            _delayTimer = _delayBetweenCycles;
        }

        transform.localScale = new Vector3(_initialScale.x, _initialScale.y * _scaleYCurve.Evaluate(_cycle), _initialScale.z);
        Color color = _spriteRenderer.color;
        color.a = _opacityCurve.Evaluate(_cycle);
        _spriteRenderer.color = color;

        // The timer keeps counting down during the cycle too, so it goes negative until the next
        // reset.
        _delayTimer -= Time.deltaTime;
    }
}
