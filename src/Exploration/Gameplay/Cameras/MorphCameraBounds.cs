/*
 * While enabled, asks each target CameraBounds to morph to _newSize around _boundCenter over
 * _inTime, and can add a forced speed modifier to the exploration camera's controller. On disable
 * it removes the morph over _outTime and withdraws the same speed modifier. The morph is not
 * removed if auto removal was switched off. Subclasses change which bounds are affected by
 * overriding GetTargetCameraBounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class MorphCameraBounds : MonoBehaviour
{
    public CameraBounds _targetCameraBound;
    public float _inTime, _outTime;
    public ObjectTarget _boundCenter;
    [Tooltip("Should either the character or the morphed camera bound center be moving, increase this value in case of weird camera behaviour.")]
    public float _overrideMorphPositionSpeed = -1f, _overrideMorphScaleSpeed = -1f;
    [UnityEngine.Serialization.FormerlySerializedAs("_newExtent")]
    public Vector2 _newSize;
    public bool _isStaticBound = true;

    public bool _autoRemoval = true;

    private CameraController _cameraController;

    public float _forceSpeedModifier = 1.0f;

    protected virtual bool AutomaticTarget() { return false; }
    protected virtual List<CameraBounds> GetTargetCameraBounds()
    {
        return new List<CameraBounds>() { _targetCameraBound };
    }

    protected virtual void OnEnable()
    {
        if (_cameraController == null)
        {
            _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        }
        foreach (CameraBounds bound in GetTargetCameraBounds())
        {
            // The bound counts as static only when a center object is given.
            bound.AddMorph(_boundCenter, _boundCenter != null ? _isStaticBound : false, _newSize, _inTime, _overrideMorphPositionSpeed, _overrideMorphScaleSpeed);
        }

        // A negative _forceSpeedModifier skips registration. OnDisable removes the same value, so
        // it should not change while enabled.
        if (_forceSpeedModifier >= 0)
        {
            _cameraController.AddForceSpeedModifier(_forceSpeedModifier);    
        }
    }

    protected virtual void OnDisable()
    {
        if (_autoRemoval)
        {
            foreach (CameraBounds bound in GetTargetCameraBounds())
            {
                bound.RemoveMorph(_outTime, _overrideMorphPositionSpeed, _overrideMorphScaleSpeed);
            }
        }

        if (_forceSpeedModifier >= 0)
        {
            _cameraController.RemoveForceSpeedModifier(_forceSpeedModifier);
        }
    }

    /// <summary>
    /// Lets other code keep the morph active after this component is disabled.
    /// </summary>
    public void SetAutoRemoval(bool autoRemove)
    {
        _autoRemoval = autoRemove;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(_boundCenter.transform.position, _newSize);
    }
}
