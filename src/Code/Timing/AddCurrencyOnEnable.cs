/*
 * Each time the object is enabled, adds currency to the global CurrencyManager; negative amounts
 * subtract.
 */
using UnityEngine;

public class AddCurrencyOnEnable : MonoBehaviour
{
    public int currency;

    private void OnEnable()
    {
        if (currency != 0 && GameUtil.CurrencyManager != null)
        {
            GameUtil.CurrencyManager.currency += currency;
        }
    }
}
