/*
 * When the PC platform string is VELRETRO on enable, shows one optional object and hides the
 * other. On any other platform both keep their scene state.
 */
using UnityEngine;

public class VelretroToggle : MonoBehaviour
{
    [SerializeField]
    private GameObject objectToEnable;

    [SerializeField]
    private GameObject objectToDisable;

    private void OnEnable()
    {
        if (PlatformManager.Instance.pcPlatform == "VELRETRO")
        {
            if (objectToEnable != null)
            {
                objectToEnable.SetActive(true);
            }
            if (objectToDisable != null)
            {
                objectToDisable.SetActive(false);
            }
        }
    }
}
