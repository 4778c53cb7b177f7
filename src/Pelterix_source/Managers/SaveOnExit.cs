/*
 * On quit, adds played time to the current save, then saves the current slot without changing the
 * current index, except on consoles, UWP or the StartMenu level.
 */
using UnityEngine;

public class SaveOnExit : MonoBehaviour
{
    public bool _saveInEditor = false;

    private void OnApplicationQuit()
    {
        SaveManager.GetInstance().SaveRealPlayedTime();

        if (!GameUtil.IsConsole() && GameUtil.GetPlatformType(false) != PlatformType.UWP)
        {
            if (LevelTransitioner.GetInstance() && LevelTransitioner.GetInstance().CurrentLevel
                && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu"))
            {
                return;
            }
            SaveManager.GetInstance().SaveGame(-1, false);
        }
    }
}
