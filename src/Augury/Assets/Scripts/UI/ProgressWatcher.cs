// Shows a save slot's progress: the share of quests completed in the save game at _saveIndex.
using TMPro;
using UnityEngine;

public class ProgressWatcher : MonoBehaviour
{
    public int _saveIndex;
    public TMP_Text _progressText;
    public string _format = "{0}%";

    public float progress { get; private set; }

    private void OnEnable()
    {
        SaveGame saveGame = SaveManager.GetInstance().GetSaveGame(_saveIndex);
        bool hasProgress = saveGame != null && !saveGame.IsEmpty() && GameUtil.QuestManager != null;
        progress = hasProgress ? GameUtil.QuestManager.GetPercentOfQuestsCompleted(saveGame) : 0f;
        _progressText.text = hasProgress ? string.Format(_format, Mathf.FloorToInt(progress)) : "";
    }
}
