/*
 * Spins the target about its Z axis at a degrees-per-second rate read from the curve at the
 * current wind value.
 */
using UnityEngine;


public class ScaleRotationWithWind : MonoBehaviour
{
    public Transform rotationTarget;
    public AnimationCurve speedOverWindCurve;

    void Update()
    {
        rotationTarget.Rotate(Vector3.forward, speedOverWindCurve.Evaluate(GameUtil.Wind) * Time.deltaTime);
    }
}
