/*
 * Applies a character bias and edge value to the exploration camera's CameraController while
 * enabled, and withdraws the same values when disabled.
 */
using UnityEngine;

public class ChangeCameraCharacterBias : MonoBehaviour
{
    public float _characterBias, _characterEdge;

    CameraController _cameraController;

    void Awake()
    {
        _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
    }

    void OnEnable()
    {
        _cameraController.AddCharacterBiasChange(_characterBias);
        _cameraController.AddCharacterEdgeChange(_characterEdge);
    }

    void OnDisable()
    {
        // Removal passes the current field values, so these need to match what OnEnable added.
        _cameraController.RemoveCharacterBiasChange(_characterBias);
        _cameraController.RemoveCharacterEdgeChange(_characterEdge);
    }
}
