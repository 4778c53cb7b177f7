using UnityEngine;
public class SaveOnEnable : MonoBehaviour
{
    public bool _preventSaveWhenLoading = true;
    void OnEnable()
    {
        if (_preventSaveWhenLoading && LevelTransitioner.GetInstance().isLoading)
        {
            return;
        }

        SaveManager.GetInstance().SaveGame(-1, false);
        SaveManager.GetInstance().AutoSave(LevelTransitioner.GetInstance().CurrentLevel.levelName + "_SavedTrough_SaveOnEnable");

        if (PlatformManager.Instance.pcPlatform == "VELRETRO")
        {
            SaveManager.GetInstance().AutoSave(string.Empty);
        }
        else
        {
            SaveManager.GetInstance().AutoSave(LevelTransitioner.GetInstance().CurrentLevel.levelName + "_SavedTrough_SaveOnEnable");
        }
    }
}
