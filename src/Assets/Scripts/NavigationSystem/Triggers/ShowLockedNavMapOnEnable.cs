/*
 * While this object is enabled, all player input is blocked and flags are set that show the
 * navigation map with its prompts hidden. Disabling it reverses all three.
 */
using UnityEngine;

public class ShowLockedNavMapOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        GameUtil.Input.DisableAllPlayersInput();
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP);
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_STELLA_DISABLE_MAP_PROMPTS);
    }

    void OnDisable()
    {
        GameUtil.Input.EnableAllPlayersInput();
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP);
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_DISABLE_MAP_PROMPTS);
    }
}
