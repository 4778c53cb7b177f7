using UnityEngine;

// An effect camera that shakes with the main camera: the ScreenshakeManager sets _shake each frame and the camera
// sits at its rest position offset by it.
public class FX_Camera : MonoBehaviour
{
    [System.NonSerialized]
    public Vector3 _shake;

    private Vector3 _restPosition;

    void Awake()
    {
        _restPosition = transform.localPosition;
    }

    void LateUpdate()
    {
        transform.localPosition = _restPosition + _shake;
    }
}
