/*
 * Keeps one SaveManagerTools component alive across scene loads, holding an inspector-visible
 * SaveGame and a file label; Instance builds its own GameObject on first access.
 */
using UnityEngine;

public class SaveManagerTools : MonoBehaviour
{
    public string _currentlyLoadedFile = "None";
    public bool _useAsCurrentSaveGame = false;

    [SerializeField, HideInInspector]
    private string _filepath = "";
    [SerializeField]
    private SaveGame _loadedSaveGame;

    private static SaveManagerTools _instance;

    public static SaveManagerTools Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("SaveManagerTools");
                _instance = go.AddComponent<SaveManagerTools>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        // A later duplicate destroys its whole GameObject at once, so the first registered
        // component stays the only one.
        if (_instance != null && _instance != this)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }
    void GenerateSaveGame() { }

    void LoadSaveGame() { }

    void ClearLoadedSaveGame()
    {
        _loadedSaveGame = null;
        // Resets the label together with the data.
        _currentlyLoadedFile = "Currently loaded file: None";
    }

    bool IsInPlayMode()
    {
        return Application.isPlaying;
    }

    bool IsInEditMode()
    {
        return !Application.isPlaying;
    }
}
