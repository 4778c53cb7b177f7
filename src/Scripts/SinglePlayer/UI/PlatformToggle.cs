/*
 * On enable, sets each define's objects active or inactive, depending on whether the define's
 * platform flags hold the current platform.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlatformToggleDefine
{
    public enum ToggleCheck
    {
        IS_NOT_PLATFORM,
        IS_PLATFORM
    }

    public PlatformType platformType;
    public GameObject[] objectsToEnable;
    public ToggleCheck check = ToggleCheck.IS_PLATFORM;
}

public class PlatformToggle : MonoBehaviour
{
    public List<PlatformToggleDefine> _platformToggleDefines;

    private void OnEnable()
    {
        foreach (PlatformToggleDefine define in _platformToggleDefines)
        {
            PlatformType current = GameUtil.GetPlatformType(define.platformType.HasFlag(PlatformType.EDITOR));
            // Example: with IS_NOT_PLATFORM and flags that hold the current platform, HasFlag
            // gives true, which does not equal false, so the objects are deactivated.
            bool shouldActivate = define.platformType.HasFlag(current) == (define.check == PlatformToggleDefine.ToggleCheck.IS_PLATFORM);

            for (int i = 0; i < define.objectsToEnable.Length; i++)
            {
                define.objectsToEnable[i].SetActive(shouldActivate);
            }
        }
    }
}
