using UnityEngine;

// Keeps a UI element over a world object: places it at the screen point of that object as the camera sees it.
public class TransformToUISpace : MonoBehaviour
{
    public Transform _worldSpacePosition;
    public Camera _camera;

    private void LateUpdate()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        Camera camera = _camera != null ? _camera : System.Array.Find(Camera.allCameras, c => c.CompareTag("MainCamera"));
        if (camera == null || _worldSpacePosition == null)
        {
            return;
        }
        Vector3 screenPoint = camera.WorldToScreenPoint(_worldSpacePosition.position);
        transform.position = new Vector3(screenPoint.x, screenPoint.y, transform.position.z);
    }
}
