/*
 * On enable, activates one of two objects depending on whether PlatformManager reports the
 * "VELRETRO" PC platform; it never deactivates either one.
 */
using UnityEngine;

public class VelretroBranchEnable : MonoBehaviour
{
    public GameObject _enableIfNotVelretro;
    public GameObject _enableIfVelretro;
    private void OnEnable()
    {
        if(PlatformManager.Instance.pcPlatform == "VELRETRO")
        {
            if(_enableIfVelretro != null)
                _enableIfVelretro.SetActive(true);
        }
        else
        {
            if (_enableIfNotVelretro != null)
                _enableIfNotVelretro.SetActive(true);
        }
    }
}
