using UnityEngine;

// Arrow at the edge of the screen pointing to an object that is out of the screen; hidden while the object is visible.
public class OutOfScreenPointer : MonoBehaviour
{
    public GameObject _pointOn;
    public GameObject _pointerGraphic;
    public Camera _camera;
    [Range(0f, 0.5f)]
    public float _screenMargin = 0.05f;

    private void LateUpdate()
    {
        // Without a set camera, it looks up a camera tagged MainCamera every frame, and if none is
        // found the pointer is hidden.
        Camera camera = _camera != null ? _camera : System.Array.Find(Camera.allCameras, c => c.CompareTag("MainCamera"));
        if (_pointOn == null || !_pointOn.activeInHierarchy || camera == null)
        {
            SetPointerVisible(false);
            return;
        }
        Vector3 viewport = camera.WorldToViewportPoint(_pointOn.transform.position);
        // On screen means both the viewport x and y lie within 0 to 1.
        bool onScreen = viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        SetPointerVisible(!onScreen);
        if (onScreen)
        {
            return;
        }
        // The pointer goes to the target's viewport position clamped inside the margin, at the
        // target's depth. For example, a margin of 0.05 and a target at x 1.4 place it at x 0.95.
        Vector3 clamped = new Vector3(Mathf.Clamp(viewport.x, _screenMargin, 1f - _screenMargin), Mathf.Clamp(viewport.y, _screenMargin, 1f - _screenMargin), viewport.z);
        Vector3 position = camera.ViewportToWorldPoint(clamped);
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        Vector2 direction = _pointOn.transform.position - transform.position;
        // Rotates about z so that the pointer's local x axis faces the target.
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }

    private void SetPointerVisible(bool visible)
    {
        // The check never hides this component's own object, since that would stop LateUpdate from
        // showing it again. SetActive is called only when visibility changes.
        if (_pointerGraphic != null && _pointerGraphic != gameObject && _pointerGraphic.activeSelf != visible)
        {
            _pointerGraphic.SetActive(visible);
        }
    }
}
