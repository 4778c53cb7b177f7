/*
 * Stops the navigation system's travel each time this object is enabled.
 */
using UnityEngine;

public class StopNavigationOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        GameUtil.NavSystem.StopNavigation();
    }
}
