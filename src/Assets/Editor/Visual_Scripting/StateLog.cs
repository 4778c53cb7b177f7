/*
 * Logs a fixed message each time the component is disabled.
 */
using UnityEngine;

public class StateLog : MonoBehaviour
{
    private void OnDisable()
    {
        Debug.Log("trace");
    }
}
