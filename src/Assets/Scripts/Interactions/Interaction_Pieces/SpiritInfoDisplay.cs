/*
 * Opens for a given spirit manager and controller: it shows itself, fills the portrait, the name
 * and the info lines whose conditions hold, then takes focus. Close gives up focus before hiding.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Info panel of a spirit: portrait, name and the pieces of information whose condition is met.
public class SpiritInfoDisplay : UIFocusPiece
{
    public Image _portrait;
    public TMP_Text _nameText;
    public TMP_Text _infoText;

    private SpiritManager _spiritManager;

    public void Open(SpiritManager spiritManager, BaseController controller)
    {
        _spiritManager = spiritManager;
        Show();
        Refresh();
        Focus(controller);
    }

    public void Close()
    {
        UnFocus();
        Hide();
    }

    private void Refresh()
    {
        // With no manager or no data, the panel keeps whatever it showed before.
        SpiritData data = _spiritManager != null ? _spiritManager.data : null;
        if (data == null)
        {
            return;
        }
        if (_portrait != null)
        {
            _portrait.sprite = data.general._portraitIcon;
        }
        if (_nameText != null)
        {
            _nameText.text = data.general._name;
        }
        List<string> infos = new List<string>();
        foreach (ConditionalLocString info in data.conditionalInfo)
        {
            // Conditions are checked only when the panel opens, so the lines do not change while
            // it stays open.
            if (info.condition.Evaluate())
            {
                infos.Add(info.locString);
            }
        }
        if (_infoText != null)
        {
            // The lines follow the order of the data, one per line.
            _infoText.text = string.Join("\n", infos);
        }
    }
}
