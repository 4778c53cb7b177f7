using UnityEngine;

// Confirmation of a save slot deletion: clears the save of the slot and closes the confirmation.
public class EraseSaveGameMenuAction : BaseMenuAction
{
    public int _saveIndex;
    public GameObject _closeOnErase;

    public override void Activate()
    {
        SaveManager.GetInstance().ClearSaveFile(_saveIndex);
        if (_closeOnErase != null)
        {
            _closeOnErase.SetActive(false);
        }
    }
}
