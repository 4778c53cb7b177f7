/*
 * Switches the camera controller into debug manual mode while enabled, and switches it back off
 * when disabled.
 */
using UnityEngine;

public class DebugCameraOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        var cc = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        cc.debugManualMode = true;
    }

    void OnDisable()
    {
        var cc = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        cc.debugManualMode = false;
    }
}
