/*
 * Draws a gizmo line from this object to target, and nothing while target is unset.
 */
using UnityEngine;

public class DrawLineGizmoHelper : MonoBehaviour
{
   public Transform target;
   public Color _color = Color.red;
   
   public void OnDrawGizmos()
   {
      if (target != null)
      {
         Gizmos.color = _color;
         Gizmos.DrawLine(transform.position, target.position);

      }
   }
}
