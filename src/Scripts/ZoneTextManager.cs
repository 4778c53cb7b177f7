/*
 * Shows one of several title-card sequences, chosen by TitleTextType. Start registers this
 * instance as GameUtil.ZoneTextManager, which the Show scripts call, and indexes _titleTexts by
 * type. ShowText fills the chosen card's texts and activates its sequence object. It does nothing
 * when any card's sequence is still active, or when the title and subtitle match the last pair
 * shown.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ZoneTextManager : MonoBehaviour
{
    [System.Serializable]
    public class TitleText
    {
        public TitleTextType _type;
        public TextMeshPro _titleText;
        public TextMeshPro _subtitleText;
        public TextMeshPro _optionalText;
        public GameObject _sequence;
    }
    /// <summary>
    /// Declaration order differs from the numbers, and serialized fields store the numbers, so
    /// changing a value remaps existing assignments.
    /// </summary>
    public enum TitleTextType
    {
        REGION = 0,
        OPTIONAL_REGION = 3,
        ABILITY = 1,
        CORRUPTED_ABILITY = 2,
    }

    public TitleText[] _titleTexts;

    private Dictionary<TitleTextType, TitleText> _titleTextsDictionary = new Dictionary<TitleTextType, TitleText>();

    /// <summary>
    /// This is the last accepted pair and nothing here clears it, so the same title and subtitle
    /// will not show again until a different pair has been shown.
    /// </summary>
    private string _lastDisplayedTitleText;
    private string _lastDisplayedSubtitleText;
    
    private void Start()
    {
        GameUtil.ZoneTextManager = this;

        foreach(TitleText text in _titleTexts)
        {
            // Dictionary.Add throws on a duplicate key, so each type may appear only once in
            // _titleTexts.
            _titleTextsDictionary.Add(text._type, text);
        }
    }

    public void ShowText(TitleTextType type, string titleKey, string subtitleKey, string optionalKey)
    {
        TitleText text;
        // The type must have an entry in _titleTexts; otherwise text stays null and the field
        // accesses below throw.
        _titleTextsDictionary.TryGetValue(type, out text);

        if(!IsTextBeingDisplayed())
        { // No conflicts with other showing text
            // After showing Cave/Deep, a later Cave/Deep request is skipped, while Cave/Lower is
            // shown.
            if(_lastDisplayedTitleText != titleKey || _lastDisplayedSubtitleText != subtitleKey)
            { // It's a new get

                _lastDisplayedTitleText = titleKey;
                _lastDisplayedSubtitleText = subtitleKey;

                // Only REGION titles get dashes, so Cave becomes "- Cave -".
                if (type == TitleTextType.REGION)
                {
                    text._titleText.text = "- " + titleKey + " -"; // Add dashes
                }
                else
                {
                    text._titleText.text = titleKey;
                }

                text._subtitleText.text = subtitleKey;
                text._optionalText.text = optionalKey;

                text._sequence.SetActive(true);
            }
        }
    }

    public bool IsTextBeingDisplayed()
    {
        foreach (TitleText text in _titleTexts)
        {
            // This checks activeSelf, so a sequence counts as showing while its own object is
            // active, whatever its parents' state.
            if (text._sequence.activeSelf) // If any of the sequences are still activated, return true
            {
                return true;
            }
        }
        return false;
    }
}
