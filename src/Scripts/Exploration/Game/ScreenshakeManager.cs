/*
 * Gathers all running ScreenShake components and each frame sets the main camera's local offset
 * and every FX_Camera's shake to the sum of their displacements. ScreenShake adds and removes
 * itself through the GameUtil reference set in Awake. Controller vibration is started and stopped
 * alongside when enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenshakeManager : MonoBehaviour {

    public bool _addVibrationWithScreenshake = true;

    private FX_Camera[] _fxCameras;

    private List<ScreenShake> _activeScreenshakes = new List<ScreenShake>();

    public void Awake() {
        GameUtil.ScreenshakeManager = this;

        _fxCameras = GameUtil.mainCamera.GetComponentsInChildren<FX_Camera>();
    }

    public void AddScreenshake(ScreenShake screenshake, int playerIdVibrations) {
        _activeScreenshakes.Add(screenshake);

        if (_addVibrationWithScreenshake) {
            GameUtil.VibrationManager.StartVibrations(screenshake._intensity, screenshake._Time, playerIdVibrations);
        }
    }

    public void RemoveScreenshake(ScreenShake screenshake, int playerIdVibrations) {
        _activeScreenshakes.Remove(screenshake);

        if (_addVibrationWithScreenshake) {
            // Stops all vibrations for that player id, whichever shake was removed.
            GameUtil.VibrationManager.StopVibrations(playerIdVibrations);
        }
    }

    protected virtual void Update() {

        // Resetting x and y each frame while keeping z stops offsets from building up across
        // frames.
        GameUtil.mainCamera.transform.localPosition = new Vector3(0, 0, GameUtil.mainCamera.transform.localPosition.z);

        for (int i = 0; i < _fxCameras.Length; ++i) {
            _fxCameras[i]._shake = Vector3.zero;
        }

        foreach (var screenshake in _activeScreenshakes) {

            // Dividing by the zoom factor keeps the on-screen shake size steady: a displacement of
            // 0.2 at zoom 2 moves the camera 0.1.
            Vector3 dispacement = (Vector3)screenshake.screenshakeDisplacement / GameUtil.ExplorationCamera.ZoomFactor;
            GameUtil.mainCamera.transform.localPosition += dispacement;

            for (int i = 0; i < _fxCameras.Length; ++i) {
                _fxCameras[i]._shake += dispacement;
            }
        }
    }

}
