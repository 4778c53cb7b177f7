/*
 * Pushes its own VignetteSetup onto the exploration camera's CameraVignetteManager while enabled,
 * and removes that same instance when disabled.
 */
using UnityEngine;

public class ChangeVignetteSetup : MonoBehaviour
{
    public CameraVignetteManager.VignetteSetup _vignetteSetup;

    CameraVignetteManager _vignetteManager;

    void OnEnable()
    {
        if (_vignetteManager == null)
        {
            _vignetteManager = GameUtil.ExplorationCamera.GetComponent<CameraVignetteManager>();
        }
        _vignetteManager.AddVignetteSetup(_vignetteSetup);
    }

    void OnDisable()
    {
        if (_vignetteManager == null)
        {
            _vignetteManager = GameUtil.ExplorationCamera.GetComponent<CameraVignetteManager>();
        }
        // VignetteSetup does not override equality, so removal matches the exact object added in
        // OnEnable.
        _vignetteManager.RemoveVignetteSetup(_vignetteSetup);
    }
}
