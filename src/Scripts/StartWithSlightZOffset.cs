/*
 * Adds a random amount from 0 to 0.001 to local Z once, in Start.
 */
using UnityEngine;

public class StartWithSlightZOffset : MonoBehaviour
{
    private void Start()
    {
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z + Random.value * 0.001f);
    }
}
