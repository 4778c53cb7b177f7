/*
 * Displays the player's currency and keeps it updated through the currency manager's change event
 * while shown. When _maxDigits is positive, the value is scaled down by the first unit that leaves
 * at most that many integer digits. Any remaining digit budget is spent on decimals, and trailing
 * zeros are trimmed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PlayerGlimValuePiece : UIPiece
{
    private struct Abreviation
    {
        public float divisor;
        public string postfix;
    }

    /// <summary>
    /// Ordered from smallest divisor up; the search below takes the first entry that fits.
    /// </summary>
    private readonly List<Abreviation> abreviations = new List<Abreviation>
    {
        new Abreviation(){divisor = 1f, postfix=""},
        new Abreviation(){divisor = 1000f, postfix="k"},
        new Abreviation(){divisor = 1000000f, postfix="M"},
        new Abreviation(){divisor = 1000000000f, postfix="G"},
        new Abreviation(){divisor = 1000000000000f, postfix="T"},
    };

    public TextMeshProUGUI _glimText;
    [Tooltip("The max digits before the text gets abreviated. 0 or less is considered no abreviation")]
    public int _maxDigits = -1;

    protected override void OnShown()
    {
        UpdateGlimValue();
        GameUtil.CurrencyManager.CurrencyChanged += OnCurrencyChangedCallback;
    }

    protected override void OnHidden()
    {
        GameUtil.CurrencyManager.CurrencyChanged -= OnCurrencyChangedCallback;
    }

    private void OnCurrencyChangedCallback(int value)
    {
        UpdateGlimValue();
    }

    private void UpdateGlimValue()
    {
        float glim = GameUtil.CurrencyManager.currency;
        Abreviation abreviation = abreviations[0];

        // With _maxDigits 3 and 12345, the raw value has 5 digits and 12.345 has 2, so "k" is
        // chosen; if no unit fits, the unscaled entry is kept.
        if(_maxDigits > 0)
        {
            foreach(Abreviation abrevs in abreviations)
            {
                if (GetIntDigitCount(glim / abrevs.divisor) <= _maxDigits)
                {
                    abreviation = abrevs;
                    break;
                }
            }
        }

        int intDigitCount  = GetIntDigitCount(glim / abreviation.divisor);
        // 3 - 2 leaves 1 decimal, so 12345 shows as "12.3k"; with _maxDigits of 0 or less, no
        // decimals are requested.
        int fracDigitCount = Mathf.Max(0, _maxDigits - intDigitCount);
        
        string displayGlim = (glim / abreviation.divisor).ToString(string.Format("n{0}", fracDigitCount));

        //string will still have decimals if max digits is 0
        if (displayGlim.Contains("."))
        {
            // Trims only when a '.' is present, so whole numbers like "120" keep their zeros;
            // "12.0" becomes "12".
            displayGlim = displayGlim.TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' });
        }

        _glimText.text = displayGlim + abreviation.postfix;
    }

    /// <summary>
    /// Counts integer digits, adding one for a minus sign: -50 gives floor(log10(50) + 2) = 3 and 0
    /// gives 1. Magnitudes below 1 give 0 or less, e.g. 0.5 gives 0.
    /// </summary>
    private int GetIntDigitCount(float number)
    {
        if (number == 0)
            return 1;
        if (number < 0)
            return Mathf.FloorToInt(Mathf.Log10(number * -1f) + 2f);
        else
            return Mathf.FloorToInt(Mathf.Log10(number) + 1f);
    }
}
