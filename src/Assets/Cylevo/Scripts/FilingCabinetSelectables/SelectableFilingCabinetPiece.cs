/*
 * One filing cabinet slot that shows a spirit's name, icon and info lines. When the bound object
 * changes, a non-null entry fills the fields and a null entry goes to the clear routine.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableFilingCabinetPiece : SelectableObjectPiece<FilingCabinetDisplayInfo>
{
    public TextMeshProUGUI _spiritName;
    public Image _spiritIcon;
    public TextMeshProUGUI _spiritInfos;
    public TextMeshProUGUI _noSpiritInfo;
    protected override void OnStateChange(SelectionState oldState, SelectionState newState)
    {
    }

    protected override void OnObjectChanged(FilingCabinetDisplayInfo oldItem, FilingCabinetDisplayInfo newItem)
    {
        base.OnObjectChanged(oldItem, newItem);
        if (newItem == null)
        {
            ClearFilingCabinetInfo();
        }
        else
        {
            SetFilingCabinetInfo(newItem);
        }
    }

    private void SetFilingCabinetInfo(FilingCabinetDisplayInfo spiritFilingCabinetInfo)
    {
        _spiritName.text = spiritFilingCabinetInfo.spiritName;
        _spiritIcon.sprite = spiritFilingCabinetInfo.spiritIcon;
        // The text is reset first because the loop below appends to it.
        _spiritInfos.text = "";
        // An entry with no info lines hides the list text and shows the no-info label. Otherwise
        // each line becomes a bullet row, so the lines A and B give " - A", a newline, " - B" and
        // a newline.
        if (spiritFilingCabinetInfo.spiritInfos.Count == 0)
        {
            _spiritInfos.gameObject.SetActive(false);
            _noSpiritInfo.gameObject.SetActive(true);
        }
        else
        {
            foreach (string spiritInfo in spiritFilingCabinetInfo.spiritInfos)
            {
                _spiritInfos.text += " - " + spiritInfo + "\n";
            }

            _spiritInfos.gameObject.SetActive(true);
            _noSpiritInfo.gameObject.SetActive(false);
        }
    }

    private void ClearFilingCabinetInfo()
    {
    }
}
