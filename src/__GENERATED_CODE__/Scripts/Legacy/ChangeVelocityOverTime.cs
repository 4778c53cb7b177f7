/*
 * Keeps the rigidbody's direction while ramping its speed from _initialVelocity to a random final
 * speed between the two bounds over _changeTime seconds, then disables itself.
 */
using UnityEngine;

public class ChangeVelocityOverTime : MonoBehaviour
{
    public float _initialVelocity;
    public float _minFinalVelocity;
    public float _maxFinalVelocity;
    public float _changeTime;

    private float _finalVelocity;
    private Rigidbody2D _rigidbody;
    private float _changeTimer;

    private void Start()
    {
        _rigidbody = GetComponentInParent<Rigidbody2D>();
        // A body at rest normalizes to a zero vector, so it stays at rest.
        _rigidbody.velocity = _rigidbody.velocity.normalized * _initialVelocity;

        _finalVelocity = Mathf.Lerp( _minFinalVelocity, _maxFinalVelocity, Random.value );
    }

    private void Update()
    {
        _changeTimer += Time.deltaTime;

        if ( _changeTimer < _changeTime )
        {
            // Example: initial 10, final 4, changeTime 2. At 0.5 s the lerp factor is 0.25, giving
            // a speed of 8.5.
            _rigidbody.velocity = _rigidbody.velocity.normalized * Mathf.Lerp( _initialVelocity, _finalVelocity, Mathf.Clamp01( _changeTimer / _changeTime ) );
        }
        else
        {
            _rigidbody.velocity = _rigidbody.velocity.normalized * _finalVelocity;

            enabled = false;

        }
    }

}
