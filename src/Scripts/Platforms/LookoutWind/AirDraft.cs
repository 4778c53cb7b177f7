/*
 * Returns a glide speed that depends on height within the attached collider. The height maps to 0
 * at the bottom and 1 at the top, is shaped by the curve, and then blends the bottom and top
 * speeds.
 */
using UnityEngine;

public class AirDraft : MonoBehaviour
{
    [SerializeField]
    private float _glideTopSpeed = 20;

    [SerializeField]
    private float _glideBottomSpeed;

    [SerializeField]
    private AnimationCurve _speedCurve;

    private Collider2D _collider;

    public void Reset()
    {
        _speedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    public void Awake()
    {
        _collider = GetComponent<Collider2D>();
    }

    public float GetGlideSpeed(Vector2 position)
    {
       // For example, with a bottom of 0, a height of 10 and y=5, the curve is evaluated at 0.5.
       // Mathf.Lerp clamps the result between the two speeds.
       return Mathf.Lerp(_glideBottomSpeed, _glideTopSpeed, _speedCurve.Evaluate((position.y - _collider.bounds.min.y) / _collider.bounds.size.y));
    }
}
