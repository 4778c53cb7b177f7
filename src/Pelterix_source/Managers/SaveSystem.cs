/*
 * Base for the save backends of one data object T. Subclasses implement Save and Load, and they
 * must call OnSavingComplete or OnLoadingComplete when finished so that the flags update and
 * listeners are told.
 */
using System;

// A saved file holding one T: the platform's save systems read and write it, the game works on GetData().
public abstract class SaveSystem<T> where T : new()
{
    protected T _data;
    protected bool _isReady;
    protected bool _isSaving;

    public event Action<SaveSystem<T>> SavingComplete;
    public event Action<SaveSystem<T>> LoadingComplete;

    public bool IsReady => _isReady;

    public bool IsSaving()
    {
        return _isSaving;
    }

    public T GetData()
    {
        // The data is created lazily, so GetData never returns null, even before any load.
        if (_data == null)
        {
            _data = new T();
        }
        return _data;
    }

    public void SetData(T data)
    {
        _data = data;
        // Supplying data directly counts as ready, without a Load.
        _isReady = true;
    }

    public void ClearData()
    {
        _data = new T();
        _isReady = true;
    }

    public abstract void Save();

    public abstract void Load();

    protected void OnSavingComplete()
    {
        _isSaving = false;
        SavingComplete?.Invoke(this);
    }

    protected void OnLoadingComplete()
    {
        _isReady = true;
        LoadingComplete?.Invoke(this);
    }
}
