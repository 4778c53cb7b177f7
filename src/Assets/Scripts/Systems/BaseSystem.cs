using UnityEngine;

// A game system whose state lives in the current save game: it loads on Awake and when a save game is
// loaded, and saves before each save.
public abstract class BaseSystem : MonoBehaviour
{
    public virtual void Awake()
    {
        SaveManager.GetInstance().BeforeSaveGame += Save;
        SaveManager.GetInstance().SaveGameLoadingComplete += OnSaveGameLoaded;
        Load();
    }

    public virtual void OnDestroy()
    {
        SaveManager.GetInstance().BeforeSaveGame -= Save;
        SaveManager.GetInstance().SaveGameLoadingComplete -= OnSaveGameLoaded;
    }

    private void OnSaveGameLoaded(int index)
    {
        Load();
    }

    public virtual void Save()
    {
    }

    public virtual void Load()
    {
    }
}
