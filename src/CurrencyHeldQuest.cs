/*
 * Completes while the current currency balance is at least count. It keeps no progress of its own
 * and re-checks the live balance on each CurrencyChanged, so spending can make it fail again.
 */
using UnityEngine;


public class CurrencyHeldQuest : BaseQuest
{
    [System.Serializable]
    public class TravelQuestSetup
    {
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
        return GameUtil.CurrencyManager.currency >= _questSetup.count;
    }

    void OnCurrencyChanged(int currencyChange)
    {
        NotifyQuestProgressChanged();
    }
}
