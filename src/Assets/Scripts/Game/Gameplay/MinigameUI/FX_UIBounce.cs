/*
 * Scales the transform by a sine hump that fades out linearly, starting from the scale held before
 * the bounce, and snaps back to that scale when the time runs out. Calling Bounce while a bounce
 * plays restarts the timer from the held scale, not from the swollen one.
 */
using UnityEngine;

// Bounce of a UI element: on Bounce its scale swells and settles back over the duration.
public class FX_UIBounce : MonoBehaviour
{
    public float _amplitude = 0.25f;
    public float _duration = 0.3f;
    public bool _useUnscaledTime = true;

    private Vector3 _baseScale;
    /// <summary>
    /// A negative value means idle: Update does nothing, and Bounce re-reads the base scale only in
    /// this state.
    /// </summary>
    private float _elapsed = -1f;

    private void Awake()
    {
        _baseScale = transform.localScale;
    }

    public void Bounce()
    {
        if (_elapsed < 0f)
        {
            _baseScale = transform.localScale;
        }
        _elapsed = 0f;
    }

    private void Update()
    {
        if (_elapsed < 0f)
        {
            return;
        }
        _elapsed += _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // A duration of zero or less jumps straight to t = 1, so the bounce ends in a single
        // frame.
        float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        // The factor is exactly 1 at t = 0 and t = 1. With amplitude 0.25 at t = 0.5 it is 1 +
        // 0.25 × 1 × 0.5 = 1.125.
        transform.localScale = _baseScale * (1f + _amplitude * Mathf.Sin(t * Mathf.PI) * (1f - t));
        if (t >= 1f)
        {
            transform.localScale = _baseScale;
            _elapsed = -1f;
        }
    }
}
