using System.Collections.Generic;
using UnityEngine;

// Menu action of a save slot: makes the slot current and opens what follows, depending on whether the slot holds a save.
public class EnableIfHasSaveMenuAction : BaseMenuAction
{
    public int _saveIndex;
    public List<GameObject> _enableIfHasSave = new List<GameObject>();
    public List<GameObject> _enableIfNoSave = new List<GameObject>();
    public List<GameObject> _disableOnActivate = new List<GameObject>();

    public static bool HasSave(int saveIndex)
    {
        return SaveManager.GetInstance().GetUserInfoData.SaveGameExist(saveIndex) && !SaveManager.GetInstance().GetSaveGame(saveIndex).IsEmpty();
    }

    public override void Activate()
    {
        bool hasSave = HasSave(_saveIndex);
        SaveManager.GetInstance().SetCurrentSave(_saveIndex);
        _disableOnActivate.ForEach(go => go.SetActive(false));
        _enableIfHasSave.ForEach(go => go.SetActive(hasSave));
        _enableIfNoSave.ForEach(go => go.SetActive(!hasSave));
    }
}
