/*
 * Copies one tk2d camera's zoom factor onto another every frame.
 */
using UnityEngine;

public class SyncCameraZoom : MonoBehaviour {

    public tk2dCamera _toCamera;
    public tk2dCamera _fromCamera;

    private void OnEnable() {
        // Copies at once on enable so the cameras match before the first Update.
        Update();
    }

    private void Update() {
        _toCamera.ZoomFactor = _fromCamera.ZoomFactor;
    }

}
