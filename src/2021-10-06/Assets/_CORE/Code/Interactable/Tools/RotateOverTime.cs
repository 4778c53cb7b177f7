/*
 * Spins the object around _rotationAxis in degrees per second, at a speed chosen on each enable.
 */
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public float _rotationSpeed = 0.5f;
    public bool _startAtRandomRotation = true;

    public Vector3 _rotationAxis = Vector3.forward;
    public float _additionalRandomSpeed;
    public bool _randomDirection;

    float _speed;

    private void OnEnable()
    {
        if(_randomDirection && Random.value > 0.5f)
        {
            // Flips the stored field itself, so the sign can change again on every enable.
            _rotationSpeed = -_rotationSpeed;
        }
        if(_startAtRandomRotation)
        {
            transform.rotation = Quaternion.Euler(0f, 0f, Random.value * 360f);
        }

        // The extra is added after any flip. Example: -0.5 plus 0.3 gives -0.2, a slower reverse
        // spin.
        _speed = _rotationSpeed + Random.Range(0f, _additionalRandomSpeed);
    }

    private void Update()
    {
        transform.Rotate(_rotationAxis, _speed * Time.deltaTime);
    }
}
