/*
 * Logs the normalized world position to four decimals once at Start. The full 3D position is
 * normalized before z is dropped.
 */
using UnityEngine;

public class PrintNormalizedLocalTransform : MonoBehaviour
{
    void Start()
    {
        Debug.Log(((Vector2)this.transform.position.normalized).ToString("F4"));
    }
}
