// A walkable platform laid between two points along the top of a boat structure.
using UnityEngine;

public class AutomaticPlatform : MonoBehaviour
{
    public EdgeCollider2D _edge;
    public Transform _body;

    public void ChangePlatformPosition(Vector2 left, Vector2 right)
    {
        Vector2 center = (left + right) * 0.5f;
        transform.position = new Vector3(center.x, center.y, transform.position.z);
        if (_edge != null)
        {
            _edge.points = new Vector2[] { _edge.transform.InverseTransformPoint(left), _edge.transform.InverseTransformPoint(right) };
        }
        if (_body != null)
        {
            _body.localScale = new Vector3(right.x - left.x, _body.localScale.y, _body.localScale.z);
        }
    }
}
