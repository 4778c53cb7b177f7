/*
 * On each enable, writes the same fixed velocity into the Rigidbody2D of every object in _objects.
 */
using UnityEngine;

public class ApplyVelocityWithDirection : MonoBehaviour
{
    public Vector2 _velocity;
    public GameObject[] _objects;

    private void OnEnable()
    {
        foreach ( GameObject obj in _objects )
        {
            obj.GetComponent<Rigidbody2D>().velocity = _velocity;
        }
    }
}
