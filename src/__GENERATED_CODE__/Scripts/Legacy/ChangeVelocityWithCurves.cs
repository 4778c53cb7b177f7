/*
 * Each physics step, sets the rigidbody's x and y velocity from two separate curves sampled at a
 * running timer.
 */
using UnityEngine;

public class ChangeVelocityWithCurves : MonoBehaviour
{
    public Rigidbody2D _rigidbody;
    public AnimationCurve _xCurve;
    public AnimationCurve _yCurve;
    public bool _randomAnimStart = false;

    private float _timer;

    private void OnEnable()
    {
        // A random start picks a time up to the longer curve's last key, which offsets instances
        // from each other. Each curve needs at least one key.
        _timer = _randomAnimStart ? Random.value * Mathf.Max( _xCurve.keys[ _xCurve.length - 1 ].time, _yCurve.keys[ _yCurve.length - 1 ].time ) : 0;
    }

    void FixedUpdate()
    {
        _rigidbody.velocity = new Vector2( _xCurve.Evaluate( _timer ), _yCurve.Evaluate( _timer ) );
        _timer += Time.deltaTime;
    }
}
