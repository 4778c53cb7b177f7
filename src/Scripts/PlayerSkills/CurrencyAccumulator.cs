/*
 * Holds a currency amount that grows by a fixed step each time the day schedule reports an elapsed
 * hour, never exceeding a maximum, and saves and loads that amount through the serializer. Growth
 * only happens after Deserialize or NewSerializable has marked the object initialized, so hours
 * that pass before the save data is loaded or created add nothing.
 */
using UnityEngine;

using System;
using static GameUtil;

public class CurrencyAccumulator : SerializableObject
{
    [Serializable]
    public struct CurrencySaveData
    {
        [SerializeField]
        public float currency;
    }
    public float _maxCurrency = 200;
    public float _currencyGainPerHour = 5;
    private CurrencySaveData _currencySave;
    private bool _isInitialized;

    public float Currency    {
        get { return _currencySave.currency; }
        set { _currencySave.currency = value; }
    }
    public void OnEnable()
    {
        DayScheduleManager.OnHourElapsed += AccumulateGlim;
    }

    public void OnDisable()
    {
        DayScheduleManager.OnHourElapsed -= AccumulateGlim;
    }


    void AccumulateGlim(int hour)
    {
        if (_isInitialized)
        {
            Currency += _currencyGainPerHour;

            // The clamp runs after adding: with 198 held, a gain of 5 and a maximum of 200, the
            // 203 total is cut back to 200.
            if (Currency > _maxCurrency)
            {
                Currency = _maxCurrency;
            }
        }
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_currencySave);
    }

    public override void Deserialize(byte[] data)
    {
        _currencySave = DataSerializer.Deserialize<CurrencySaveData>(data);

        _isInitialized = true;
    }

    public override void NewSerializable()
    {
        _isInitialized = true;
    }
}
