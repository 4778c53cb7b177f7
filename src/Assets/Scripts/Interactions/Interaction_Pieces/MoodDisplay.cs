/*
 * Fills the text fields from the SpiritData of the assigned SpiritManager whenever the panel is
 * shown, or at once if a manager is assigned while it is visible. Perks come from the entry for
 * the spirit's current mood, replaced by the first conditional set whose conditions all hold. Food
 * entries show their text only once their discovery condition holds, and the unknown text
 * otherwise. While focused, the back input hides the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Mood panel of a spirit: its name, the perks of its current mood, its favourite food, likes and dislikes once discovered.
public class MoodDisplay : UIFocusPiece
{
    public TMP_Text _nameText;
    public TMP_Text _perksText;
    public TMP_Text _favouriteFoodText;
    public TMP_Text _likesText;
    public TMP_Text _dislikesText;
    /// <summary>
    /// Shown in place of any food entry not yet discovered.
    /// </summary>
    public LocalizedString _unknownText;
    public InputType _backInput = InputType.ACTION_CANCEL;

    private SpiritManager _spiritManager;

    public void SetSpiritManager(SpiritManager spiritManager)
    {
        _spiritManager = spiritManager;
        if (visible)
        {
            Refresh();
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        Refresh();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        // The back input is ignored for 0.17 s of real time after focus, so a press that arrives
        // as the panel gains focus does not close it.
        if (visible && Time.realtimeSinceStartup > realTimeFocused + 0.17f && activeController.GetActionStart(_backInput))
        {
            Hide();
        }
    }

    private void Refresh()
    {
        // With no manager or no data, the texts keep their previous content.
        SpiritData data = _spiritManager != null ? _spiritManager.data : null;
        if (data == null)
        {
            return;
        }
        // The name is filled even when the mood panel data is missing and the rest is skipped.
        SetText(_nameText, data.general._name);
        SpiritMoodPanelData panel = data.moodPanelData;
        if (panel == null)
        {
            return;
        }
        // Find returns the first entry for the mood, or null, which leaves the perks text empty.
        MoodPerkText perks = panel.moodPerkTexts.Find(p => p.mood == _spiritManager.moodState);
        List<string> perkLines = new List<string>();
        if (perks != null)
        {
            List<LocalizedString> strings = perks.perkStrings;
            if (perks.hasConditionalPerkTexts)
            {
                // TrueForAll is true for an empty list, so a conditional set with no conditions
                // matches whenever it comes first.
                ConditionalPerkText conditional = perks.conditionalPerkTexts.Find(c => c.conditions.TrueForAll(condition => condition.Evaluate()));
                if (conditional != null)
                {
                    strings = conditional.perkStrings;
                }
            }
            // Each LocalizedString is added to the string list through its implicit conversion to
            // string.
            strings.ForEach(s => perkLines.Add(s));
        }
        SetText(_perksText, string.Join("\n", perkLines));
        // The favourite counts as known when an entry with a food exists and its condition is
        // missing or true.
        bool favouriteKnown = panel.favouriteFood != null && panel.favouriteFood.favoriteFood != null && (panel.favouriteFood.discoveredCondition == null || panel.favouriteFood.discoveredCondition.Evaluate());
        SetText(_favouriteFoodText, favouriteKnown ? (string)panel.favouriteFood.favoriteFood.displayName : (string)_unknownText);
        SetText(_likesText, JoinDiscovered(panel.likes));
        SetText(_dislikesText, JoinDiscovered(panel.dislikes));
    }

    private string JoinDiscovered(List<ConditionalFoodInfo> infos)
    {
        List<string> lines = new List<string>();
        foreach (ConditionalFoodInfo info in infos)
        {
            // A missing condition counts as discovered. An undiscovered entry still takes a line,
            // showing the unknown text.
            lines.Add(info.discoveredCondition == null || info.discoveredCondition.Evaluate() ? (string)info.foodInfo : (string)_unknownText);
        }
        return string.Join("\n", lines);
    }

    private static void SetText(TMP_Text text, string value)
    {
        // Text fields left unassigned are skipped.
        if (text != null)
        {
            text.text = value;
        }
    }
}
