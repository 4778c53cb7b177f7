/*
 * Each LateUpdate sets the local X and Y scale to the world offset from point A to point B, unless
 * that axis is ignored; Z is kept.
 */
using UnityEngine;

public class ScaleToFitPoints : MonoBehaviour
{
    public Transform _pointA;
    public Transform _pointB;
    public bool _ignoreX;
    public bool _ignoreY;

    void LateUpdate()
    {
        Vector3 distance = _pointB.position - _pointA.position;
        // Example: A at (0,0) and B at (3,-1) give a scale of (3,-1), mirrored on Y.
        transform.localScale = new Vector3(_ignoreX ? transform.localScale.x : distance.x, _ignoreY ? transform.localScale.y : distance.y, transform.localScale.z);
    }
}
