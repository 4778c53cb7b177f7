/*
 * Keeps a stack of vignette settings and blends the VignetteAndChromaticAberration component on
 * this object toward the top entry. Awake registers the manager globally and pushes the
 * component's starting values as the bottom entry. Pushing a setup, or removing the top one,
 * snapshots the current values, which may be mid-blend, and restarts the timer. The blend
 * therefore continues from where it is without a jump.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraVignetteManager : MonoBehaviour
{
    [Serializable]
    public class VignetteSetup
    {
        public float intensity;
        public Color color;
        ///<summary>If less than 0, this value is ignored.</summary>
        public float lerpTimeOverride = -1f;

        public VignetteSetup(float aIntensity, Color aColor, float aLerpTimeOverride)
        {
            intensity = aIntensity;
            color = aColor;
            lerpTimeOverride = aLerpTimeOverride;
        }
    }

    public float _lerpTime = 0.2f;

    private float _timer;

    List<VignetteSetup> _vignetteStack = new List<VignetteSetup>();
    
    VignetteAndChromaticAberration _vignette;

    VignetteSetup _startLerpSetup;

    void Awake()
    {
        GameUtil.VignetteManager = this;
        _vignette = GetComponent<VignetteAndChromaticAberration>();
        // The base entry stays at index 0, so Update always has a top entry to read.
        _vignetteStack.Add(new VignetteSetup(_vignette.intensity, _vignette.vignetteColor, -1f));
        UpdateStartLerpSetup();
        // Starting at _lerpTime still lets one Update run, which settles on the base entry at t of
        // at least 1.
        _timer = _lerpTime;
    }

    void Update()
    {
        var stackedTop = _vignetteStack[_vignetteStack.Count - 1];
        float lerpTime = stackedTop.lerpTimeOverride >= 0f ? stackedTop.lerpTimeOverride : _lerpTime;

        // The blend stops once the timer passes lerpTime. Mathf.Lerp and Color.Lerp clamp t, so an
        // overshoot on the last frame lands exactly on the target. A lerpTime of 0 runs once with
        // t = 1.
        if (_timer <= lerpTime)
        {
            _timer += Time.deltaTime;
            float lerpValue = lerpTime > 0f ? (_timer / lerpTime) : 1f;
            _vignette.intensity = Mathf.Lerp(_startLerpSetup.intensity, stackedTop.intensity, lerpValue);
            _vignette.vignetteColor = Color.Lerp(_startLerpSetup.color, stackedTop.color, lerpValue);
        }
    }

    void UpdateStartLerpSetup()
    {
        _startLerpSetup = new VignetteSetup(_vignette.intensity, _vignette.vignetteColor, 0f);
        _timer = 0f;
    }

    public void AddVignetteSetup(VignetteSetup newSetup)
    {
        UpdateStartLerpSetup();
        _vignetteStack.Add(newSetup);
    }

    public void RemoveVignetteSetup(VignetteSetup setup)
    {
        // Only removing the top entry changes the target, so only then is the blend restarted.
        bool updateStartLerpSetup = (setup == _vignetteStack[_vignetteStack.Count - 1]);
        _vignetteStack.Remove(setup);
        if (updateStartLerpSetup)
            UpdateStartLerpSetup();
    }

    public bool ContainsSetup(VignetteSetup setup)
    {
        return _vignetteStack.Contains(setup);
    }
}
