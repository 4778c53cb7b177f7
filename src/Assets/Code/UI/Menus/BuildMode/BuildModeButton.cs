/*
 * A MonoBehaviour whose Start and Update methods are empty, so it adds no behaviour.
 */
using UnityEngine;

public class BuildModeButton : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
