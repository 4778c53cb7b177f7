/*
 * Draws an X-shaped gizmo centred on this object in the Scene view.
 */
using UnityEngine;

public class DrawGizmoHelper : MonoBehaviour
{
    public Color _color = Color.red;
    public float _size = 1;
    
    private void OnDrawGizmos()
    {
        Gizmos.color = _color;
        
        // Each diagonal runs from +_size to -_size on both axes, so _size 1 spans a 2 by 2 square.
        Gizmos.DrawLine(transform.position + new Vector3(_size,_size), transform.position + new Vector3(-_size,-_size));
        Gizmos.DrawLine(transform.position + new Vector3(-_size, _size), transform.position + new Vector3(_size, -_size));
    }
}
