/*
 * On each enable, overwrites only the selected world-space axes of the transform with fixed
 * values.
 */
using UnityEngine;

public class ForceGlobalPositionOnEnable : MonoBehaviour
{
    public bool _forceX;
    public float _x;

    public bool _forceY;
    public float _y;

    public bool _forceZ;
    public float _z;

    void OnEnable()
    {
        Vector3 position = transform.position;

        if (_forceX)
        {
            position.x = _x;
        }
        if (_forceY)
        {
            position.y = _y;
        }
        if (_forceZ)
        {
            position.z = _z;
        }

        transform.position = position;
    }
}
