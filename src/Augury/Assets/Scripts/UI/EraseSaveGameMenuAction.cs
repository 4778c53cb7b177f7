using UnityEngine;

// Confirmation of a save slot deletion: clears the save of the slot, writes the cleared slot and the user info
// so that the erase lasts, and closes the confirmation.
public class EraseSaveGameMenuAction : BaseMenuAction
{
    public int _saveIndex;
    public GameObject _closeOnErase;

    public override void Activate()
    {
        SaveManager.GetInstance().ClearSaveFile(_saveIndex);
        SaveManager.GetInstance().SaveGame(_saveIndex);
        if (_closeOnErase != null)
        {
            _closeOnErase.SetActive(false);
        }
    }
}
