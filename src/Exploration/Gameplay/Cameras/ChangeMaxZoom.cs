/*
 * Registers a max zoom entry with the CameraController above the main camera. It then eases its
 * own value from the controller's current max zoom to _maxZoom over _interpTime, shaped by
 * _transitionCurve. The implicit float conversion and CompareTo both use currentCameraZoom, so
 * registered instances can be read as numbers and ordered. Disabling unregisters the entry and
 * clears its timer, flag and value, so the next enable starts a fresh transition.
 */
using UnityEngine;
using System;

public class ChangeMaxZoom : MonoBehaviour, IComparable<ChangeMaxZoom>
{
    public float _maxZoom = 1f;
    public float _interpTime = 1f;
    public AnimationCurve _transitionCurve;

    private CameraController _cameraController;
    private bool _startCameraUpdate = false;
    private float _cameraZoomOnEnable;
    public float currentCameraZoom {
        get { return _currentCameraZoom; }
    }
    private float _currentCameraZoom;

    private float _timeSinceStarted = 0;

    public static implicit operator float(ChangeMaxZoom b)
    {
        return b.currentCameraZoom;
    }

    public int CompareTo(ChangeMaxZoom b)
    {
        return currentCameraZoom.CompareTo(b.currentCameraZoom);
    }
    
    protected virtual void OnEnable()
    {
        if(_cameraController == null)
        {
            _cameraController = GameUtil.mainCamera.transform.GetComponentInParent<CameraController>();
        }
        _cameraController.AddMaxZoomChange(this);    
        if (_interpTime > 0f)
        {
            // The controller's max zoom at this moment becomes the start value of the transition.
            _cameraZoomOnEnable = _currentCameraZoom = _cameraController.GetCurrentMaxZoom();
            _startCameraUpdate = true;
        }
        else
            _currentCameraZoom = _maxZoom;
    }

    protected virtual void OnDisable()
    {
        if (_cameraController != null)
        {
            _cameraController.RemoveMaxZoomChange(this);
        }
        _timeSinceStarted = 0f;
        _startCameraUpdate = false;
        _currentCameraZoom = 0f;
    }

    void Reset()
    {
        // Default curve for a new component: a straight line from 0 to 1.
        _transitionCurve = AnimationCurve.Linear(0.0f, 0f, 1, 1f);
    }

    void Update()
    {
        if (_startCameraUpdate && _cameraController != null)
        {
            _timeSinceStarted += Time.deltaTime;
            float normalised = _timeSinceStarted / _interpTime;
            _currentCameraZoom = _cameraController.GetCurrentMaxZoom();
            // Example with a linear curve: start 3, _maxZoom 1 and _interpTime 2. After 1 s,
            // normalised is 0.5 and the value is 2.
            _currentCameraZoom = Mathf.Lerp(_cameraZoomOnEnable, _maxZoom, _transitionCurve.Evaluate(normalised));
        }
        else
            _currentCameraZoom = _maxZoom;
    }
}
