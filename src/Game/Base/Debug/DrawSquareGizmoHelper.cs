/*
 * Draws an axis-aligned rectangle gizmo whose opposite corners are the x and y of two transforms,
 * both of which must be assigned.
 */
using UnityEngine;

public class DrawSquareGizmoHelper : MonoBehaviour
{
    public Transform _bottomLeft;
    public Transform _topRight;
    public Color _color = Color.magenta;
    
    private void OnDrawGizmos()
    {
        Gizmos.color = _color;
        
        Vector2 topRight =(Vector2)_topRight.position;
        Vector2 botLeft = (Vector2)_bottomLeft.position;

        Vector2[] corners = new Vector2[4];

        // Corners go top-right, bottom-right, bottom-left, top-left, so consecutive lines trace
        // the outline; swapping the transforms draws the same box.
        corners[0] = topRight;
        corners[1] = new Vector2(topRight.x, botLeft.y);
        corners[2] = botLeft;
        corners[3] = new Vector2(botLeft.x, topRight.y);

        Gizmos.DrawLine(corners[0], corners[1]);
        Gizmos.DrawLine(corners[1], corners[2]);
        Gizmos.DrawLine(corners[2], corners[3]);
        Gizmos.DrawLine(corners[3], corners[0]);
    }
}
