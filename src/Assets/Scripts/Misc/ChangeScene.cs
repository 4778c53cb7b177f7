/*
 * Loads the scene named _levelToLoad, _loadDelay seconds after each enable.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeScene : MonoBehaviour
{
    public string _levelToLoad;
    public float _loadDelay;

    private void OnEnable()
    {
        Invoke("StartLevelLoad", _loadDelay);
    }

    private void StartLevelLoad()
    {
        SceneManager.LoadScene(_levelToLoad);
    }
}
