/*
 * Animates mist sprites from one master opacity. Each sprite's color comes from its day-cycle
 * gradient; its alpha is scaled by its own goal opacity and reduced by a random flicker, and it
 * spins at its own rate. Update can ease the master opacity toward a target, switches the sprites
 * off near zero unless told to keep them, and sets a low-mist material's opacity from camera zoom.
 * Flash and ResetFlash allow one jump to full opacity between resets.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_MistEnvironment : MonoBehaviour
{
    [System.Serializable]
    public class MistSpriteElement
    {
        public SpriteRenderer sprite;
        public float spinSpeed;
        public float goalOpacity;
        public float flickerIntensity;
        public Gradient _dayNightCycleColors;
    }

    public List<MistSpriteElement> _spriteList;

    public float opacity;
    bool canFlash = true;
    public bool _seekTargetOpacity;
    public float _targetOpacity;
    public float _seekRate;

    public bool _keepEnabledWhenOpacityIsZero;

    public Material _lowHangingMistMaterial;
    public AnimationCurve _lowHangingMistZoomOpacity;

    /// <summary>
    /// Tracks whether the sprites are enabled, so they are toggled only when opacity crosses the
    /// 0.001 threshold.
    /// </summary>
    bool _onState = true;

    tk2dCamera _tk2dcam;

    // Start is called before the first frame update
    void Start()
    {
        _tk2dcam = GameUtil.mainCamera.GetComponent<tk2dCamera>();
        float t = GameUtil.DayScheduleManager.GetTimeProgress(0f, 24f, true);
        foreach (MistSpriteElement element in _spriteList) {
            // Mathf.Lerp clamps, so opacity above 1 acts as 1. Goal 0.8 at opacity 0.5 gives 0.4;
            // with a gradient alpha of 1 and flicker 0.1, the final alpha lands between 0.3 and
            // 0.4.
            float op = Mathf.Lerp(0f, element.goalOpacity, opacity);
            Color dayColor = element._dayNightCycleColors.Evaluate(t);
            element.sprite.color = new Color(
                dayColor.r,
                dayColor.g,
                dayColor.b,
                (dayColor.a * op) - Random.Range(0f, element.flickerIntensity)
            );
        }
    }

    // Update is called once per frame
    public void Update()
    {
        float t = GameUtil.DayScheduleManager.GetTimeProgress(0f, 24f, true);
        // Low mist fades by camera zoom through the curve, independent of the master opacity.
        _lowHangingMistMaterial.SetFloat("_Opacity", _lowHangingMistZoomOpacity.Evaluate(_tk2dcam.ZoomFactor));
        if (_seekTargetOpacity) {
            // Closes a fraction of the remaining gap each frame: at rate 2 with 0.1-second frames,
            // 0 toward 1 goes 0.2, then 0.36.
            opacity = Mathf.Lerp(opacity, _targetOpacity, Time.deltaTime * _seekRate);
        }
        if (_keepEnabledWhenOpacityIsZero == false) {
            if (opacity <= 0.001f && _onState) {
                _onState = false;
                foreach (MistSpriteElement element in _spriteList) {
                    element.sprite.enabled = false;
                }
            }
            if (opacity > 0.001f && _onState == false) {
                _onState = true;
                foreach (MistSpriteElement element in _spriteList) {
                    element.sprite.enabled = true;
                }
            }
        }
        foreach (MistSpriteElement element in _spriteList) {
            // Disabled sprites are skipped for both color and spin; spinSpeed is in degrees per
            // second about z.
            if (element.sprite.enabled) {
                float op = Mathf.Lerp(0f, element.goalOpacity, opacity);
                Color dayColor = element._dayNightCycleColors.Evaluate(t);
                element.sprite.color = new Color(
                    dayColor.r,
                    dayColor.g,
                    dayColor.b,
                    (dayColor.a * op) - Random.Range(0f, element.flickerIntensity)
                );
                element.sprite.transform.Rotate(Vector3.forward, element.spinSpeed * Time.deltaTime);
            }
        }
    }

    public void SetTargetOpacity(float target) {
        _targetOpacity = target;
    }

    public void SetOpacity(float o)
    {
        // Applies at once rather than waiting for Update, but only to sprites that are currently
        // enabled.
        opacity = o;
        float t = GameUtil.DayScheduleManager.GetTimeProgress(0f, 24f, true);
        foreach (MistSpriteElement element in _spriteList)
        {
            if (element.sprite.enabled)
            {
                float op = Mathf.Lerp(0f, element.goalOpacity, opacity);
                Color dayColor = element._dayNightCycleColors.Evaluate(t);
                element.sprite.color = new Color(
                    dayColor.r,
                    dayColor.g,
                    dayColor.b,
                    (dayColor.a * op) - Random.Range(0f, element.flickerIntensity)
                );
            }
        }
    }
    public void Flash()
    {
        if (canFlash)
        {
            // Only the first call after ResetFlash takes effect; a seeking Update then eases
            // opacity back toward the target.
            opacity = 1;
            canFlash = false;
        }
    }

    public void ResetFlash()
    {
        canFlash = true;
    }

    public void DisableWhenOpacityIsZero(bool state) {
        // Sprites are re-enabled and _onState set true, so when disabling is now allowed, the next
        // Update switches them off again if opacity is still near zero.
        _keepEnabledWhenOpacityIsZero = !state;
        if (_onState == false) {
            foreach (MistSpriteElement element in _spriteList) {
                element.sprite.enabled = true;
            }
        }
        _onState = true;
    }

    public void SetSeekRate (float rate){
        _seekRate = rate;
    }

    //helper scripts for setting reference lists
    public void GrabAllRenderers(GameObject go)
    {
        SpriteRenderer[] renders = go.GetComponentsInChildren<SpriteRenderer>();
        if (_spriteList == null)
        {
            _spriteList = new List<MistSpriteElement>();
        }
        _spriteList.Clear();
        for (int i = 0; i < renders.Length; i++)
        {
            // Each element takes its goal opacity from the renderer's current alpha; spin, flicker
            // and gradient keep their defaults.
            MistSpriteElement t = new MistSpriteElement();
            t.sprite = renders[i];
            t.goalOpacity = renders[i].color.a;
            _spriteList.Add(t);
        }
    }
}
