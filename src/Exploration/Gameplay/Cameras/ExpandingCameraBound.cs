/*
 * Resizes the inherited camera bounds every physics step. It casts four axis-aligned rays from its
 * position against _mask, and each side stops at the first hit or at _maxSize.
 */
using UnityEngine;

public class ExpandingCameraBound : CameraBounds
{
    public LayerMask _mask;
    public float _maxSize;

    void FixedUpdate()
    {
        Vector2 right, left, up, down;

        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.right, _maxSize, _mask);
        right = (hit.collider == null) ? (Vector2) transform.position + Vector2.right * _maxSize : hit.point;
        
        hit = Physics2D.Raycast(transform.position, Vector2.left, _maxSize, _mask);
        left = (hit.collider == null) ? (Vector2) transform.position + Vector2.left * _maxSize : hit.point;
        
        hit = Physics2D.Raycast(transform.position, Vector2.up, _maxSize, _mask);
        up = (hit.collider == null) ? (Vector2) transform.position + Vector2.up * _maxSize : hit.point;
        
        hit = Physics2D.Raycast(transform.position, Vector2.down, _maxSize, _mask);
        down = (hit.collider == null) ? (Vector2) transform.position + Vector2.down * _maxSize : hit.point;

        // Bounds are stored as offsets from the transform. Example: at (10, 0) with _maxSize 5 and
        // a wall hit at x = 12, min x is -5 and max x is 2.
        _cameraBounds.SetMinMax(new Vector3(left.x, down.y, 0) - transform.position, new Vector3(right.x, up.y, 0) - transform.position);
    }
}
