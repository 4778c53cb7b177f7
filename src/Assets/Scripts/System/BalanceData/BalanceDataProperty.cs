/*
 * Wraps a float that comes from a balance asset by id when one is assigned, and from a local
 * default otherwise; it converts implicitly to float.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BalanceDataProperty
{
    public AbstractBalanceData balanceData;
    public string id;
    /// <summary>
    /// Set only through the defaultValue setter; the float constructor writes the backing field
    /// directly and leaves this false.
    /// </summary>
    public bool defaultValueSet;

    [SerializeField]
    private float _defaultValue = 1;
    public float defaultValue
    {
        get
        {
            return _defaultValue;
        }
        set
        {
            _defaultValue = value;
            defaultValueSet = true;
        }
    }

    public BalanceDataProperty() { }

    public BalanceDataProperty(float defaultValue)
    {
        this._defaultValue = defaultValue;
    }

    public float GetValue()
    {
        return balanceData == null ? defaultValue : balanceData.GetValue(id);
    }

    public static implicit operator float(BalanceDataProperty b)
    {
        // A null property throws here, since GetValue is called on it.
        return b.GetValue();
    }

    public int CompareTo(BalanceDataProperty b)
    {
        return GetValue().CompareTo(b.GetValue());
    }
}
