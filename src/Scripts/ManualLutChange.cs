/*
 * Crossfades camera LUTs, light intensity, water, sky and tagged colours between two
 * LutTransitions sets. Awake points each matching camera LUT define at the first set's LUT as
 * start and the second set's as end, then sets the blend to 1 and applies it. StartLutTransition
 * flips the goal between 0 and 1, and Update drives the manager's _lerpValue toward that goal over
 * _lutTransitionTime using normal game time. UpdateLutTransition pushes the current blend value to
 * every target.
 */
using System.Collections.Generic;
using UnityEngine;

public class ManualLutChange : MonoBehaviour
{
    public float _lutTransitionTime = 3;
    public LutTransitions _firsttLutTransitions;
    public LutTransitions _secondLutTransitions;
    public Material _skySharedMaterial;

    CameraLutLayerManager _lutManager;

    int _topSkyColorId;
    int _bottomSkyColorId;

    float _goalLerpValue;
    float _lerpStartTime;

    public void Awake()
    {
        _lutManager = GameUtil.ExplorationCamera.GetComponent<CameraLutLayerManager>();
        _topSkyColorId = Shader.PropertyToID("_TopColor");
        _bottomSkyColorId = Shader.PropertyToID("_BotColor");
        for (int i = 0; i < _secondLutTransitions.lutChanges.Count; i++)
        {
            LutChange endLutChange = _secondLutTransitions.lutChanges[i];
            LutChange beginLutChange = _firsttLutTransitions.lutChanges.Find(p => p.lutLayerType == endLutChange.lutLayerType);
            // A layer missing from the first set uses the second set's LUT at both ends, so it
            // never visibly changes.
            if (beginLutChange == null)
            {
                beginLutChange = endLutChange;
            }
            List<CameraLutLayerManager.CameraLutDefine> lutDefines = _lutManager._cameraLutDefines.FindAll(p => p._lutLayerType == endLutChange.lutLayerType);
            foreach (CameraLutLayerManager.CameraLutDefine define in lutDefines)
            {
                define.lut1 = beginLutChange.lut;
                define.lut2 = endLutChange.lut;
                define.curve = endLutChange.transition;
            }
        }
        // Applies the blend once at 1 so the second set's values are in place right after Awake.
        _lutManager._lerpValue = 1;
        UpdateLutTransition();
    }

    public void StartLutTransition()
    {
        _lerpStartTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
        // Each call reverses the target end and restarts the timer from now.
        if (_goalLerpValue == 0)
        {
            _goalLerpValue = 1;
        }
        else
        {
            _goalLerpValue = 0;
        }
    }

    private void Update()
    {
        if (_lutManager._lerpValue != _goalLerpValue)
        {
            // Example: with _lutTransitionTime 3, 1.5 s elapsed gives 0.5 either way; at 0.6 s it
            // is 0.2 toward goal 1 and 0.8 toward goal 0. Once the value equals the goal, the
            // check above stops further updates.
            float lerpValue = Mathf.Clamp01((GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) - _lerpStartTime) / _lutTransitionTime);
            if (_goalLerpValue == 0) { lerpValue = 1 - lerpValue; }
            _lutManager._lerpValue = lerpValue;
            UpdateLutTransition();
        }
    }

    void UpdateLutTransition()
    {
        // Light follows the raw blend linearly, while water and sky colours are first reshaped by
        // the second set's curves.
        _lutManager._lightIntensity = Mathf.Lerp(_firsttLutTransitions.lightModifier, _secondLutTransitions.lightModifier, _lutManager._lerpValue);
        float colorLerpValue = _secondLutTransitions.waterTransition.Evaluate(_lutManager._lerpValue);
        GameUtil.WaterShaderDataManager._frontWaterColor = Color.Lerp(_firsttLutTransitions.frontWaterColor, _secondLutTransitions.frontWaterColor, colorLerpValue);
        GameUtil.WaterShaderDataManager._backWaterColor = Color.Lerp(_firsttLutTransitions.backWaterColor, _secondLutTransitions.backWaterColor, colorLerpValue);
        if (_skySharedMaterial != null)
        {
            float skyLerpValue = _secondLutTransitions.skyTransition.Evaluate(_lutManager._lerpValue);
            _skySharedMaterial.SetColor(_topSkyColorId, Color.Lerp(_firsttLutTransitions.skyTopColor, _secondLutTransitions.skyTopColor, skyLerpValue));
            _skySharedMaterial.SetColor(_bottomSkyColorId, Color.Lerp(_firsttLutTransitions.skyBottomColor, _secondLutTransitions.skyBottomColor, skyLerpValue));
        }

        for (int i = 0; i < _secondLutTransitions.colorChanges.Count; i++)
        {
            ColorChangeTag tag = _secondLutTransitions.colorChanges[i].colorChangeTag;
            Color finalTagColor = _secondLutTransitions.colorChanges[i].color;
            ColorChange initialColorChange = _firsttLutTransitions.colorChanges.Find(p => p.colorChangeTag == tag);
            // A tag only in the second set keeps its final colour at both ends; tags only in the
            // first set are never written.
            Color initialTagColor = initialColorChange != null ? initialColorChange.color : finalTagColor;
            GameUtil.tagColorChanges.SetColor((int)tag, Color.Lerp(initialTagColor, finalTagColor, _lutManager._lerpValue));
        }
    }

    public void OnDestroy()
    {
        // Writes fixed colours back on destroy, because SetColor on a shared material changes it
        // for every renderer that uses it.
        if (_skySharedMaterial != null)
        {
            _skySharedMaterial.SetColor(_topSkyColorId, Color.blue);
            _skySharedMaterial.SetColor(_bottomSkyColorId, Color.cyan);
        }
    }
}
