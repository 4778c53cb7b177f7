/*
 * Overrides the camera controller's default speed modifier while this component is enabled.
 */
using UnityEngine;

public class ChangeCameraDefaultSpeed : MonoBehaviour
{
    private CameraController _cameraController;
    public float newDefaultSpeedModifier = 0.5f;

    protected virtual void OnEnable()
    {
        if(_cameraController == null)
        {
            _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        }

        _cameraController.defaultSpeedModifier = newDefaultSpeedModifier;
    }


    protected virtual void OnDisable()
    {
        // Resets to 1.0 rather than to any earlier value, so overlapping instances do not stack
        // and the last change wins.
        _cameraController.defaultSpeedModifier = 1.0f;
    }
}
