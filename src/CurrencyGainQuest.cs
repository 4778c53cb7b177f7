/*
 * Completes once the currency gained while the quest is active reaches count. Losses are ignored.
 * The running total is saved and restored, so gains carry across sessions.
 */
using UnityEngine;


public class CurrencyGainQuest : BaseQuest
{
    [System.Serializable]
    public class TravelQuestSetup
    {        
        /// <summary>
        /// Kept out of Unity serialization, so the total persists only through SaveProgress and
        /// LoadProgress.
        /// </summary>
        [System.NonSerialized]
        public float currencyGain;
        public float count = 1;
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();

    protected override void InitiateInternal()
    {
        GameUtil.CurrencyManager.CurrencyChanged += OnCurrencyChanged;
    }

    protected override void TerminateInternal()
    {
        GameUtil.CurrencyManager.CurrencyChanged -= OnCurrencyChanged;
    }

    public override bool EvaluateQuest()
    {
        return _questSetup.currencyGain >= _questSetup.count;
    }

    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_questSetup.currencyGain);
    }

    public override void LoadProgress(byte[] progress)
    {
        // Null progress, such as on a first start, resets the total to zero.
        if (progress != null)
        {
            _questSetup.currencyGain = DataSerializer.Deserialize<float>(progress);
        }
        else
        {
            _questSetup.currencyGain = 0;
        }
    }

    void OnCurrencyChanged(int currencyChange)
    {
        // Only positive changes add, so +20, then -15, then +10 gives 30.
        if (currencyChange > 0)
        {
            _questSetup.currencyGain += currencyChange;
        }
        NotifyQuestProgressChanged();
    }
    
    public override string GetProgressText()
    {
        // Prints raw float values, e.g. "30/100".
        return _questSetup.currencyGain.ToString() + "/" + _questSetup.count.ToString();
    }
}
