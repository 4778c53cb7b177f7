using TMPro;
using UnityEngine;

// Text of a save slot: the played time of its save, or the empty-slot text.
public class UpdateTextWithSaveInfos : MonoBehaviour
{
    public int _saveIndex;
    public TMP_Text _text;
    public LocalizedString _emptySlotText;

    private void OnEnable()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        if (_text == null)
        {
            return;
        }
        if (!EnableIfHasSaveMenuAction.HasSave(_saveIndex))
        {
            _text.text = _emptySlotText;
            return;
        }
        int minutes = (int)(SaveManager.GetInstance().GetSaveGame(_saveIndex)._realPlayedTime / 60f);
        _text.text = string.Format("{0}:{1:00}", minutes / 60, minutes % 60);
    }
}
