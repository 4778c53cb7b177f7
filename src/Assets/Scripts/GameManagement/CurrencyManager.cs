/*
 * Keeps the player's currency amount as the instance published in GameUtil. It hooks into
 * SaveManager so the amount is written before each save and read back once a save game has loaded.
 * Writing currency raises CurrencyChanged with the signed difference. SetCurrencyNoEvents changes
 * the amount without telling any listener.
 */
using UnityEngine;

// The player's glim, kept in the save game; CurrencyChanged gets each change of the amount.
public class CurrencyManager : MonoBehaviour
{
    public delegate void CurrencyChangedHandler(int currencyChange);

    public event CurrencyChangedHandler CurrencyChanged;

    public string _currencyWord = "Glim";

    [SerializeField]
    private int _currency;

    public int currency
    {
        get => _currency;
        set
        {
            // Going from 100 to 70 passes -30 to the handlers. Setting the same value again raises
            // nothing.
            int change = value - _currency;
            _currency = value;
            if (change != 0)
            {
                CurrencyChanged?.Invoke(change);
            }
        }
    }

    void Awake()
    {
        GameUtil._currencyManager = this;
        SaveManager.GetInstance().BeforeSaveGame += SaveCurrency;
        SaveManager.GetInstance().SaveGameLoadingComplete += LoadCurrency;
    }

    void OnDestroy()
    {
        // The global is cleared only if it still points here, so a newer instance that registered
        // itself in its own Awake is not wiped.
        if (GameUtil._currencyManager == this)
        {
            GameUtil._currencyManager = null;
        }
        SaveManager.GetInstance().BeforeSaveGame -= SaveCurrency;
        SaveManager.GetInstance().SaveGameLoadingComplete -= LoadCurrency;
    }

    public void SetCurrencyNoEvents(int value)
    {
        _currency = value;
    }

    private void SaveCurrency()
    {
        SaveManager.GetInstance().CurrentSaveGame.SaveCurrency(this);
    }

    /// <summary>
    /// The loaded slot index is not used; the data always comes from the current save game.
    /// </summary>
    private void LoadCurrency(int index)
    {
        SaveManager.GetInstance().CurrentSaveGame.LoadCurrency(this);
    }
}
