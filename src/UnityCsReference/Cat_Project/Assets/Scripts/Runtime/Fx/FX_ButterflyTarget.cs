/*
 * Butterfly target spot with an occupied flag, drawn as a green gizmo.
 */
using UnityEngine;

public class FX_ButterflyTarget : MonoBehaviour
{
    public bool _isOccupied;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, 0.3f);
    }
}
