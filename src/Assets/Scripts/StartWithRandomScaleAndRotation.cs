using UnityEngine;

public class StartWithRandomScaleAndRotation : MonoBehaviour
{ // Start with a random scale (Z is always 1)
    public Vector2 _minScale = Vector2.one;
    public Vector2 _maxScale = Vector2.one;
    public bool _useSingleScaleValue = false;

    public float _maxAngle = 180;

    /// <summary>
    /// Uses OnEnable, so scale and rotation are rerolled every time the object is activated.
    /// </summary>
    private void OnEnable()
    {
        if (_useSingleScaleValue)
        {
            // Only the x components of the min and max are read in this mode.
            float scaleValue = Mathf.Lerp(_minScale.x, _maxScale.x, Random.value); // Probably want it to grow proportionally, so use 1 value for both
            transform.localScale = new Vector3(scaleValue, scaleValue, 1);
        }
        else
        {
            transform.localScale = new Vector3(Mathf.Lerp(_minScale.x, _maxScale.x, Random.value), Mathf.Lerp(_minScale.y, _maxScale.y, Random.value), 1);
        }

        // The angle is uniform in [-_maxAngle, _maxAngle]. It overwrites the world rotation.
        transform.rotation = Quaternion.AngleAxis(_maxAngle * 2 * Random.value - _maxAngle, Vector3.forward);
    }
}
