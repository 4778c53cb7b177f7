/*
 * Records a flash target and the time the flash started. Until the first flash, the start time is
 * negative infinity.
 */
using UnityEngine;

public class FX_EverlightRadius : MonoBehaviour
{
    private Vector3 _flashTarget;
    private float _flashStartTime = float.NegativeInfinity;

    public void flashTowardsPosition(Vector3 position)
    {
        _flashTarget = position;
        _flashStartTime = Time.time;
    }
}
