/*
 * Registers a camera LUT define, along with this transform, with the exploration camera's
 * CameraLutLayerManager while enabled, and removes it while disabled. Awake looks the manager up
 * once; with no exploration camera or manager, both hooks do nothing. When the define can reflect
 * and a pivot point is assigned, OnEnable first sets both the define and the pivot to
 * REFLECTION_NONE and stores the pivot in the define.
 */
using System;
using UnityEngine;

public class AddCameraLutReflectionLayer : MonoBehaviour
{
    [Header("Reflection Layer Type is not used")]
    public CameraLutLayerManager.CameraLutDefine _lutReflectionDefine;
    
    [Header("Reflection point must be set to ReflectionLayerType.REFLECTION_NONE")]
    public CameraReflectionPivotPoint _reflectionPoint;

    private CameraLutLayerManager _lutManager;

    private void Reset()
    {
        _lutReflectionDefine._reflectionLayerType = ReflectionLayerType.REFLECTION_NONE;
    }

    public void Awake()
    {
        if (!GameUtil.ExplorationCamera)
        {
            return;
        }
        _lutManager = GameUtil.ExplorationCamera.GetComponent<CameraLutLayerManager>();
    }

    private void OnEnable()
    {
        // The static Equals compares references rather than using Unity's overloaded null check.
        if (_lutReflectionDefine._canReflect && !Equals( _reflectionPoint, null ))
        {
            _lutReflectionDefine._reflectionLayerType = ReflectionLayerType.REFLECTION_NONE;

            _reflectionPoint._layer = ReflectionLayerType.REFLECTION_NONE;
            _lutReflectionDefine._reflectionPivot = _reflectionPoint;
        }
        //NOTE: if lutmanager isn't found, assume scene isn't exploration, and skip.
        if (_lutManager)
        {
            _lutManager.AddCameraLutDefine(_lutReflectionDefine, transform);
        }
    }

    private void OnDisable()
    {
        //NOTE: if lutmanager isn't found, assume scene isn't exploration, and skip.
        if (_lutManager)
        {
            _lutManager.RemoveCameraLutDefine(_lutReflectionDefine);
        }
    }
}
