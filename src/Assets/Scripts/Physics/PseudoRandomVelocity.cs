/*
 * Takes the Rigidbody2D's starting velocity as a reference. At random intervals between the
 * minimum and maximum times, it sets the velocity to that reference rotated by a random angle
 * within ±_maxAngleVariation, so speed stays the same.
 */
using System;
using UnityEngine;

public class PseudoRandomVelocity : MonoBehaviour
{
    public float _minDirectionChangeTime = 0.2f;
    public float _maxDirectionChangeTime = 1f;
    public float _maxAngleVariation = 50f;
    private Vector2 _directingVelocity;

    private void Start()
    {
        this._directingVelocity = this.GetComponent<Rigidbody2D>().velocity;
        this.ChangeDirection();
    }

    private void OnDestroy()
    {
        // Cancels the pending ChangeDirection call.
        this.CancelInvoke();
    }

    private void ChangeDirection()
    {
        // Example: a random value of 0.25 gives (0.5 - 0.25) × 2 × 50 = 25 degrees about z.
        this.GetComponent<Rigidbody2D>().velocity = (Vector2) (Quaternion.AngleAxis((float) ((0.5 - (double) UnityEngine.Random.value) * 2.0 * _maxAngleVariation), Vector3.forward) * (Vector3) _directingVelocity);
        this.Invoke("ChangeDirection", Mathf.Lerp(_minDirectionChangeTime, _maxDirectionChangeTime, UnityEngine.Random.value));
    }
}
