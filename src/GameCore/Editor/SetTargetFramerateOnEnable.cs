/*
 * Caps the application frame rate while enabled and sets it back to -1 when disabled.
 */
using UnityEngine;

public class SetTargetFramerateOnEnable : MonoBehaviour
{
    public int targetFramerate = 15;

    private void OnEnable()
    {
        Application.targetFrameRate = targetFramerate;
    }

    private void OnDisable()
    {
        Application.targetFrameRate = -1;
    }
}
