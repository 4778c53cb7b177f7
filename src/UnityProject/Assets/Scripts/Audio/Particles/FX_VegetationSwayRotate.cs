using UnityEngine;

// Sways a plant about its rest angle: swayDegrees wide, at swaySpeed, each plant at its own random phase.
public class FX_VegetationSwayRotate : MonoBehaviour
{
    public float swayDegrees = 5f;
    public float swaySpeed = 1f;

    private float _initialAngle;
    private float _phase;

    void Awake()
    {
        _initialAngle = transform.localEulerAngles.z;
        _phase = Random.Range(0f, 2f * Mathf.PI);
    }

    void Update()
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, _initialAngle + Mathf.Sin(swaySpeed * Time.time + _phase) * swayDegrees);
    }
}
